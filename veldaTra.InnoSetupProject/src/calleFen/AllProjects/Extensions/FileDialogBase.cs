/*
 * Holds the inputs and results shared by the STA dialog wrappers; subclasses override ShowDialog,
 * and this base version shows nothing and returns Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calleFen.AllProjects.Extensions
{
    public class FileDialogBase
    {
        public string[] FilesPath { get; set; }
        public bool DialogSuccess { get; set; }
        public string Filter { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }

        public string SelectedPath { get; set; }

        public Point StartupLocation { get; set; }

        public virtual DialogResult ShowDialog()
        {
            return DialogResult.Cancel;
        }
    }
}
