// Stand-in for Visual Studio's tool windows and the package commands that open them: the shell
// (SVsUIShell) creates a frame for a package's tool window pane, and the frame, when shown,
// hosts the pane's WinForms control in a window of its own. Also the automation model's edit
// points over a text buffer (the language services edit through them), and the host commands:
// run a package command, print a tool window's content in text, work its controls as a user
// would. It holds no logic of the project.
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioStandIn
{
    /// <summary>SVsUIShell: creates the frames of the packages' tool windows.</summary>
    public partial class UIShellStandIn : StandInObject
    {
        private readonly VisualStudioHost mHost;

        public UIShellStandIn(VisualStudioHost host) : base(typeof(IVsUIShell)) { mHost = host; }

        public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot,
            ref Guid rguidAutoActivate, IOleServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
        {
            ppWindowFrame = (IVsWindowFrame)new WindowFrameStandIn(mHost, (WindowPane)punkTool, pszCaption).Com;
            return VSConstants.S_OK;
        }

        /// <summary>The commands' state is asked for again (the stand-in's menus ask at each use).</summary>
        public int UpdateCommandUI(int fImmediateUpdate) { return VSConstants.S_OK; }
    }

    /// <summary>A tool window's frame: a window that hosts the pane's control.</summary>
    public partial class WindowFrameStandIn : StandInObject
    {
        public readonly WindowPane Pane;
        public Form Window;
        private readonly VisualStudioHost mHost;
        private string mCaption;

        public WindowFrameStandIn(VisualStudioHost host, WindowPane pane, string caption) : base(typeof(IVsWindowFrame), typeof(IVsWindowFrame2))
        {
            mHost = host;
            Pane = pane;
            mCaption = caption;
        }

        public int Show()
        {
            if (Window == null)
            {
                Window = new Form { Text = mCaption, Width = 920, Height = 340 };
                var control = (Control)Pane.Window;
                control.Dock = DockStyle.Fill;
                Window.Controls.Add(control);
            }
            Window.Show();
            Application.DoEvents();
            mHost.ToolWindow = this;
            return VSConstants.S_OK;
        }

        public int SetProperty(int propid, object var)
        {
            if (propid == (int)__VSFPROPID.VSFPROPID_Caption)
                mCaption = (string)var;
            return VSConstants.S_OK;
        }

        /// <summary>IVsWindowFrame2: the frame's events (the stand-in raises none).</summary>
        public int Advise(IVsWindowFrameNotify pNotify, out uint pdwCookie)
        {
            pdwCookie = 1;
            return VSConstants.S_OK;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = null;
            return VSConstants.E_NOTIMPL;
        }
    }

    /// <summary>SVsTaskSchedulerService: the context of the UI thread's joinable tasks (the shell's tool windows are created in it).</summary>
    public partial class TaskSchedulerStandIn : StandInObject
    {
        // Visual Studio makes the one context that ThreadHelper.JoinableTaskContext hands out
#pragma warning disable VSSDK005
        private readonly JoinableTaskContext mContext = new JoinableTaskContext();
#pragma warning restore VSSDK005

        public TaskSchedulerStandIn() : base(typeof(IVsTaskSchedulerService), typeof(IVsTaskSchedulerService2)) { }

        public object GetAsyncTaskContext() { return mContext; }
    }

    /// <summary>A point of a text buffer's text (EnvDTE's EditPoint, TextPoint) that edits there.</summary>
    public partial class EditPointStandIn : StandInObject
    {
        private readonly DocumentStandIn mDocument;
        public int Offset;

        public EditPointStandIn(DocumentStandIn document, int offset) : base(typeof(EnvDTE.EditPoint), typeof(EnvDTE.TextPoint))
        {
            mDocument = document;
            Offset = offset;
        }

        /// <summary>Deletes up to another point, or a count of characters.</summary>
        public void Delete(object PointOrCount)
        {
            int end = PointOrCount is int ? Offset + (int)PointOrCount : From<EditPointStandIn>(PointOrCount).Offset;
            int start = Math.Min(Offset, end), length = Math.Abs(end - Offset);
            mDocument.Text.Remove(start, length);
            Offset = start;
            // the caret and the selection keep their place in the text
            mDocument.Caret -= Math.Max(0, Math.Min(mDocument.Caret - start, length));
            mDocument.Anchor -= Math.Max(0, Math.Min(mDocument.Anchor - start, length));
            mDocument.SelectedTo -= Math.Max(0, Math.Min(mDocument.SelectedTo - start, length));
        }

        public void Insert(string Text)
        {
            mDocument.Text.Insert(Offset, Text);
            mDocument.Caret += mDocument.Caret > Offset ? Text.Length : 0;
            mDocument.Anchor += mDocument.Anchor > Offset ? Text.Length : 0;
            mDocument.SelectedTo += mDocument.SelectedTo > Offset ? Text.Length : 0;
            Offset += Text.Length;
        }
    }

    public partial class TextLinesStandIn
    {
        public int CreateEditPoint(int iLine, int iIndex, out object ppEditPoint)
        {
            int offset;
            GetPositionOfLineIndex(iLine, iIndex, out offset);
            ppEditPoint = new EditPointStandIn(Document, offset).Com;
            return VSConstants.S_OK;
        }

        public int CreateTextPoint(int iLine, int iIndex, out object ppTextPoint)
        {
            return CreateEditPoint(iLine, iIndex, out ppTextPoint);
        }
    }

    public partial class VisualStudioHost
    {
        /// <summary>The services of tool windows: the shell, the UI thread's task context.</summary>
        private void AddToolWindowServices(ServiceProviderStandIn services)
        {
            services.Add(typeof(SVsUIShell), new UIShellStandIn(this));
            services.Add(typeof(SVsTaskSchedulerService), new TaskSchedulerStandIn());
        }
    }

    public partial class VisualStudioHost
    {
        /// <summary>The tool window shown last.</summary>
        public WindowFrameStandIn ToolWindow;

        /// <summary>A control of the tool window by its name: a control, or an item of a context menu.</summary>
        public object ToolWindowControl(string name)
        {
            Control[] controls = ToolWindow.Window.Controls.Find(name, true);
            if (controls.Length > 0)
                return controls[0];
            return AllControls(ToolWindow.Window).Select(c => c.ContextMenuStrip).Where(m => m != null).SelectMany(m => m.Items.Find(name, true)).First();
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(AllControls));
        }

        /// <summary>The tool window as the user sees it: its labels and text boxes, its trees (checked [x], selected &gt;).</summary>
        public void PrintToolWindow()
        {
            Out.WriteLine("window \"{0}\":", ToolWindow.Window.Text);
            foreach (Control control in AllControls(ToolWindow.Window).Where(c => c.Visible))
            {
                if (control is Label || control is TextBox && control.Text != "")
                    Out.WriteLine("  {0}: {1}", control.Name, control.Text);
                var tree = control as TreeView;
                if (tree != null)
                    PrintNodes(tree, tree.Nodes, "  ");
            }
            PrintCaret();
        }

        private void PrintNodes(TreeView tree, TreeNodeCollection nodes, string indent)
        {
            foreach (TreeNode node in nodes)
            {
                Out.WriteLine("{0}{1}[{2}] {3}", indent, tree.SelectedNode == node ? ">" : " ", node.Checked ? "x" : " ", node.Text);
                if (!string.IsNullOrEmpty(node.ToolTipText))
                    Out.WriteLine("{0}      | {1}", indent, node.ToolTipText.TrimEnd().Replace(Environment.NewLine, Environment.NewLine + indent + "      | "));
                PrintNodes(tree, node.Nodes, indent + "  ");
            }
        }
    }

    public static partial class Program
    {
        [HostCommand("window", "[name=value ...] [name]  in the tool window shown last: type into its text boxes, click a button or a context menu item; print the window")]
        public static void Window(VisualStudioHost host, string[] args)
        {
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                object control = host.ToolWindowControl(equals < 0 ? arg : arg.Substring(0, equals));
                if (equals >= 0)
                    ((Control)control).Text = arg.Substring(equals + 1);
                else if (control is Button)
                    ((Button)control).PerformClick();
                else
                    ((ToolStripItem)control).PerformClick();
                Application.DoEvents();
            }
            host.PrintToolWindow();
        }

        [HostCommand("node", "tree index select|check|uncheck|doubleclick  a node of the tool window's tree (its references from 1, 0 the root), as the user clicks it")]
        public static void Node(VisualStudioHost host, string[] args)
        {
            var tree = (TreeView)host.ToolWindowControl(args[0]);
            int index = int.Parse(args[1]);
            TreeNode node = index == 0 ? tree.Nodes[0] : tree.Nodes[0].Nodes[index - 1];
            switch (args[2])
            {
                case "select": tree.SelectedNode = node; break;
                case "check": node.Checked = true; break;
                case "uncheck": node.Checked = false; break;
                // the tree raises NodeMouseDoubleClick on a double click
                case "doubleclick":
                    typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
                    break;
            }
            Application.DoEvents();
            host.PrintToolWindow();
        }

        [HostCommand("clipboard", "print the text on the clipboard (what the user would paste)")]
        public static void PrintClipboard(VisualStudioHost host, string[] args)
        {
            host.Out.WriteLine("clipboard:\n" + Clipboard.GetText());
        }

        [HostCommand("wait", "seconds  Visual Studio stays idle for a while, its windows shown and painted (to be looked at)")]
        public static void Wait(VisualStudioHost host, string[] args)
        {
            DateTime end = DateTime.Now.AddSeconds(double.Parse(args[0]));
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        [HostCommand("invoke", "id  run a loaded package's command by its id (256 Find References, 257 the refactoring window, ...), as its menu item does")]
        public static void Invoke(VisualStudioHost host, string[] args)
        {
            host.Packages.Values.SelectMany(VisualStudioHost.CommandsOf).First(c => c.CommandID.ID == int.Parse(args[0])).Invoke();
            Application.DoEvents();
        }
    }
}
