/*
 * Yields first, so the caller gets the task back before the modal loop starts; a form already
 * disposed by then is not shown and reports OK.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calleFen.AllProjects.Extensions
{
    internal static class DialogExt
    {
        public static async Task<DialogResult> ShowDialogAsync(this Form @this)
        {
            await Task.Yield();
            if (@this.IsDisposed)
                return DialogResult.OK;
            return @this.ShowDialog();
        }
    }
}
