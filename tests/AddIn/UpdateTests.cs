/*
 * Tests the add-in's update check through ApplicationUpdater. The first test starts a local web
 * server on a free port, stores its address as the update URL, and waits for the version.xml
 * request in the server log after the add-in loads at startup. The second creates the compilers'
 * registry keys under HKLM, then checks that both count as installed and that their versions are
 * read. The third calls the downloader's private section reader by reflection on a version.xml
 * file. Settings and registry keys outlive the process, so each test restores them in a finally
 * block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using Extensibility;
using Microsoft.Win32;
using VisualInstaller.Settings;
using VisualStudioStandIn;
using WebServerStandIn;
using Xunit;

namespace VisualInstaller.Tests.AddIn
{
    /// <summary>
    /// Issue 5: the update check against the web server stand-in. Its results are message boxes
    /// (looked at by hand, see README); here what the check reads and where it reads it from.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Reaches the private instance fields of ApplicationUpdater and the private LoadXmlValues
        /// method of its downloader by reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public UpdateTests()
        {
            // Only the getter's side effects matter here: the value is discarded, so whatever
            // TestEnvironment does on first read happens before the test runs.
            TestEnvironment.InstallPath.ToString();
        }

        [Fact]
        public void CheckAtStartReadsVersionXmlFromTheUpdateAddress()
        {
            // Binding port 0 makes the operating system choose a free loopback port; the listener
            // is stopped right away so WebServer.Start can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server writes its request lines here, and the wait below reads the log under
            // lock(log).
            var log = new StringWriter();
            var server = WebServer.Start(port, log);
            // The URL is saved before LoadAddIn because the check at startup takes its address
            // from the settings.
            SettingsManager.Instance.SaveString(SettingsPath.General, SettingsValues.UpdateUrl, string.Format("http://127.0.0.1:{0}/newer/version.xml", port));
            SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.CheckForNewVersion, true);
            try
            {
                var host = new VisualStudioHost(null);
                host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
                // Polls for up to 10000 ms until a logged line shows the request answered with
                // status 200, because the request may arrive after LoadAddIn has returned.
                Assert.True(SpinWait.SpinUntil(() => { lock (log) return log.ToString().Contains("GET /newer/version.xml 200"); }, 10000));
                host.Shutdown();
            }
            finally
            {
                // The check is switched off and the URL cleared again, so later tests that load
                // the add-in do not start a check; the server is stopped even when the assertion
                // fails.
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.CheckForNewVersion, false);
                SettingsManager.Instance.SaveString(SettingsPath.General, SettingsValues.UpdateUrl, "");
                server.Stop();
            }
        }

        [Fact]
        public void CompilersCountAsInstalledWhenTheRegistryHoldsBothVersions()
        {
            // IntPtr.Size is 8 in a 64-bit process, so the keys are written under Wow6432Node, the
            // 32-bit view of HKLM\SOFTWARE; in a 32-bit process, plain SOFTWARE is redirected
            // there.
            string software = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\" : @"SOFTWARE\";
            string nsis = software + "NSIS", innoSetup = software + @"Microsoft\Windows\CurrentVersion\Uninstall\Inno Setup 6_is1";
            try
            {
                // Precondition: neither key exists yet, so the machine running the test must not
                // have either compiler registered.
                Assert.False(ApplicationUpdater.IsInnoSetupAndNsisInstalled());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(nsis))
                {
                    key.SetValue("VersionMajor", 3, RegistryValueKind.DWord);
                    key.SetValue("VersionMinor", 8, RegistryValueKind.DWord);
                    key.SetValue("VersionBuild", 1, RegistryValueKind.DWord);
                    key.SetValue("VersionRevision", 0, RegistryValueKind.DWord);
                }
                // NSIS alone is not enough, because both compilers must be present.
                Assert.False(ApplicationUpdater.IsInnoSetupAndNsisInstalled());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(innoSetup))
                    key.SetValue("DisplayVersion", "6.2.2");
                Assert.True(ApplicationUpdater.IsInnoSetupAndNsisInstalled());

                // the versions the check compares with: major, minor, build, revision
                var updater = new ApplicationUpdater("http://127.0.0.1:1/version.xml", new Version("1.0.5.4"));
                // The constructor reads the registry: the four DWORDs 3, 8, 1 and 0 give
                // Version(3, 8, 1, 0).
                Assert.Equal(new Version(3, 8, 1, 0), typeof(ApplicationUpdater).GetField("nsisVersion", Private).GetValue(updater));
                Assert.Equal(new Version(6, 2, 2, 0), typeof(ApplicationUpdater).GetField("innoSetupVersion", Private).GetValue(updater));
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key was never created, for
                // example when the first assertion failed.
                Registry.LocalMachine.DeleteSubKeyTree(nsis, false);
                Registry.LocalMachine.DeleteSubKeyTree(innoSetup, false);
            }
        }

        [Fact]
        public void VersionXmlSectionsAreReadAndAMissingOneIsAnError()
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(VisualStudioHost.BinFolder, "www", "newer", "version.xml"));
            var updater = new ApplicationUpdater("http://127.0.0.1:1/version.xml", new Version("1.0.5.4"));
            // ApplicationUpdater keeps its downloader in a private field, and the private
            // LoadXmlValues fills a DownloadInfo from one XPath section.
            object downloader = typeof(ApplicationUpdater).GetField("versionDownloader", Private).GetValue(updater);
            MethodInfo load = downloader.GetType().GetMethod("LoadXmlValues", Private);

            var product = new DownloadInfo();
            // LoadXmlValues returns false when the section was read and true when it is missing.
            Assert.False((bool)load.Invoke(downloader, new object[] { xml, product, "/appinfo" }));
            Assert.Equal(new Version(1, 0, 6, 0), product.version);
            Assert.Equal("http://127.0.0.1:8765/setup.exe", product.installer);
            Assert.Equal(new DateTime(2024, 6, 1), product.date);
            // Placeholders such as %NAME% stay in the text unreplaced at this stage.
            Assert.StartsWith("%NAME% %LATEST_VERSION%", product.text);
            var nsis = new DownloadInfo();
            Assert.False((bool)load.Invoke(downloader, new object[] { xml, nsis, "/appinfo/nsis" }));
            Assert.Equal(new Version(3, 10, 0, 0), nsis.version);
            // A path with no matching section gives true, the error result.
            Assert.True((bool)load.Invoke(downloader, new object[] { xml, new DownloadInfo(), "/appinfo/other" }));
        }
    }
}
