/*
 * Shows a multi-select open-file dialog on a new STA thread and blocks the calling thread until it
 * closes. Filter, title and start folder come from the base properties, and the dialog sits at
 * StartupLocation. On OK every chosen path is stored in FilesPath. The returned result is the only
 * sign of whether anything was picked.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace calleFen.AllProjects.Extensions
{
    public class OpenFileDialogSTA : FileDialogBase
    {
        public override DialogResult ShowDialog()
        {
            DialogResult result = DialogResult.Cancel;

            Thread thread = new Thread(() =>
            {
                using OpenFileDialog openFile = new OpenFileDialog();
                openFile.Multiselect = true;
                // Puts the process's current directory back after the dialog closes.
                openFile.RestoreDirectory = true;
                openFile.ShowHelp = true;

                // Empty or null Filter, Title and InitialDirectory leave the dialog's defaults in
                // place.
                if (!string.IsNullOrEmpty(this.Filter))
                {
                    openFile.Filter = this.Filter;
                }

                if (!string.IsNullOrEmpty(this.Title))
                {
                    openFile.Title = this.Title;
                }

                if (!string.IsNullOrEmpty(this.InitialDirectory))
                {
                    openFile.InitialDirectory = this.InitialDirectory;
                }

                using Form fileDialog = new Form();
                fileDialog.StartPosition      = FormStartPosition.Manual;
                fileDialog.Location           = this.StartupLocation;
                fileDialog.DesktopLocation    = this.StartupLocation;
                fileDialog.Width              = 0;
                fileDialog.Height             = 0;

                result = openFile.ShowDialog(fileDialog);

                if (result == DialogResult.OK)
                {
                    // Captured inside the thread and read by the caller only after Join.
                    this.FilesPath = openFile.FileNames;
                }
            });

            try
            {
                // The apartment state has to be set before Start, because file dialogs need STA.
                thread.TrySetApartmentState(ApartmentState.STA);
                thread.Start();

                while (thread.IsAlive == false)
                    Thread.Sleep(1);

                Thread.Sleep(1);
                // Join blocks until the dialog closes; DialogSuccess is true whenever no exception
                // was thrown here, Cancel included.
                thread.Join();
                this.DialogSuccess = true;
            }
            catch (Exception)
            {
                this.DialogSuccess = false;
            }

            return result;
        }
    }
}
