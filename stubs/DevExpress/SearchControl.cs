// Stand-in for DevExpress.XtraEditors.SearchControl and its RepositoryItemSearchControl
// properties: a text box that filters its Client tree. After typing it waits FindDelay ms (when
// AllowAutoApply) and then calls ActionSearch, which sets Client.FindFilterText; Enter searches
// at once and Escape clears the text and the filter.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemSearchControl
    {
        public ShowDefaultButtonsMode ShowDefaultButtonsMode { get; set; }

        /// <summary>Kept for the caller; there is no list of recent searches.</summary>
        public bool ShowMRUButton { get; set; }

        public TreeList Client { get; set; }

        /// <summary>Milliseconds between the last change of the text and the search.</summary>
        public int FindDelay { get; set; } = 1000;

        /// <summary>Whether a change of the text searches by itself (after FindDelay).</summary>
        public bool AllowAutoApply { get; set; } = true;

        /// <summary>Raised when the text changes; the sender is the SearchControl.</summary>
        public event EventHandler EditValueChanged;

        internal void RaiseEditValueChanged(object sender)
        {
            EditValueChanged?.Invoke(sender, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class SearchControl : TextEdit
    {
        private readonly Timer m_FindTimer = new Timer();

        public SearchControl()
        {
            m_FindTimer.Tick += (sender, e) =>
            {
                m_FindTimer.Stop();
                ActionSearch();
            };
        }

        public RepositoryItemSearchControl Properties { get; } = new RepositoryItemSearchControl();

        public TreeList Client
        {
            get { return Properties.Client; }
            set { Properties.Client = value; }
        }

        /// <summary>Applies the text to the client's find filter.</summary>
        protected virtual void ActionSearch()
        {
            if (Client != null)
                Client.FindFilterText = Text;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Properties.RaiseEditValueChanged(this);
            m_FindTimer.Stop();
            if (Properties.AllowAutoApply)
            {
                m_FindTimer.Interval = Math.Max(1, Properties.FindDelay);
                m_FindTimer.Start();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                m_FindTimer.Stop();
                ActionSearch();
            }
            else if (e.KeyCode == Keys.Escape && Text.Length > 0)
            {
                e.SuppressKeyPress = true;
                Text = "";
                m_FindTimer.Stop();
                ActionSearch();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_FindTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
