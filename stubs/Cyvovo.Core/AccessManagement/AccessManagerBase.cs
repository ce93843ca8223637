// Stand-in for the maker's access-management framework: the base of the application's access
// manager, holding the current access state and telling listeners when it changes.
using System;

namespace Cyvovo.Core.AccessManagement
{
    public class AccessManagerBase
    {
        public event EventHandler AccessChanged;

        public bool HasAccess { get; private set; }

        public void SetAccess(bool hasAccess)
        {
            if (HasAccess == hasAccess) return;
            HasAccess = hasAccess;
            AccessChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
