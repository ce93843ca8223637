// Stand-in for the maker's message box (the WinForms one) and its owner-window helper.
using System.Windows.Forms;

namespace Cyvovo.Core.UI
{
    public static class VnMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, text, caption, buttons);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    public static class ControlExtensions
    {
        /// <summary>The form that owns the control's form, or null when it has no owner.</summary>
        public static Form GetOwnerWindow(this Control control)
        {
            return control.FindForm()?.Owner;
        }
    }
}
