/*
 * Holds one action registration: the action id and two flags, one for whether it is a default
 * action and one for whether it applies to multi-selection. The values are fixed after
 * construction.
 */
namespace Cyvovo.Novapoint.Core.UI
{
    public class ActionReference
    {
        public ActionReference(string actionId, bool isDefaultAction, bool supportsMultiSelect) 
        {
            ActionId = actionId;
            IsDefaultAction = isDefaultAction;
            SupportsMultiSelect = supportsMultiSelect;
        }

        public string ActionId { get; private set; }
        public bool SupportsMultiSelect { get; private set; }
        public bool IsDefaultAction { get; private set; }
    }
}
