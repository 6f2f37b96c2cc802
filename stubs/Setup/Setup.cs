// Stand-in for the product's installer: writes the install path into the registry where the
// product reads it (HKLM\SOFTWARE\[Wow6432Node\]calleFen\Visual & Installer\Path) and puts
// the files the installer ships (bin/Install) into the install folder; it also creates the
// user's settings keys (HKCU\SOFTWARE\[Wow6432Node\]calleFen\Visual & Installer\Settings[\NSIS|
// \Inno Setup]), which the product writes into but does not create, and puts the shared data
// it ships (bin/ProgramData: the Inno Setup directive hints) into %ProgramData%. With --giw it
// also installs the wizard libraries (viGiwNSIS.dll, viGiwInnoSetup.dll: their stand-ins).
// --update=ADDRESS points the product's update check at another version.xml (the setting
// Settings\UpdateUrl); without it the product's own address serves.
using System;
using System.IO;
using Microsoft.Win32;

namespace SetupStandIn
{
    public static class Setup
    {
        public static int Main(string[] args)
        {
            bool giw = Array.IndexOf(args, "--giw") >= 0;
            string update = Array.Find(args, a => a.StartsWith("--update="));
            string folder = Array.Find(args, a => !a.StartsWith("--")) ?? Path.Combine(".run", "install");
            Console.WriteLine("installed into " + Install(folder, giw, update == null ? null : update.Substring("--update=".Length)));
            return 0;
        }

        /// <summary>
        /// Installs into the folder, with the wizard libraries or without them, with an update
        /// address or without one; returns its full path.
        /// </summary>
        public static string Install(string folder, bool giw = false, string updateUrl = null)
        {
            string installPath = Path.GetFullPath(folder);
            Directory.CreateDirectory(installPath);
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(Setup).Assembly.Location), "Install");
            if (Directory.Exists(shipped))
                foreach (string file in Directory.GetFiles(shipped))
                    File.Copy(file, Path.Combine(installPath, Path.GetFileName(file)), true);

            string programData = Environment.GetEnvironmentVariable("ProgramData");
            string shippedData = Path.Combine(Path.GetDirectoryName(shipped), "ProgramData");
            if (!string.IsNullOrEmpty(programData) && Directory.Exists(shippedData))
                foreach (string file in Directory.GetFiles(shippedData, "*", SearchOption.AllDirectories))
                {
                    string target = programData + file.Substring(shippedData.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }

            foreach (string library in new[] { "viGiwNSIS", "viGiwInnoSetup" })
            {
                string installed = Path.Combine(installPath, library + ".dll");
                if (giw)
                    File.Copy(Path.Combine(Path.GetDirectoryName(shipped), "lib" + library + ".so"), installed, true);
                else
                    File.Delete(installed);
            }

            string company = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\calleFen" : @"SOFTWARE\calleFen";
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(company + @"\Visual & Installer"))
                product.SetValue("Path", installPath);
            foreach (string settings in new[] { @"\Settings\NSIS", @"\Settings\Inno Setup" })
                Registry.CurrentUser.CreateSubKey(company + @"\Visual & Installer" + settings).Close();
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(company + @"\Visual & Installer\Settings"))
            {
                if (string.IsNullOrEmpty(updateUrl))
                    settings.DeleteValue("UpdateUrl", false);
                else
                    settings.SetValue("UpdateUrl", updateUrl);
            }
            return installPath;
        }
    }
}
