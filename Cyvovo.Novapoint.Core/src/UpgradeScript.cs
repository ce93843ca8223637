/*
 * Models an XML upgrade script that names the source model versions it accepts, the target model
 * and feature catalogue, and, for each original file name, the known CRC-32/size editions with the
 * file that replaces each group of them. CreateFromFile parses the root element and passes each
 * child element to a nested CreateFromXml, and the private constructor then checks the results.
 * Match tests whether a given source model qualifies. A FileReplacement looked up by name in
 * FileReplacements uses IsCurrent, ContainsFileEdition and GetReplacementFile to tell whether a
 * file's edition is current, known, or to be swapped for a replacement file. FileReplacementReport
 * gathers per-file outcomes into three lists and writes them as fixed-width text sections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Cyvovo.Core.Configuration;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    public class UpgradeScript
    {
        /// <summary>
        /// One model version the script accepts as a source, together with the feature catalogues
        /// allowed with it; Match compares callers' input against these.
        /// </summary>
        public class SourceModelVersionInfo
        {
            private const string TAG_MODEL_VERSION = "ModelVersion";

            public SourceModelVersionInfo(Version modelVersion, IEnumerable<ModelInfo> featureCatalogues)
            {
                if (modelVersion == null) throw new ArgumentNullException("modelVersion");
                if (featureCatalogues == null) throw new ArgumentNullException("featureCatalogues");

                ModelVersion = modelVersion;
                // Copying into a new List stops later changes to the caller's sequence from
                // showing here. It also runs the lazy Select from CreateFromXml at this point, so
                // a bad ModelInfo element throws during construction.
                FeatureCatalogues = new ReadOnlyCollection<ModelInfo>(new List<ModelInfo>(featureCatalogues));
            }

            public Version ModelVersion
            {
                get; private set;
            }

            public ReadOnlyCollection<ModelInfo> FeatureCatalogues
            {
                get; private set;
            }

            public override string ToString()
            {
                return string.Format("ModelVersion: {0}; FeatureCatalogues: {1}",
                                     ModelVersion, string.Join(", ", FeatureCatalogues.Select(mi => mi.ToString(true))));
            }

            public static SourceModelVersionInfo CreateFromXml(XmlElement modelElement)
            {
                if (modelElement == null) throw new ArgumentNullException("modelElement");

                // new Version needs at least a major and a minor part, such as "4.1"; text like
                // "4" or "x" throws, which aborts parsing of the whole script.
                Version modelVersion = new Version(modelElement.GetTextOfRequiredChildElement(TAG_MODEL_VERSION));
                // Any number of ModelInfo children is accepted, including none; the sequence stays
                // lazy until the constructor copies it.
                IEnumerable<ModelInfo> featureCatalogues = modelElement.SelectChildElements("ModelInfo").Select(ModelInfo.CreateFromXml);

                return new SourceModelVersionInfo(modelVersion, featureCatalogues);
            }
        }

        /// <summary>
        /// The version the script upgrades to and its single feature catalogue; unlike the source
        /// side, FeatureCatalogue may be null because the constructor does not check it.
        /// </summary>
        public class TargetModelVersionInfo
        {
            private const string TAG_MODEL_VERSION = "ModelVersion";

            public TargetModelVersionInfo(Version modelVersion, ModelInfo featureCatalogue)
            {
                if (modelVersion == null) throw new ArgumentNullException("modelVersion");

                ModelVersion = modelVersion;
                FeatureCatalogue = featureCatalogue;
            }

            public Version ModelVersion
            {
                get; private set;
            }

            public ModelInfo FeatureCatalogue
            {
                get; private set;
            }

            public static TargetModelVersionInfo CreateFromXml(XmlElement modelElement)
            {
                if (modelElement == null) throw new ArgumentNullException("modelElement");

                Version modelVersion = new Version(modelElement.GetTextOfRequiredChildElement(TAG_MODEL_VERSION));
                XmlElement featureCatalogueElement = modelElement.SelectSingleChildElement("ModelInfo", mandatory: true);
                // ModelInfo.CreateFromXml runs only when an element came back; otherwise the
                // target keeps a null FeatureCatalogue.
                ModelInfo featureCatalogue = (featureCatalogueElement != null) ? ModelInfo.CreateFromXml(featureCatalogueElement) : null;

                return new TargetModelVersionInfo(modelVersion, featureCatalogue);
            }
        }


        /// <summary>
        /// Identifies one version of a file's content by its CRC-32 and byte length. Two instances
        /// with the same pair compare equal, and the Contains lookups in Replacement rely on that.
        /// </summary>
        public class FileEdition : IEquatable<FileEdition>
        {
            public FileEdition(int crc32, long size)
            {
                Crc32 = crc32;
                Size = size;
            }

            public int Crc32
            {
                get;
            }

            public long Size
            {
                get;
            }

            public bool Equals(FileEdition other)
            {
                // A null other is never equal, so Equals(object) with a non-FileEdition argument
                // also yields false through the as cast.
                if (other == null)
                {
                    return false;
                }
                return Crc32 == other.Crc32 && Size == other.Size;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as FileEdition);
            }

            public override int GetHashCode()
            {
                // XOR of both hashes keeps equal editions on equal hash codes, consistent with
                // Equals.
                return Crc32.GetHashCode() ^ Size.GetHashCode();
            }

            public override string ToString()
            {
                // X prints the CRC in hex without padding, so 0x0000ABCD shows as "ABCD" and a
                // negative value such as -1 shows as "FFFFFFFF".
                return string.Format("CRC-32:{0:X} Size:{1:D}", Crc32, Size);
            }
        }


        /// <summary>
        /// Groups the editions that should all be replaced by one ReplacementFile. CurrentEdition,
        /// when set, is the edition a file already has after replacement and is kept out of
        /// Editions.
        /// </summary>
        public class Replacement
        {
            public Replacement(string replacementFile, FileEdition currentEdition, IEnumerable<FileEdition> editions)
            {
                if (replacementFile == null) throw new ArgumentNullException("replacementFile");
                if (editions == null) throw new ArgumentNullException("editions");

                ReplacementFile = replacementFile;
                CurrentEdition = currentEdition;
                Editions = new ReadOnlyCollection<FileEdition>(editions.ToList());
            }

            public string ReplacementFile
            {
                get;
            }

            public FileEdition CurrentEdition
            {
                get;
            }

            public ReadOnlyCollection<FileEdition> Editions
            {
                get;
            }

            /// <summary>
            /// Compares field by field without building a FileEdition; only Editions is searched,
            /// never CurrentEdition.
            /// </summary>
            public bool ContainsFileEdition(int crc32, long fileSize)
            {
                return Editions.Any(fe => fe.Crc32 == crc32 && fe.Size == fileSize);
            }

            public bool ContainsFileEdition(FileEdition fileEdition)
            {
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");
                // Contains uses FileEdition.Equals, so any instance with the same CRC and size
                // matches.
                return Editions.Contains(fileEdition);
            }
        }

        /// <summary>
        /// All Replacement groups for one original file name; it can only be built through
        /// CreateFromXml because the constructor is private.
        /// </summary>
        public class FileReplacement
        {
            private FileReplacement(string originalFileName, IEnumerable<Replacement> replacements)
            {
                if (originalFileName == null) throw new ArgumentNullException("originalFileName");
                if (replacements == null) throw new ArgumentNullException("replacements");

                OriginalFileName = originalFileName;
                Replacements = new ReadOnlyCollection<Replacement>(replacements.ToList());
            }

            public string OriginalFileName
            {
                get;
            }

            public ReadOnlyCollection<Replacement> Replacements
            {
                get;
            }

            public string GetReplacementFile(FileEdition originalEdition)
            {
                if (originalEdition == null) throw new ArgumentNullException("originalEdition");

                // When several groups hold the same edition, the first in document order wins.
                // Replacement.ContainsFileEdition ignores CurrentEdition, so passing a current
                // edition here throws ArgumentException; IsCurrent distinguishes that case.
                Replacement replacement = Replacements.FirstOrDefault(r => r.ContainsFileEdition(originalEdition));
                if (replacement == null)
                {
                    throw new ArgumentException(string.Format("No FileEdition {0} found in this FileReplacement ({1})", originalEdition, OriginalFileName),
                                                "originalEdition");
                }
                return replacement.ReplacementFile;
            }

            public bool ContainsFileEdition(int crc32, long fileSize)
            {
                return ContainsFileEdition(new FileEdition(crc32, fileSize));
            }

            public bool ContainsFileEdition(FileEdition fileEdition)
            {
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");

                // Also counts a current edition as known, so true means either replaceable or
                // already current; GetReplacementFile succeeds only for the first kind.
                return Replacements.Any(r => r.ContainsFileEdition(fileEdition) || fileEdition.Equals(r.CurrentEdition));
            }
            public bool IsCurrent(FileEdition fileEdition)
            {
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");

                // A group with a null CurrentEdition never matches, because FileEdition.Equals
                // returns false for null.
                return Replacements.Any(r => fileEdition.Equals(r.CurrentEdition));
            }


            private const string TAG_REPLACEMENT = "Replacement";
            private const string TAG_ORIGINAL_FILENAME = "OriginalFileName";
            private const string TAG_FILE_EDITION = "FileEdition";
            private const string TAG_CRC32 = "Crc32";
            private const string TAG_SIZE = "Size";
            private const string TAG_REPLACEMENT_FILE = "ReplacementFile";
            private const string ATTR_CURRENT = "current";

            /// <summary>
            /// Reads every Replacement child in document order plus the required OriginalFileName
            /// text, which becomes this item's key in FileReplacementCollection.
            /// </summary>
            public static FileReplacement CreateFromXml(XmlElement fileReplacementElement)
            {
                if (fileReplacementElement == null) throw new ArgumentNullException("fileReplacementElement");

                List<Replacement> replacements = new List<Replacement>();
                foreach (XmlElement replacementElement in fileReplacementElement.SelectChildElements(TAG_REPLACEMENT))
                {
                    replacements.Add(CreateReplacementFromXml(replacementElement));
                }

                return new FileReplacement(
                        fileReplacementElement.GetTextOfRequiredChildElement(TAG_ORIGINAL_FILENAME),
                        replacements
                    );
            }

            private static Replacement CreateReplacementFromXml(XmlElement replacementElement)
            {
                if (replacementElement == null) throw new ArgumentNullException("replacementElement");

                List<FileEdition> fileEditions = new List<FileEdition>();
                FileEdition currentEdition = null;
                // Each FileEdition child must hold Crc32 and Size. One marked current="true"
                // becomes CurrentEdition, and every other one goes into the list of editions to
                // replace.
                foreach (XmlElement fileEditionElement in replacementElement.SelectChildElements(TAG_FILE_EDITION))
                {
                    string crc32Text = fileEditionElement.GetTextOfRequiredChildElement(TAG_CRC32);
                    int crc32;
                    // HexNumber reads up to eight hex digits into an int, so "FFFFFFFF" gives -1
                    // and round-trips through the X format. A "0x" prefix or non-hex text fails
                    // and raises XmlException quoting the element.
                    if (!Int32.TryParse(crc32Text, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out crc32))
                        throw new XmlException("Element 'Crc32' doesn't contain a valid hex value." + Environment.NewLine + fileEditionElement.OuterXml);

                    string sizeText = fileEditionElement.GetTextOfRequiredChildElement(TAG_SIZE);
                    long size;
                    // Size is parsed as a decimal integer using the current culture.
                    if (!Int64.TryParse(sizeText, out size))
                        throw new XmlException("Element 'Size' doesn't contain an integer value." + Environment.NewLine + fileEditionElement.OuterXml);

                    FileEdition fileEdition = new FileEdition(crc32, size);
                    // The comparison ignores case, so "True" also marks the current edition; any
                    // other value, or no attribute, leaves the edition in the replaceable list.
                    if (string.Equals(fileEditionElement.GetAttribute(ATTR_CURRENT), "true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // At most one current edition is allowed per Replacement; a second one
                        // throws, quoting the whole Replacement element.
                        if (currentEdition != null)
                        {
                            throw new XmlException("Element Replacement contains more than one FileEdition element with the current attribute set." +
                                                   Environment.NewLine + replacementElement.OuterXml);
                        }
                        currentEdition = fileEdition;
                    }
                    else
                    {
                        fileEditions.Add(fileEdition);
                    }
                }

                // With no current-marked edition, CurrentEdition stays null and the group is
                // matched only through its Editions.
                return new Replacement(replacementElement.GetTextOfRequiredChildElement(TAG_REPLACEMENT_FILE), currentEdition, fileEditions);
            }
        }

        /// <summary>
        /// Indexes FileReplacement items by OriginalFileName with a current-culture,
        /// case-insensitive comparer, so "Road.xml" and "ROAD.XML" are one key and adding both
        /// throws ArgumentException.
        /// </summary>
        public class FileReplacementCollection : KeyedCollection<string, FileReplacement>
        {
            public FileReplacementCollection()
                : base(StringComparer.CurrentCultureIgnoreCase)
            { }

            /// <summary>
            /// Checking Contains first makes a missing name yield false and null rather than the
            /// KeyNotFoundException the indexer would throw.
            /// </summary>
            public bool TryGetValue(string originalFileName, out FileReplacement value)
            {
                if (Contains(originalFileName))
                {
                    value = base[originalFileName];
                    return true;
                }
                else
                {
                    value = null;
                    return false;
                }
            }

            protected override string GetKeyForItem(FileReplacement item)
            {
                if (item == null) throw new ArgumentNullException("item");

                return item.OriginalFileName;
            }
        }


        /// <summary>
        /// The target feature catalogue's numeric PID and producer text, read from the FC element
        /// inside TargetModel.
        /// </summary>
        public class FeatureCatalogId
        {
            private const string TAG_PID = "PID";
            private const string TAG_PRODUCER = "Producer";
            public FeatureCatalogId(int pid, string producer)
            {
                PID = pid;
                Producer = producer;
            }

            public int PID { get; private set; }
            public string Producer { get; private set; }

            public static FeatureCatalogId CreateFromXml(XmlElement fcElement)
            {
                if (fcElement == null) throw new ArgumentNullException("fcElement");

                // Int32.Parse throws FormatException or OverflowException on bad PID text, not the
                // XmlException used for file editions.
                var pid = Int32.Parse(fcElement.GetTextOfRequiredChildElement(TAG_PID));
                var producer = fcElement.GetTextOfRequiredChildElement(TAG_PRODUCER);

                return new FeatureCatalogId(pid, producer);
            }
        }

        /// <summary>
        /// Sorts per-file outcomes into up-to-date, replaced and unknown-content lists and renders
        /// each list as a text section.
        /// </summary>
        public class FileReplacementReport
        {
            public class Item
            {
                public Item(string file, FileEdition fileEdition, string taskName)
                {
                    if (file == null) throw new ArgumentNullException("file");
                    if (fileEdition == null) throw new ArgumentNullException("fileEdition");
                    if (taskName == null) throw new ArgumentNullException("taskName");

                    File = file;
                    FileEdition = fileEdition;
                    TaskName = taskName;
                }

                public string File
                {
                    get;
                }

                public FileEdition FileEdition
                {
                    get;
                }

                public string TaskName
                {
                    get;
                }

                public override string ToString()
                {
                    return string.Format("File '{0}' ({1}) of task '{2}'", File, FileEdition, TaskName);
                }
            }

            /// <summary>
            /// The private lists own the items. The public ReadOnlyCollection properties wrap these
            /// same lists, so they reflect every later Add and Clear without being rebuilt.
            /// </summary>
            private readonly List<Item> m_UpToDateItems = new List<Item>();
            private readonly List<Item> m_ReplacedItems = new List<Item>();
            private readonly List<Item> m_UnknownContentItems = new List<Item>();

            public FileReplacementReport()
            {
                UpToDateItems = new ReadOnlyCollection<Item>(m_UpToDateItems);
                ReplacedItems = new ReadOnlyCollection<Item>(m_ReplacedItems);
                UnknownContentItems = new ReadOnlyCollection<Item>(m_UnknownContentItems);
            }

            public ReadOnlyCollection<Item> UpToDateItems
            {
                get;
            }

            public ReadOnlyCollection<Item> ReplacedItems
            {
                get;
            }

            public ReadOnlyCollection<Item> UnknownContentItems
            {
                get;
            }

            /// <summary>
            /// The read-only views stay valid and simply show empty lists afterwards.
            /// </summary>
            public void Clear()
            {
                m_UnknownContentItems.Clear();
                m_ReplacedItems.Clear();
                m_UpToDateItems.Clear();
            }

            public void AddUpToDateItem(string file, FileEdition fileEdition, string taskName)
            {
                if (taskName == null) throw new ArgumentNullException("taskName");
                if (file == null) throw new ArgumentNullException("file");
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");

                // Items are appended in call order, which is the order the text sections list
                // them.
                m_UpToDateItems.Add(new Item(file, fileEdition, taskName));
            }

            public void AddReplacedItem(string file, FileEdition fileEdition, string taskName)
            {
                if (taskName == null) throw new ArgumentNullException("taskName");
                if (file == null) throw new ArgumentNullException("file");
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");

                m_ReplacedItems.Add(new Item(file, fileEdition, taskName));
            }

            public void AddUnknownContentItem(string file, FileEdition fileEdition, string taskName)
            {
                if (taskName == null) throw new ArgumentNullException("taskName");
                if (file == null) throw new ArgumentNullException("file");
                if (fileEdition == null) throw new ArgumentNullException("fileEdition");

                m_UnknownContentItems.Add(new Item(file, fileEdition, taskName));
            }

            public void SaveReportForUpToDateItems(FileInfo fileInfo)
            {
                if (fileInfo == null) throw new ArgumentNullException("fileInfo");

                // CreateText creates the file or overwrites existing content, writing UTF-8.
                using (StreamWriter sw = fileInfo.CreateText())
                {
                    sw.Write(GetUptoDateItemsText());
                }
            }

            public string GetUptoDateItemsText()
            {
                StringBuilder sb = new StringBuilder();
                // Each section is fixed explanatory text, a blank line, the column header, then
                // one line per item; with no items the section ends at the header.
                sb.AppendLine("The following conversion files were already up to date (no upgrade needed).");
                sb.AppendLine();
                sb.AppendLine(FormatHeader());
                foreach (Item item in m_UpToDateItems)
                {
                    sb.AppendLine(FormatLine(item));
                }
                return sb.ToString();
            }

            /// <summary>
            /// Writes all three sections into one file in this order: unknown content, replaced, up
            /// to date, with a blank line between sections.
            /// </summary>
            public void SaveReport(FileInfo fileInfo)
            {
                if (fileInfo == null) throw new ArgumentNullException("fileInfo");

                using (StreamWriter sw = fileInfo.CreateText())
                {
                    sw.Write(GetUnknownContentText());
                    sw.WriteLine();
                    sw.Write(GetReplacedItemsText());
                    sw.WriteLine();
                    sw.Write(GetUptoDateItemsText());
                }
            }

            public void SaveReportForReplacedItems(FileInfo fileInfo)
            {
                if (fileInfo == null) throw new ArgumentNullException("fileInfo");

                using (StreamWriter sw = fileInfo.CreateText())
                {
                    sw.Write(GetReplacedItemsText());
                }
            }

            public string GetReplacedItemsText()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("The following conversion files were upgraded successfully.");
                sb.AppendLine();
                sb.AppendLine(FormatHeader());
                foreach (Item item in m_ReplacedItems)
                {
                    sb.AppendLine(FormatLine(item));
                }
                return sb.ToString();
            }

            public void SaveReportForUnknownContent(FileInfo fileInfo)
            {
                if (fileInfo == null) throw new ArgumentNullException("fileInfo");

                using (StreamWriter sw = fileInfo.CreateText())
                {
                    sw.Write(GetUnknownContentText());
                }
            }

            public string GetUnknownContentText()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("The conversion files for the tasks listed below were not upgraded to the latest version because they have been modified by the user in Novapoint 19.xx.");
                sb.AppendLine("If you wish to add the latest improvements to the conversion rules included in Novapoint 20.00, you need to add manually to these tasks.");
                sb.AppendLine("See release notes for more information.");
                sb.AppendLine();
                sb.AppendLine(FormatHeader());
                foreach (Item item in m_UnknownContentItems)
                {
                    sb.AppendLine(FormatLine(item));
                }
                return sb.ToString();
            }

            public static string FormatLine(Item item)
            {
                if (item == null) throw new ArgumentNullException("item");

                // Columns match FormatHeader: task left-aligned in 50 characters, CRC hex
                // left-aligned in 8, size right-aligned in 8, then the file. For example, task
                // "Roads", CRC 0x1A2B and size 512 give "Roads" plus 45 spaces, "1A2B    ", "
                // 512", then the path. Longer values are not cut and push later columns right.
                return string.Format("{0,-50} {1,-8:X} {2,8} {3}", item.TaskName, item.FileEdition.Crc32, item.FileEdition.Size, item.File);
            }

            public static string FormatHeader()
            {
                return string.Format("{0,-50} {1,-8} {2,8} {3}", "Task", "CRC-32", "Size", "File");
            }
        }

        /// <summary>
        /// Always holds at least one entry, because both CreateFromFile and the constructor reject
        /// an empty list.
        /// </summary>
        public ReadOnlyCollection<SourceModelVersionInfo> SourceModels
        {
            get;
        }

        public TargetModelVersionInfo TargetModel
        {
            get; private set;
        }

        public FeatureCatalogId TargetFeatureCatalog
        {
            get; private set;
        }

        public FileReplacementCollection FileReplacements
        {
            get; private set;
        }

        /// <summary>
        /// Without a catalogue, any source model with an equal version matches. With one, the same
        /// model must also pass sourceFeatureCatalogue.IsCompatible against its catalogue list.
        /// Version == compares by value, so two separate 2.0 instances are equal, but 2.0 and 2.0.0
        /// are not.
        /// </summary>
        public bool Match(Version sourceModelVersion, ModelInfo sourceFeatureCatalogue)
        {
            if (sourceModelVersion == null) throw new ArgumentNullException("sourceModelVersion");

            if (sourceFeatureCatalogue == null)
                return SourceModels.Any(sm => sm.ModelVersion == sourceModelVersion);
            else
                return SourceModels.Any(sm => sm.ModelVersion == sourceModelVersion && sourceFeatureCatalogue.IsCompatible(sm.FeatureCatalogues));
        }

        /// <summary>
        /// The root element's version attribute must equal this exactly under ordinal string
        /// comparison, so "2.00" is rejected.
        /// </summary>
        private const string CONFIG_VERSION = "2.0";
        private const string ATTR_VERSION = "version";
        private const string TAG_SOURCE_MODEL = "SourceModel";

        private const string TAG_TARGET_MODEL = "TargetModel";
        private const string TAG_FC = "FC";
        private const string TAG_FILE_REPLACEMENTS = "FileReplacements";
        private const string TAG_FILE_REPLACEMENT = "FileReplacement";

        public static UpgradeScript CreateFromFile(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            XmlDocument upgradeScriptDocument = new XmlDocument();
            // Load throws for an unreadable file or malformed XML before any check below runs.
            upgradeScriptDocument.Load(path);

            XmlElement rootElement = upgradeScriptDocument.DocumentElement;
            if (rootElement == null)
                throw new XmlException("No root element found in '" + path + "'");

            string version = rootElement.GetAttribute(ATTR_VERSION);
            if (version != CONFIG_VERSION)
                throw new NotSupportedException("UpgradeScript file version is not supported (" + version + ")");

            List<SourceModelVersionInfo> sourceModels = new List<SourceModelVersionInfo>();
            // SourceModel elements are read in document order, which is also the order Match tests
            // them in.
            foreach (XmlElement sourceModelElement in rootElement.SelectChildElements(TAG_SOURCE_MODEL))
            {
                sourceModels.Add(SourceModelVersionInfo.CreateFromXml(sourceModelElement));
            }
            // Rejecting an empty list here gives a message naming the file; the constructor
            // repeats the check for other callers.
            if (sourceModels.Count == 0)
            {
                throw new ArgumentException("Upgrade script '" + path + "' contains no SourceModel elements", "path");
            }

            var targetModelElement = rootElement.SelectSingleChildElement(TAG_TARGET_MODEL, mandatory: false);
            var targetModel = TargetModelVersionInfo.CreateFromXml(targetModelElement);
            // The FC element is looked up under TargetModel, not under the root.
            var targetFeatureCatalogElement = targetModelElement.SelectSingleChildElement(TAG_FC, mandatory: true);
            var targetFeatureCatalogId = targetFeatureCatalogElement != null ? FeatureCatalogId.CreateFromXml(targetFeatureCatalogElement) : null;

            FileReplacementCollection fileReplacements = new FileReplacementCollection();
            var fileReplacementsElement = rootElement.SelectSingleChildElement(TAG_FILE_REPLACEMENTS, mandatory: true);
            if(fileReplacementsElement != null)
            {
                // Each FileReplacement is keyed by its original name when added, so two elements
                // with the same name, ignoring case, throw ArgumentException.
                foreach (XmlElement fileReplacementElement in fileReplacementsElement.SelectChildElements(TAG_FILE_REPLACEMENT))
                {
                    fileReplacements.Add(FileReplacement.CreateFromXml(fileReplacementElement));
                }
            }

            return new UpgradeScript(sourceModels, targetModel, targetFeatureCatalogId, fileReplacements);
        }

        /// <summary>
        /// Wraps the given source list in a ReadOnlyCollection rather than copying it.
        /// TargetFeatureCatalog is not checked and may be null.
        /// </summary>
        private UpgradeScript(List<SourceModelVersionInfo> sourceModels, TargetModelVersionInfo targetModel, FeatureCatalogId targetFeatureCatalog, FileReplacementCollection fileReplacements)
        {
            if (sourceModels == null) throw new ArgumentNullException("sourceModels");
            if (targetModel == null) throw new ArgumentNullException("targetModel");
            if (fileReplacements == null) throw new ArgumentNullException("fileReplacements");
            if (sourceModels.Count == 0) throw new ArgumentException("No source models provided", "sourceModels");

            SourceModels = new ReadOnlyCollection<SourceModelVersionInfo>(sourceModels);
            TargetModel = targetModel;
            TargetFeatureCatalog = targetFeatureCatalog;
            FileReplacements = fileReplacements;
        }

    }
}
