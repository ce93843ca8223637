// Stand-in for the modeller's spatial-to-network feature tools (Novapoint.Core) and the road
// database's connection type (nvdb): associations are made between the features in memory.
using System.Collections.Generic;
using Cyvovo.Novapoint.Core;

namespace nvdb
{
    public interface IConnection
    {
        int FeatureId { get; }

        int ConnectedFeatureId { get; }
    }

    /// <summary>A connection from a feature to another, at positions along the two.</summary>
    public class Connection : IConnection
    {
        public Connection(int featureId, int featureTypeId, double fromPosition, double toPosition, double connectedFromPosition, double connectedToPosition, int connectedFeatureId)
        {
            FeatureId = featureId;
            ConnectedFeatureId = connectedFeatureId;
        }

        public int FeatureId { get; }

        public int ConnectedFeatureId { get; }
    }
}

namespace Novapoint.Core.Modeler.SpatialToNetworkFeature
{
    /// <summary>Makes child associations from features to the features they connect to.</summary>
    public class FeatureAssociator
    {
        private Dictionary<int, List<nvdb.IConnection>> m_Connections = new Dictionary<int, List<nvdb.IConnection>>();

        public QuadriFeatureSet FromFeatureSet { get; set; }

        public void SetConnections(Dictionary<int, List<nvdb.IConnection>> connections)
        {
            m_Connections = connections;
        }

        public void CreateAssociations()
        {
            for (int i = 0; i < FromFeatureSet.Count; i++)
            {
                QuadriFeatureItem feature = FromFeatureSet.GetItem(i);
                List<nvdb.IConnection> connections;
                if (!m_Connections.TryGetValue(feature.FeatureId, out connections))
                    continue;
                foreach (nvdb.IConnection connection in connections)
                {
                    QuadriFeatureItem connected = feature.Model.Project.GetFeatureItemFromId(connection.ConnectedFeatureId);
                    if (connected != null)
                        feature.CreateAssociation(QuadriAffiliationType.Child, connected);
                }
            }
        }
    }

    public static class SpatialToNetworkFeatureManager
    {
        public static FeatureAssociator GetFeatureAssociator()
        {
            return new FeatureAssociator();
        }
    }
}

namespace Novapoint.Core.Resources
{
    /// <summary>Namespaces of the modeller that the explorer imports and uses nothing from.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Novapoint.Core.UI.Help
{
    internal static class NamespaceMarker
    {
    }
}

namespace Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    internal static class NamespaceMarker
    {
    }
}

namespace NovaPoint.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace Novapoint.Core.UI
{
    internal static class NamespaceMarker
    {
    }
}
