// Stand-in for the user at Visual Studio's screen: answers the next modal dialog the product
// opens (fills in its controls, then clicks a button), as someone at the keyboard would.
using System;
using System.Linq;
using System.Windows.Forms;

namespace VisualStudioStandIn
{
    public partial class VisualStudioHost
    {
        /// <summary>
        /// Runs the answer on the next modal dialog once it shows (from that dialog's own message
        /// loop, on this thread; not one another thread opens). Disposing the result withdraws the answer.
        /// </summary>
        public IDisposable AnswerNextDialog(Action<Form> answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !f.InvokeRequired);
                if (dialog == null)
                    return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Sets a control of the dialog by its name: a text box's text, a combo box's item, a
        /// check box's state.
        /// </summary>
        public static void SetControl(Form dialog, string name, string value)
        {
            Control control = dialog.Controls.Find(name, true).Single();
            if (control is CheckBox)
                ((CheckBox)control).Checked = bool.Parse(value);
            else if (control is ComboBox)
                ((ComboBox)control).SelectedItem = ((ComboBox)control).Items.Cast<object>().Single(i => i.ToString() == value);
            else
                control.Text = value;
        }
    }

    public static partial class Program
    {
        [HostCommand("dialog", "name=value|button ...  answer the next dialog: set its controls (\\n in a value is a new line) and click its buttons, in order")]
        public static void Dialog(VisualStudioHost host, string[] args)
        {
            host.AnswerNextDialog(dialog =>
            {
                host.Out.WriteLine("dialog \"" + dialog.Text + "\": " + string.Join(" ", args));
                foreach (string arg in args)
                {
                    int equals = arg.IndexOf('=');
                    if (equals < 0)
                        ((Button)dialog.Controls.Find(arg, true).Single()).PerformClick();
                    else
                        VisualStudioHost.SetControl(dialog, arg.Substring(0, equals), arg.Substring(equals + 1).Replace("\\n", Environment.NewLine));
                }
            });
        }
    }
}
