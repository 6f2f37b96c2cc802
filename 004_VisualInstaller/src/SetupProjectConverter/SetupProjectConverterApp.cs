namespace SetupProjectConverter
{
    using System;
    using SetupProjectConverterGUI;

    /// <summary>
    /// Converts a setup project into an NSIS or Inno Setup project.
    /// </summary>
    public class SetupProjectConverterApp
    {
        public AsynchronousDialog ProgressDialog;

        public SetupProjectConverterApp(string projectPath, InputProject input, OutputProject output)
        {
            ProgressDialog = new AsynchronousDialog();
        }

        public void ConvertProject()
        {
            throw new NotImplementedException();
        }

        public void ProgressMessageAppend(string message)
        {
            ProgressDialog.UpdateMessage(message, true);
        }
    }
}
