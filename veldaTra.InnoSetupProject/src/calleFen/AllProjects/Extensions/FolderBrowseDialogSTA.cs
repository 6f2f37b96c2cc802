/*
 * Shows a folder browser on a new STA thread and blocks the calling thread until it closes,
 * copying the chosen path into SelectedPath on OK.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace calleFen.AllProjects.Extensions
{
    public class FolderBrowseDialogSTA : FileDialogBase
    {
        public override DialogResult ShowDialog()
        {
            DialogResult result = DialogResult.Cancel;

            // The lambda writes result and SelectedPath, which are read only after Join has waited
            // for the thread.
            Thread thread = new Thread(() =>
            {
                using FolderBrowserDialog folder = new FolderBrowserDialog();
                folder.RootFolder = Environment.SpecialFolder.Desktop;

                using Form openDialog = new Form();
                openDialog.StartPosition = FormStartPosition.Manual;
                openDialog.Location = this.StartupLocation;
                openDialog.DesktopLocation = this.StartupLocation;
                openDialog.Width = 0;
                openDialog.Height = 0;

                result = folder.ShowDialog(openDialog);

                if (result == DialogResult.OK)
                {
                    this.SelectedPath = folder.SelectedPath;
                }
            });

            try
            {
                // The apartment state has to be set before Start; shell dialogs need STA.
                thread.TrySetApartmentState(ApartmentState.STA);
                thread.Start();

                while (thread.IsAlive == false)
                    Thread.Sleep(1);

                Thread.Sleep(1);
                // Join blocks until the dialog closes. DialogSuccess records only that the thread
                // ran, even after a Cancel, so callers check the returned result.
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
