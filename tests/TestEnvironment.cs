using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VisualInstaller.Settings;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: VisualInstaller.Tests.WindowsClosedAfterEachTest]

namespace VisualInstaller.Tests
{
    /// <summary>
    /// A machine of the tests' own: the LocalMachine registry in a folder of its own (the
    /// CurrentUser one follows HOME, which the test command sets), the product installed by the
    /// installer stand-in.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "vi-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string InstallPath;

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "programdata"));
            InstallPath = SetupStandIn.Setup.Install(Path.Combine(Root, "install"));
            // the user turned off what the add-in opens by itself at start; the tests of those
            // jobs turn them on
            SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay, false);
            SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.CheckForNewVersion, false);
        }

        /// <summary>A new empty folder for one test's files.</summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Mono's WinForms draws from one thread at a time only (libgdiplus and Pango are not
    /// thread-safe): a window a test left open on a thread of its own (a progress window, a
    /// dialog on an STA thread) is closed, and its thread given time to end, before the next
    /// test opens one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class WindowsClosedAfterEachTestAttribute : BeforeAfterTestAttribute
    {
        public override void After(MethodInfo methodUnderTest)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                try
                {
                    if (form.InvokeRequired)
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    else
                        form.Close();
                }
                catch (InvalidOperationException)
                {
                    // closed meanwhile
                }
            }
            SpinWait.SpinUntil(() => Application.OpenForms.Count == 0, 10000);
            Thread.Sleep(100);
        }
    }
}
