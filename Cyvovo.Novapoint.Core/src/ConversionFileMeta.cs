/*
 * Mutable record of a conversion file's header attributes as filled in by ConversionFileHelper:
 * the feature catalogs, name and description, and the format, version, model version and
 * compatibility of both source and destination.
 */
namespace Cyvovo.Novapoint.Core
{
   class ConversionFileMeta
   {
     public string SourceFormat { get; set; }
     public string SourceVersion { get; set; }
     public string SourceModelVersion { get; set; }
     public CompatibilityEnum SourceCompatibility { get; set; }
     public CompatibilityEnum DestinationCompatibility { get; set; }
     public string DestinationFormat { get; set; }
     public string DestinationVersion { get; set; }
     public string DestinationModelVersion { get; set; }
    public string SourceFeatureCatalog { get; set; }
    public string DestinationFeatureCatalog { get; set; }
    public string Name { get; set; }
     public string Description { get; set; }
   }
 }
