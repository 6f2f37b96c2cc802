// Stand-in for the user at Visual Studio's screen, before a file or folder dialog (the common
// dialogs, WinForms forms under Mono) opened on any thread: chooses files or a folder as someone
// at the keyboard would, then clicks Open or OK.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VisualStudioStandIn
{
    public partial class VisualStudioHost
    {
        /// <summary>
        /// Answers the next common dialog once it shows, on its own thread: an open file dialog
        /// gets the files typed into "File name:" ("a" "b") and Open clicked; a folder dialog gets
        /// its tree opened down to the folder, the folder selected and OK clicked.
        /// </summary>
        public void AnswerNextFileDialog(string[] paths)
        {
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(state =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().DeclaringType == typeof(CommonDialog));
                if (dialog == null || timer == null)
                    return;
                timer.Dispose();
                timer = null;
                dialog.BeginInvoke((Action)(() =>
                {
                    Out.WriteLine("file dialog \"" + dialog.Text + "\": " + string.Join(" ", paths));
                    TreeView tree = dialog.Controls.OfType<TreeView>().FirstOrDefault();
                    if (tree == null)
                    {
                        dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text =
                            string.Join(" ", paths.Select(p => "\"" + Path.GetFullPath(p) + "\""));
                        ((Button)dialog.AcceptButton).PerformClick();
                        return;
                    }
                    // hidden folders (.name) are not in the tree: the user can't choose one
                    tree.SelectedNode = FolderNode(tree.Nodes, Path.GetFullPath(paths[0]).TrimEnd('/'));
                    if (tree.SelectedNode == null)
                        Out.WriteLine("  no such folder in the tree: cancelled");
                    dialog.Controls.OfType<Button>().Single(b => b.Text == (tree.SelectedNode == null ? "Cancel" : "OK")).PerformClick();
                }));
            }, null, 100, 100);
        }

        /// <summary>
        /// The node of a folder in the folder tree (each node's tag is its folder, or a place such
        /// as "MyComputer://"), the nodes on the way opened as the user opens them.
        /// </summary>
        private static TreeNode FolderNode(TreeNodeCollection nodes, string folder)
        {
            foreach (TreeNode node in nodes)
            {
                string path = node.Tag.ToString();
                if (path == folder)
                    return node;
                if (path == "Desktop://" || path == "MyComputer://" || folder.StartsWith(path.TrimEnd('/') + "/"))
                {
                    node.Expand();
                    TreeNode found = FolderNode(node.Nodes, folder);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }

    public static partial class Program
    {
        [HostCommand("filedialog", "path ...  answer the next file dialog (choose the files) or folder dialog (choose the folder), opened on any thread")]
        public static void FileDialog(VisualStudioHost host, string[] args)
        {
            host.AnswerNextFileDialog(args);
        }
    }
}
