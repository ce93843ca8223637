/*
 * Search box that notifies listeners around each search.
 */
using System;
using DevExpress.XtraEditors;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Controls
{
    public class ExplorerViewSearchControl : SearchControl
    {
        public event EventHandler<EventArgs> Searching;
        public event EventHandler<EventArgs> Searched;

        protected override void ActionSearch()
        {
            // Searching fires before the base search runs and Searched after it returns.
            Searching?.Invoke(this, EventArgs.Empty);
            base.ActionSearch();
            Searched?.Invoke(this, EventArgs.Empty);
        }
    }
}
