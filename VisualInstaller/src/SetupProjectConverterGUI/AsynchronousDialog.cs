namespace SetupProjectConverterGUI
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// A progress window that runs on a UI thread of its own, so that the worker reporting to it
    /// (the version downloader, the setup project converter) is never held up by it. Every call
    /// is passed to that thread.
    /// </summary>
    public class AsynchronousDialog
    {
        private Form mForm;
        private Label mLabelTitle;
        private ProgressBar mProgressBar;
        private TextBox mTextBoxMessages;
        private Button mButtonClose;
        private Thread mThread;
        private readonly ManualResetEvent mCreated = new ManualResetEvent(false);

        /// <summary>
        /// Opens the window. It stays open until CloseDialog or its Close button ends it.
        /// </summary>
        public void ShowProgressDialog()
        {
            if (mThread != null)
                return;

            mThread = new Thread(DialogThreadFunction);
            mThread.SetApartmentState(ApartmentState.STA);
            mThread.IsBackground = true;
            mThread.Start();
            mCreated.WaitOne();
        }

        /// <summary>
        /// Window caption and the line above the progress bar.
        /// </summary>
        public void SetTitle(string title, string message)
        {
            Post(delegate
            {
                mForm.Text = title;
                mLabelTitle.Text = message;
            });
        }

        /// <summary>
        /// Progress in percent (0 to 100).
        /// </summary>
        public void SetProgress(int percent)
        {
            Post(delegate
            {
                mProgressBar.Value = Math.Max(mProgressBar.Minimum, Math.Min(mProgressBar.Maximum, percent));
            });
        }

        /// <summary>
        /// Replaces the message text, or adds the message as a new line when append is true.
        /// </summary>
        public void UpdateMessage(string message, bool append)
        {
            Post(delegate
            {
                if (append)
                    mTextBoxMessages.AppendText(message + Environment.NewLine);
                else
                    mTextBoxMessages.Text = message;
            });
        }

        /// <summary>
        /// The Close button is enabled once the work is over, so the user can read the messages
        /// and close the window.
        /// </summary>
        public void EnableButton(bool enable)
        {
            Post(delegate { mButtonClose.Enabled = enable; });
        }

        /// <summary>
        /// Shows the final message and closes the window after the given milliseconds.
        /// </summary>
        public void CloseDialog(string message, int milliseconds)
        {
            UpdateMessage(message, false);
            Post(delegate
            {
                var timer = new System.Windows.Forms.Timer();
                timer.Interval = Math.Max(1, milliseconds);
                timer.Tick += delegate
                {
                    timer.Stop();
                    mForm.Close();
                };
                timer.Start();
            });
        }

        private void Post(MethodInvoker action)
        {
            if (mForm == null || mForm.IsDisposed)
                return;
            try
            {
                mForm.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // the window was closed meanwhile
            }
        }

        private void DialogThreadFunction()
        {
            mForm = new Form();
            mForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            mForm.MaximizeBox = false;
            mForm.MinimizeBox = false;
            mForm.StartPosition = FormStartPosition.CenterScreen;
            mForm.ClientSize = new Size(420, 230);

            mLabelTitle = new Label { Location = new Point(12, 9), Size = new Size(396, 20) };
            mProgressBar = new ProgressBar { Location = new Point(12, 32), Size = new Size(396, 20), Minimum = 0, Maximum = 100 };
            mTextBoxMessages = new TextBox
            {
                Location = new Point(12, 60),
                Size = new Size(396, 128),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical
            };
            mButtonClose = new Button { Location = new Point(333, 196), Size = new Size(75, 23), Text = "&Close", Enabled = false };
            mButtonClose.Click += delegate { mForm.Close(); };

            mForm.Controls.Add(mLabelTitle);
            mForm.Controls.Add(mProgressBar);
            mForm.Controls.Add(mTextBoxMessages);
            mForm.Controls.Add(mButtonClose);

            // handle first, so that the calls made right after ShowProgressDialog reach the window
            IntPtr handle = mForm.Handle;
            mCreated.Set();
            Application.Run(mForm);
        }
    }
}
