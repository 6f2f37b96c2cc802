/*
 * Runs update checks and small UI tasks on a background worker thread so the caller is not
 * blocked. Each On* method starts at most one worker at a time, and StopThread plus the private
 * StopWorkerThread form a two-event handshake: the caller sets the stop event, and the worker,
 * when it checks in, sets the stopped event and returns. The update check loads an XML file into
 * three DownloadInfo objects, hands them to the ApplicationUpdater, and when that reports
 * something was shown, downloads the installer to the temp folder with a progress dialog. The
 * download callbacks close the dialog and start the downloaded file.
 */
namespace VisualInstaller
{
    #region USING
    using System;
    using System.Threading;
    using System.Xml;
    using System.IO;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Net;
    using System.Diagnostics;
    using VisualInstaller.Settings;
    using SetupProjectConverterGUI;
    #endregion

    #region DownloadInfo Class
    /// <summary>
    /// One section of the update XML. The constructor starts with isError true and empty fields, so
    /// a section that was never read counts as failed.
    /// </summary>
    public class DownloadInfo
    {
        /// <summary>
        /// Is error occured?
        /// </summary>
        public bool isError;

        /// <summary>
        /// Version of the program.
        /// example: 1,0,0,0
        /// </summary>
        public Version version;

        /// <summary>
        /// More info
        /// </summary>
        public string detail;

        /// <summary>
        /// Direct download link
        /// </summary>
        public string url;

        /// <summary>
        /// Location of the installer; the top-level section's value is turned into the Uri that
        /// gets downloaded.
        /// </summary>
        public string installer;

        public string email;

        /// <summary>
        /// Stays DateTime.MinValue when the XML has no date element.
        /// </summary>
        public DateTime date;

        public string release;

        public string text;

        public DownloadInfo()
        {
            this.isError = true;
            this.version = null;
            this.detail = string.Empty;
            this.installer = string.Empty;
            this.url = string.Empty;
            this.email = string.Empty;
            this.date = DateTime.MinValue;
            this.release = string.Empty;
            this.text = string.Empty;
        }
    }
    #endregion

    /// <summary>
    /// Helps with downloading the latest version
    /// </summary>
    internal class VersionDownloader
    {
        /// <summary>
        /// Source passed to XmlReader.Create; it comes from the UpdateUrl setting when that is
        /// non-empty, otherwise from the constructor argument.
        /// </summary>
        private string mXmlFileUrl;

        /// <summary>
        /// Installation directoy path. Global access to this 
        /// </summary>
        private string mDirectoryPath;

        /// <summary>
        /// Written by OnShowTrialMessage just before its thread starts, and read by that thread.
        /// </summary>
        private string mTrialMessage;

        /// <summary>
        /// mApp object for later access
        /// </summary>
        private readonly ApplicationUpdater mAppUpdater;

        /// <summary>
        /// Worker thread object
        /// </summary>
        private Thread mWorkerThread;

        /// <summary>
        /// Set if we need to stop the worker thread
        /// </summary>
        private readonly ManualResetEvent mEventStopThread;

        /// <summary>
        /// Confirms that we had safly stopped the thread
        /// </summary>
        private readonly ManualResetEvent mEventThreadStopped;

        /// <summary>
        /// Only the URL constructor creates this dialog. It shows download progress, and the
        /// download callbacks close it.
        /// </summary>
        private AsynchronousDialog mProgressDialog;

        /// <summary>
        /// Initialize Version worker class
        /// </summary>
        /// <param name="updater">Updater object</param>
        /// <param name="xmlUrl">XML file url</param>
        public VersionDownloader(ApplicationUpdater updater, string xmlUrl)
        {
            this.mAppUpdater = updater;

            // the settings may point the update check at another server
            string updateUrl = SettingsManager.Instance.LoadString(SettingsPath.General, SettingsValues.UpdateUrl);
            // A non-empty UpdateUrl setting overrides the xmlUrl argument.
            this.mXmlFileUrl = string.IsNullOrEmpty(updateUrl) ? xmlUrl : updateUrl;

            // The tip and settings threads do nothing when this path is null or empty.
            this.mDirectoryPath = SettingsManager.Instance.ReadPathFromRegistry();

            this.mEventStopThread = new ManualResetEvent(false);
            this.mEventThreadStopped = new ManualResetEvent(false);
            this.mProgressDialog = new AsynchronousDialog();
        }

        /// <summary>
        /// Initialize Version worker class
        /// </summary>
        /// <param name="updater">Updater object</param>
        public VersionDownloader(ApplicationUpdater updater)
        {
            this.mAppUpdater = updater;

            // This constructor leaves the URL null and creates no progress dialog; the tip,
            // settings and trial methods use neither.
            this.mXmlFileUrl = null;

            this.mDirectoryPath = SettingsManager.Instance.ReadPathFromRegistry();

            this.mEventStopThread = new ManualResetEvent(false);
            this.mEventThreadStopped = new ManualResetEvent(false);
        }

        /// <summary>
        /// Start getting latest version information
        /// </summary>
        /// <param name="withResult">Return result of the proccess?</param>
        public void OnGetLatestVersion(bool withResult)
        {
            // A call made while a worker is alive is dropped silently, not queued.
            if (this.mWorkerThread != null && this.mWorkerThread.IsAlive)
            {
                return;
            }

            this.mWorkerThread = new Thread(GetLatestVersionThreadFunction);
            // Both events are reset before the start so a stop signal left from an earlier run
            // does not end the new thread at its first check.
            this.mEventStopThread.Reset();
            this.mEventThreadStopped.Reset();

            // The flag is boxed and reaches the thread function as object, which is forwarded
            // unchanged to the updater.
            this.mWorkerThread.Start(withResult);
        }
        /// <summary>
        /// Start showing the tip of the day
        /// </summary>
        public void OnShowTipOfTheDay()
        {
            if (this.mWorkerThread != null && this.mWorkerThread.IsAlive)
            {
                return;
            }
            this.mWorkerThread = new Thread(ShowTipOfTheDayThreadFunction);
            this.mEventStopThread.Reset();
            this.mEventThreadStopped.Reset();

            // WinForms dialogs shown from this thread need a single-threaded apartment.
            this.mWorkerThread.SetApartmentState(ApartmentState.STA);
            this.mWorkerThread.Start();
        }
        /// <summary>
        /// Show settings dialog box
        /// </summary>
        public void OnShowSettingsDialog()
        {
            if (this.mWorkerThread != null && this.mWorkerThread.IsAlive)
            {
                return;
            }
            this.mWorkerThread = new Thread(ShowSettingsDialogThreadFunction);
            this.mEventStopThread.Reset();
            this.mEventThreadStopped.Reset();

            this.mWorkerThread.SetApartmentState(ApartmentState.STA);
            this.mWorkerThread.Start();
        }
        /// <summary>
        /// Show trial message
        /// </summary>
        public void OnShowTrialMessage(string trialMessage)
        {
            if (this.mWorkerThread != null && this.mWorkerThread.IsAlive)
            {
                return;
            }
            this.mTrialMessage = trialMessage;
            this.mWorkerThread = new Thread(this.ShowTrialMessageThreadFunction);
            this.mEventStopThread.Reset();
            this.mEventThreadStopped.Reset();

            this.mWorkerThread.SetApartmentState(ApartmentState.STA);
            this.mWorkerThread.Start();
        }
        /// <summary>
        /// Stop any running threads 
        /// </summary>
        public void StopThread()
        {
            // Sets the stop request, then waits until the worker either confirms the stop or ends
            // on its own.
            if (this.mWorkerThread != null && this.mWorkerThread.IsAlive)
            {
                this.mEventStopThread.Set();

                while (this.mWorkerThread.IsAlive)
                {
                    // Waits up to 100 ms for confirmation, then pumps pending window messages so
                    // the calling UI thread stays responsive and a worker blocked on that thread
                    // can proceed.
                    if (WaitHandle.WaitAll(new ManualResetEvent[] { this.mEventThreadStopped }, 100, true))
                    {
                        break;
                    }
                
                    Application.DoEvents();
                }
            }
        }
        /// <summary>
        /// Stop running thread internally
        /// </summary>
        /// <returns>Returns true if stoped, false if not</returns>
        private bool StopWorkerThread()
        {
            // A zero timeout only polls the stop event. When a stop was requested, it confirms
            // through the stopped event so StopThread can return.
            if (this.mEventStopThread.WaitOne(0, true))
            {
                this.mEventThreadStopped.Set();
                return true;
            }

            return false;
        }
        #region Thread functions
        /// <summary>
        /// Thread function that handles getting file
        /// </summary>
        /// <param name="withResultBool">Show result or not</param>
        private void GetLatestVersionThreadFunction(object withResultBool)
        {
            // Each object starts with isError true, so a section that is never loaded stays marked
            // as failed.
            var download = new DownloadInfo();
            var inno = new DownloadInfo();
            var nsis = new DownloadInfo();

            try
            {
                if (this.StopWorkerThread())
                {
                    return;
                }

                var xml = new XmlDocument();
                // Ignore skips any DTD in the document instead of rejecting it.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using (var reader = XmlReader.Create(this.mXmlFileUrl, readerSettings))
                {
                    xml.Load(reader);
                }

                // The three sections come from the same document, and a missing or malformed
                // section marks only its own object as failed.
                download.isError = LoadXmlValues(xml, download, "/appinfo");
                inno.isError = LoadXmlValues(xml, inno, "/appinfo/inno");
                nsis.isError = LoadXmlValues(xml, nsis, "/appinfo/nsis");

            }
            catch (Exception)
            {
                // A failed fetch or parse reaches the updater with the top-level result marked as
                // an error.
                download.isError = true;
            }

            // A second stop check, taken after the network work, so a stop request made during the
            // fetch skips handing results to the updater.
            if (this.StopWorkerThread())
            {
                return;
            }

            bool somethingWasShown = false;
            try
            {
                // The updater's boolean result decides whether the installer download follows.
                somethingWasShown = this.mAppUpdater.Invoke(
                    new DelegateGetLatestVersionFinished(this.mAppUpdater.OnGetLatestVersionFinished),
                    withResultBool, download, inno, nsis);
            }
            catch (Exception)
            {
                download.isError = true;
            }

            if (somethingWasShown)
            {
                WebClient client;
                Uri uri;

                try 
                {    
                    this.mProgressDialog.ShowProgressDialog();
                    this.mProgressDialog.SetTitle("Visual & Installer - Downloader", "Downloading latest version...");

                    client = new WebClient();
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                    uri = new Uri(download.installer);
                    // Any earlier copy is removed first; File.Delete does not throw when the file
                    // is absent.
                    System.IO.File.Delete(Path.GetTempPath() + "vi-setup-latest.exe");
                    // The download runs asynchronously, so this thread returns right away, and the
                    // two handlers report progress and completion.
                    client.DownloadFileAsync(uri, Path.GetTempPath() + "vi-setup-latest.exe");
                } 
                catch (Exception ex) 
                {
                    try 
                    {
                        this.mProgressDialog.CloseDialog("Error while downloading the file:\r\n" + ex.Message, 3000);
                    } 
                    catch (Exception) 
                    {
                
                    }
                }
            }
        }

        /// <summary>
        /// Bytes are shown as megabytes with two decimals, for example 5,242,880 received of
        /// 10,485,760 gives "5.00 MB's / 10.00 MB's".
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.mProgressDialog.SetProgress(e.ProgressPercentage);
            this.mProgressDialog.UpdateMessage(
                string.Format("{0} MB's / {1} MB's",
                (((e.BytesReceived / 1024d) / 1024d).ToString("0.00")),
                (((e.TotalBytesToReceive / 1024d) / 1024d).ToString("0.00"))),
                 false);
        }

        /// <summary>
        /// Cancellation is checked before the error, and the file is started only when neither
        /// occurred. The dialog stays open 2 seconds for success or cancel and 3 seconds for
        /// errors.
        /// </summary>
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.mProgressDialog.CloseDialog("Download canceled by user!", 2000);
            }
            else
            {
                if (e.Error != null)
                {
                    this.mProgressDialog.CloseDialog(string.Format("Downloading error: {0}\nDetails:{1}", e.Error.Message, e.Error.InnerException == null ? "-" : e.Error.InnerException.Message), 3000);
                }
                else
                {
                    this.mProgressDialog.CloseDialog("File downloaded successfully.", 2000);

                    try
                    {
                        // If starting the file throws, CloseDialog is called a second time with
                        // the error text.
                        Process.Start(Path.GetTempPath() + "vi-setup-latest.exe");
                    }
                    catch (Exception ex)
                    {
                        this.mProgressDialog.CloseDialog("Error while starting the downloaded file:\r\n" + ex.Message, 3000);
                    }
                }
            }
        }
        /// <summary>
        /// Read values from xml file
        /// </summary>
        /// <param name="xmlDocument">XML document file</param>
        /// <param name="downloadInfo">Object to store values</param>
        /// <param name="path">XMLNode path</param>
        /// <returns>True on error, false on success</returns>
        private bool LoadXmlValues(XmlDocument xmlDocument, DownloadInfo downloadInfo, string path)
        {
            // Returns true on error and false on success, the reverse of a success flag. Each
            // child element is optional and leaves its default when absent.
            try
            {
                // When the path matches nothing, rootNode is null, and the next call throws into
                // the catch, so the section reports an error.
                XmlNode rootNode = xmlDocument.SelectSingleNode(path);

                XmlNode node = rootNode.SelectSingleNode("version");

                if (node != null)
                {
                    // An unparsable version or date throws, but the fields assigned before that
                    // point stay filled in.
                    downloadInfo.version = new Version(node.InnerText);
                }

                node = rootNode.SelectSingleNode("detail");

                if (node != null)
                {
                    downloadInfo.detail = node.InnerText;
                }

                node = rootNode.SelectSingleNode("url");

                if (node != null)
                {
                    downloadInfo.url = node.InnerText;
                }

                node = rootNode.SelectSingleNode("email");

                if (node != null)
                {
                    downloadInfo.email = node.InnerText;
                }

                node = rootNode.SelectSingleNode("installer");

                if (node != null)
                {
                    downloadInfo.installer = node.InnerText;
                }

                node = rootNode.SelectSingleNode("date");

                if (node != null)
                {
                    downloadInfo.date = DateTime.Parse(node.InnerText);
                }

                node = rootNode.SelectSingleNode("release");

                if (node != null)
                {
                    downloadInfo.release = node.InnerText;
                }

                node = rootNode.SelectSingleNode("text");

                if (node != null)
                {
                    downloadInfo.text = node.InnerText;
                }

                return false;
            }
            catch (Exception)
            {
                return true;
            }

        }
        /// <summary>
        /// Thread function that will handle showing tip of the day
        /// </summary>
        private void ShowTipOfTheDayThreadFunction()
        {
            // Checked before any form is built, so a pending stop request or a missing install
            // path shows nothing.
            if (this.StopWorkerThread() || string.IsNullOrEmpty(this.mDirectoryPath))
            {
                return;
            }
            var tip = new TipOfTheDayForm(this.mDirectoryPath);

            // The dialog is shown only when a tip could be loaded.
            if (tip.LoadRandomTip())
            {
                tip.ShowDialog();
            }
        }

        /// <summary>
        /// Thread function that will handle showing trial message
        /// </summary>
        private void ShowTrialMessageThreadFunction()
        {
            // An empty or null trial message shows nothing.
            if (this.StopWorkerThread() || string.IsNullOrEmpty(this.mTrialMessage))
            {
                return;
            }

            MessageBox.Show(this.mTrialMessage, "Visual & Installer", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Thread function that will handle showing settings dialog
        /// </summary>
        private void ShowSettingsDialogThreadFunction()
        {
            // The settings form is opened only when an install directory was read from the
            // registry.
            if (this.StopWorkerThread() || string.IsNullOrEmpty(this.mDirectoryPath))
            {
                return;
            }
            var settings = new SettingsForm();
            settings.ShowDialog();
        }
        #endregion
    }
}
