/*
 * Runs the add-in's own commands through a VisualStudioHost and checks the windows they open: the
 * settings dialog and the values it saves, the About box, the tip of the day, and the manual,
 * website and bug-report commands. The forms open on a thread of the add-in, so WaitForForm polls
 * Application.OpenForms until a form exists and is ready, and OnFormThread runs reads and clicks
 * on that form's thread through Invoke, closing the form if asked. Values written through
 * SettingsManager.Instance persist from one host to the next, so each test puts back the values it
 * changed in a finally block.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using VisualInstaller.Settings;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.AddIn
{
    /// <summary>
    /// Issue 4: the add-in's own commands (settings, about, tip of the day, manual, website,
    /// report a bug), run from its start through the Visual Studio stand-in.
    /// </summary>
    public class CommandTests
    {
        public CommandTests()
        {
            // Read only for the getter's effect on access; the string itself is discarded.
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>The form of that type once a thread of the add-in has opened it (and it is ready).</summary>
        public static T WaitForForm<T>(Func<T, bool> ready = null) where T : Form
        {
            T form = null;
            // The assignment inside the lambda keeps the last form found so it can be returned.
            // IsHandleCreated is required because Invoke on a control without a handle throws.
            // After 10000 ms the poll gives up and the Assert fails with the type's name.
            Assert.True(SpinWait.SpinUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null && form.IsHandleCreated
                && (ready == null || ready(form)), 10000), typeof(T).Name + " did not open");
            return form;
        }

        /// <summary>
        /// The page tree has the focus and its first page selected, and the General page has read
        /// the registry ("Show Tip of the Day", checked in the designer, is off on the tests' machine).
        /// </summary>
        private static bool GeneralPageLoaded(SettingsForm form)
        {
            // Any over OfType returns false rather than throwing while the checkbox has not been
            // created yet, so the poll keeps waiting instead of failing.
            return ((TreeView)Find(form, "treeViewPages")).SelectedNode != null
                && form.Controls.Find("checkBoxShowTipOfTheDay", true).OfType<CheckBox>().Any(c => !c.Checked);
        }

        /// <summary>Runs on the form's thread; closes the form when asked, and waits till it is gone.</summary>
        public static TResult OnFormThread<TResult>(Form form, Func<TResult> action, bool close = false)
        {
            // Invoke blocks until action has run on the form's thread and hands back its result as
            // an object, hence the cast.
            var result = (TResult)form.Invoke(action);
            if (close)
            {
                // BeginInvoke queues Close without waiting on the form's thread; the poll then
                // waits up to 10 s for the form to leave OpenForms.
                form.BeginInvoke((MethodInvoker)form.Close);
                Assert.True(SpinWait.SpinUntil(() => !Application.OpenForms.Cast<Form>().Contains(form), 10000));
            }
            return result;
        }

        private static Control Find(Control parent, string name)
        {
            // Single throws unless exactly one control below parent has this name.
            return parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void SettingsSavedWithOkComeBackAtTheNextOpeningInTheirTheme()
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            try
            {
                Assert.True(host.Exec("SettingsCommandVI"));
                var form = WaitForForm<SettingsForm>(GeneralPageLoaded);
                // All reads and clicks on the controls happen inside the form's thread, and the
                // anonymous type carries the values back so the Asserts run on the test thread.
                var first = OnFormThread(form, () =>
                {
                    var tree = (TreeView)Find(form, "treeViewPages");
                    var dark = (CheckBox)Find(form, "checkBoxDarkTheme");
                    // Each page is recorded as its text followed by its count of child nodes, so
                    // "Text Editor0" means a Text Editor node with no child pages.
                    var before = new { Pages = tree.Nodes.Cast<TreeNode>().Select(n => n.Text + n.Nodes.Count).ToArray(), form.BackColor, dark.Checked, form.buttonOK.Enabled };
                    dark.Checked = true;
                    // OK is read after the dark checkbox is ticked, because the edit is what
                    // enables it; before.Enabled records it as off.
                    bool okEnabled = form.buttonOK.Enabled;
                    form.buttonOK.PerformClick();
                    return new { before, okEnabled };
                });
                // unlicensed: no NSIS or Inno Setup page under Text Editor
                Assert.Equal(new[] { "General settings0", "Text Editor0", "About...0" }, first.before.Pages);
                Assert.False(first.before.Checked);
                // The first back colour must differ from the dark theme's, so that the equal check
                // on the second opening shows the theme followed the saved value.
                Assert.NotEqual(ThemeManager.GetTheme(true).GetColor(ThemeColor.FormBack), first.before.BackColor);
                Assert.False(first.before.Enabled);
                Assert.True(first.okEnabled, "OK enabled");
                Assert.True(SpinWait.SpinUntil(() => form.IsDisposed || !form.Visible, 10000), "closed");
                Assert.True(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme), "saved");

                Assert.True(host.Exec("SettingsCommandVI"));
                form = WaitForForm<SettingsForm>(GeneralPageLoaded);
                var second = OnFormThread(form, () => new { ((CheckBox)Find(form, "checkBoxDarkTheme")).Checked, form.BackColor }, true);
                Assert.True(second.Checked);
                Assert.Equal(ThemeManager.GetTheme(true).GetColor(ThemeColor.FormBack), second.BackColor);
            }
            finally
            {
                foreach (var open in Application.OpenForms.OfType<SettingsForm>().ToArray())
                    open.BeginInvoke((MethodInvoker)open.Close);
                // Puts dark theme back to off, the value that before.Checked asserts at the start
                // of these tests.
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.DarkTheme, false);
                host.Shutdown();
            }
        }

        /// <summary>
        /// Leaving an edited page by keyboard asks to save it; Cancel keeps it shown, though the
        /// tree's selection has moved on, and OK then saves the page shown.
        /// </summary>
        [Fact]
        public void LeavingAnEditedPageAsksAndOkSavesThePageShown()
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            try
            {
                Assert.True(host.Exec("SettingsCommandVI"));
                var form = WaitForForm<SettingsForm>(GeneralPageLoaded);
                var tree = (TreeView)Find(form, "treeViewPages");
                // BeginInvoke and not Invoke: the keyboard move opens a modal prompt, and Invoke
                // would block this thread until the prompt closed, so nothing could ever answer
                // it.
                form.BeginInvoke((MethodInvoker)(() =>
                {
                    ((CheckBox)Find(form, "checkBoxDarkTheme")).Checked = true;
                    // the Down key as Windows' tree takes it: the selection moves, then AfterSelect ByKeyboard
                    tree.SelectedNode = tree.Nodes[1];
                    // OnAfterSelect is protected, so reflection raises AfterSelect with ByKeyboard
                    // only after SelectedNode has moved, which is the order the summary describes.
                    typeof(TreeView).GetMethod("OnAfterSelect", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(tree, new object[] { new TreeViewEventArgs(tree.Nodes[1], TreeViewAction.ByKeyboard) });
                }));
                Form prompt = null;
                // The prompt is the first other form that is both modal and visible; the
                // assignment inside the lambda passes it out of the poll.
                Assert.True(SpinWait.SpinUntil(() => (prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Modal && f.Visible)) != null, 10000), "no prompt");
                // The returned 0 exists only to give OnFormThread a result type.
                OnFormThread(prompt, () => { prompt.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick(); return 0; });
                var shown = OnFormThread(form, () =>
                {
                    var result = new { Selected = tree.SelectedNode.Text, Shown = Find(form, "checkBoxDarkTheme").Visible };
                    form.buttonOK.PerformClick();
                    return result;
                });
                // The tree shows Text Editor while the dark checkbox is still visible, so Cancel
                // kept the General page shown, and OK saved that page.
                Assert.Equal("Text Editor", shown.Selected);
                Assert.True(shown.Shown);
                Assert.True(SpinWait.SpinUntil(() => form.IsDisposed || !form.Visible, 10000), "closed");
                Assert.True(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme), "saved");
            }
            finally
            {
                foreach (var open in Application.OpenForms.OfType<SettingsForm>().ToArray())
                    open.BeginInvoke((MethodInvoker)open.Close);
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.DarkTheme, false);
                host.Shutdown();
            }
        }

        /// <summary>The editor pages join the tree only when licensed, so they are made here directly.</summary>
        [Theory]
        [InlineData(SettingsPath.Nsis, SettingsPath.InnoSetup)]
        [InlineData(SettingsPath.InnoSetup, SettingsPath.Nsis)]
        public void EditorPagesLoadAndSaveTheirOwnSection(SettingsPath path, SettingsPath other)
        {
            // This SettingsForm is never shown; the pages only report their edits to its OK
            // button, whose Enabled state the test reads.
            var settingsForm = new SettingsForm();
            // The page is built from path, so in each data row one section is edited while the
            // other row's section must stay as it was.
            Func<SettingsPage> newPage = () => path == SettingsPath.Nsis ? new PageEditorNsis("NSIS settings", settingsForm) : (SettingsPage)new PageEditorInnoSetup("Inno Setup settings", settingsForm);
            try
            {
                using (var window = new Form())
                {
                    var page = newPage();
                    window.Controls.Add(page);
                    window.Show();
                    var braces = (CheckBox)Find(page, "checkBoxMatchBraces");
                    // Match braces starts checked with OK disabled; unticking it enables OK, and
                    // SaveChanges disables OK again.
                    Assert.True(braces.Checked);
                    Assert.False(settingsForm.buttonOK.Enabled);
                    braces.Checked = false;
                    Assert.True(settingsForm.buttonOK.Enabled);
                    page.SaveChanges();
                    Assert.False(settingsForm.buttonOK.Enabled);
                }
                // Only the edited section reads false, and the other section still reads true.
                Assert.False(SettingsManager.Instance.LoadBool(path, SettingsValues.MatchBraces));
                Assert.True(SettingsManager.Instance.LoadBool(other, SettingsValues.MatchBraces));
                using (var window = new Form())
                {
                    // A new page created after the save must load the saved false value.
                    var page = newPage();
                    window.Controls.Add(page);
                    window.Show();
                    Assert.False(((CheckBox)Find(page, "checkBoxMatchBraces")).Checked);
                }
            }
            finally
            {
                // Puts match braces back to true, the value both data rows expect at their start.
                SettingsManager.Instance.SaveBool(path, SettingsValues.MatchBraces, true);
                settingsForm.Dispose();
            }
        }

        [Fact]
        public void AboutShowsVersionAndTrialStateAndRegisterIsRefused()
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            Assert.True(host.Exec("AboutCommandVI"));
            // Single requires that Exec left exactly one FormAbout open, and using disposes it at
            // the end.
            using (var about = Application.OpenForms.OfType<FormAbout>().Single())
            {
                Assert.Equal("v1.0.5.4", Find(about, "labelVersion").Text);
                Assert.Equal("Unregistered Trial version", Find(about, "labelTrial").Text);
                var register = (Button)Find(about, "buttonRegister");
                Assert.Equal("&Register...", register.Text);
                // the licence library refuses: its dialog does not open
                var open = Application.OpenForms.Cast<Form>().ToArray();
                register.PerformClick();
                Assert.Empty(Application.OpenForms.Cast<Form>().Except(open));
            }
            host.Shutdown();
        }

        [Fact]
        public void TipOfTheDayShowsAShippedTipAtEachStart()
        {
            string[] tips = File.ReadAllLines(Path.Combine(TestEnvironment.InstallPath, "TipOfTheDay.txt"));
            // Turns the tip on so the add-in's start opens the dialog; the finally block turns it
            // off again.
            SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay, true);
            try
            {
                // Two starts, each with a new host, so the dialog must appear at every start and
                // not only the first.
                for (int start = 0; start < 2; start++)
                {
                    var host = new VisualStudioHost(null);
                    host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
                    // ready once its tip has the focus
                    var tip = WaitForForm<TipOfTheDayForm>(f => f.Controls.OfType<TextBox>().Single().Focused);
                    // Reads the tip text on the form's thread and closes the form before the host
                    // shuts down.
                    Assert.Contains(OnFormThread(tip, () => tip.Controls.OfType<TextBox>().Single().Text, true), tips);
                    host.Shutdown();
                }
            }
            finally
            {
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay, false);
            }
        }

        [Fact]
        public void TipsAreReadOneALineAndWithoutTipsThereIsNoDialog()
        {
            // The trailing separator lets the writes below build a path by plain concatenation of
            // folder and file name.
            string folder = TestEnvironment.NewFolder("tips") + Path.DirectorySeparatorChar;
            using (var tip = new TipOfTheDayForm(folder))
            {
                // With no file there is no tip, and a file of only empty or blank lines gives none
                // either; one padded line among empty ones becomes the tip, trimmed.
                Assert.False(tip.LoadRandomTip());
                File.WriteAllText(folder + "TipOfTheDay.txt", "\n   \n");
                Assert.False(tip.LoadRandomTip());
                File.WriteAllText(folder + "TipOfTheDay.txt", "\n  Only tip.  \n\n");
                Assert.True(tip.LoadRandomTip());
                Assert.Equal("Only tip.", tip.Controls.OfType<TextBox>().Single().Text);
            }
        }

        /// <summary>
        /// Mono has no shell "open" here: Process.Start of a help file, a web address or a mailto:
        /// fails (Mono 6.8 finds xdg-open but does not run it), so the command ends in the
        /// Win32Exception of the Process.Start it makes.
        /// </summary>
        [Theory]
        [InlineData("ManualCommandVI")]
        [InlineData("WebsiteCommandVI")]
        [InlineData("ReportBugCommandVI")]
        public void ManualWebsiteAndReportBugAreHandedToTheShell(string command)
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            // The test passes only if Exec throws a Win32Exception, and the pattern requires the
            // Process.Start frame to be followed directly by Connect.Exec, so the throw came from
            // Exec's own call.
            var e = Assert.Throws<Win32Exception>(() => host.Exec(command));
            Assert.Matches(@"Process\.Start \(System\.String fileName\)[^\n]*\n\s*at VisualInstaller\.Connect\.Exec", e.StackTrace);
            host.Shutdown();
        }
    }
}
