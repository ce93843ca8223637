/*
 * Pulls the header attributes of a conversion file's ConversionFile element into a
 * ConversionFileMeta without building a document tree. The reader walks every node and copies the
 * attributes of each ConversionFile element into one shared object. Compatibility attributes pass
 * through ParseCompatibility, so they never come back as raw text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;

namespace Cyvovo.Novapoint.Core
{
  internal static class ConversionFileHelper
  {
    public static ConversionFileMeta PreReadConversionFileMeta(string fileName)
    {
      var meta = new ConversionFileMeta();
      // A missing file is not an error: the caller gets a meta object whose string properties are
      // all null.
      if (File.Exists(fileName))
      {
        try
        {
          using (var sr = System.IO.File.OpenText(fileName))
          {
            var textReader = new XmlTextReader(sr);
            // With DTDs prohibited, a file that contains one raises XmlException and ends in the
            // null return below.
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            while (textReader.Read())
            {
              // If the file has several ConversionFile elements, later ones overwrite earlier
              // values, so the last one wins. Attributes absent from it become null.
              if (textReader.NodeType == XmlNodeType.Element && textReader.Name == "ConversionFile")
              {
                meta.SourceFeatureCatalog = textReader.GetAttribute("sourceFeatureCatalog");
                meta.DestinationFeatureCatalog = textReader.GetAttribute("destinationFeatureCatalog");
                meta.Name = textReader.GetAttribute("name");
                meta.Description = textReader.GetAttribute("desc");
                meta.SourceFormat = textReader.GetAttribute("sourceFormat");
                meta.SourceVersion = textReader.GetAttribute("sourceVersion");
                meta.SourceModelVersion = textReader.GetAttribute("sourceModelVersion");
                meta.SourceCompatibility = ParseCompatibility(textReader.GetAttribute("sourceCompatibility"));
                meta.DestinationFormat = textReader.GetAttribute("destinationFormat");
                meta.DestinationVersion = textReader.GetAttribute("destinationVersion");
                meta.DestinationModelVersion = textReader.GetAttribute("destinationModelVersion");
                meta.DestinationCompatibility = ParseCompatibility(textReader.GetAttribute("destinationCompatibility"));
              }
            }
          }
        }
        catch (XmlException e)
        {
          m_Log.ErrorFormat($"Unable to read file '{fileName}'. Exception message: {e.Message}");
          // Returning null here, unlike the empty meta returned for a missing file, tells the
          // caller that the file existed but could not be read as XML.
          return null;
        }
      }
      return meta;
    }

    /// <summary>
    /// Matching is case-sensitive. Null, absent or unrecognised text, such as "backward", falls
    /// back to Exact.
    /// </summary>
    private static CompatibilityEnum ParseCompatibility(string compatibility) 
    { 
      switch (compatibility)
      {
        case "Exact":
          return CompatibilityEnum.Exact;
        case "Backward":
          return CompatibilityEnum.Backward;
        case "Forward":
          return CompatibilityEnum.Forward;
        case "Both":
          return CompatibilityEnum.Both;
        default:
          return CompatibilityEnum.Exact;
      }
    }

    private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
