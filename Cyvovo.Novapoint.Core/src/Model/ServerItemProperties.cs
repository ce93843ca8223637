namespace Cyvovo.Novapoint.Core
{
    /// <summary>Where a server model comes from; read from the model file's Server element.</summary>
    public class QuadriServerSource
    {
        internal QuadriServerSource(ServerItemProperties properties)
        {
            Properties = properties;
        }

        public ServerItemProperties Properties { get; }
    }

    /// <summary>The address and identity of a server model.</summary>
    public class ServerItemProperties
    {
        public bool UseSSL { get; internal set; }
        public string ServerName { get; internal set; }
        public string Port { get; internal set; }
        public string ApplicationName { get; internal set; }
        public string QMMName { get; internal set; }
        public string TcpsProjectId { get; internal set; }
        public string TcpsOrganizationId { get; internal set; }
        public string ModelSchemaName { get; internal set; }
        public string ProjectId { get; internal set; }
        public string WorksetId { get; internal set; }
        public string UserName { get; internal set; }
        public int? Region { get; internal set; }
    }

    /// <summary>The feature catalogue a model's feature types come from.</summary>
    public class FeatureCatalogueInfo
    {
        public string Name { get; internal set; }
        public string Version { get; internal set; }
        public string PersistentId { get; internal set; }
        public string Owner { get; internal set; }
        public string Producer { get; internal set; }
        public string FileName { get; internal set; }
    }
}
