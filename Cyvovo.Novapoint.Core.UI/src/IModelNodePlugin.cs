/*
 * Plugin contract for supplying the explorer node that represents a model under an owner control.
 */
using System.Windows.Forms;

namespace Cyvovo.Novapoint.Core.UI
{
    public interface IModelNodePlugin : Cyvovo.Core.Plugins.IPlugin
    {
        ExplorerViewNodeBase GetNodeForModel(Cyvovo.Core.Model.IModel model, Control owner);
    }
}
