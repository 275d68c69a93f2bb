/*
 * Blanks a form's title for the lifetime of a using block and restores the saved title on Dispose.
 */
using System.Windows.Forms;

namespace SenseTimeTracker.Misc
{
    public class DialogHelper : System.IDisposable
    {
        private readonly string savedHeader;
        private readonly Form savedForm;

        public DialogHelper(Form form)
        {
            savedHeader = form.Text;
            savedForm = form;
            form.Text = string.Empty;
        }

        /// <summary>
        /// This overload first copies the current title onto the given control.
        /// </summary>
        public DialogHelper(Form form, Control newForm)
        {
            newForm.Text = form.Text;
            savedHeader = form.Text;
            savedForm = form;
            form.Text = string.Empty;
        }

        public void Dispose()
        {
            savedForm.Text = savedHeader;
        }
    }
}
