using System;
using System.Windows.Forms;

namespace VisualInstaller
{
    /// <summary>
    /// MessageBox designer.
    /// </summary>
    public class MsgBoxForm : Form
    {
        public void InitializeAsNSIS()
        {
            throw new NotImplementedException();
        }

        public void InitializeAsInnoSetup()
        {
            throw new NotImplementedException();
        }

        public string[] GetResultCode()
        {
            throw new NotImplementedException();
        }
    }
}
