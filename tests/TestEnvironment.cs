using System;
using System.IO;
using VisualInstaller.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
}
