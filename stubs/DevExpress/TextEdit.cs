// Stand-in for DevExpress.XtraEditors BaseEdit and TextEdit (a WinForms TextBox with the
// DevExpress border setting) and for the DevExpress.XtraEditors.Controls enumerations
// BorderStyles and ShowDefaultButtonsMode.
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder,
        Simple
    }

    public enum ShowDefaultButtonsMode
    {
        Default,
        AutoChangeSearchToClear
    }
}

namespace DevExpress.XtraEditors
{
    public class BaseEdit : TextBox
    {
        private BorderStyles m_BorderStyle;

        public new BorderStyles BorderStyle
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None
                    : value == BorderStyles.Simple ? System.Windows.Forms.BorderStyle.FixedSingle
                    : System.Windows.Forms.BorderStyle.Fixed3D;
            }
        }
    }

    public class TextEdit : BaseEdit
    {
        /// <summary>Enter and Escape reach the KeyDown handlers (they confirm or cancel an edit).</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Enter || key == Keys.Escape || base.IsInputKey(keyData);
        }
    }
}
