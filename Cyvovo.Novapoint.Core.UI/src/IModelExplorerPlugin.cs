/*
 * Plugin contract that supplies lists of node builders and node child builders for the model
 * explorer.
 */
using System.Collections.Generic;
using Cyvovo.Core.Plugins;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI
{
    public interface IModelExplorerPlugin : IPlugin
    {
        List<NodeBuilderBase> GetNodeBuilders();
        List<NodeChildBuilderBase> GetNodeChildBuilders();
    }
}
