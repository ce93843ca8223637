/*
 * Builds a model from an XML file: its root element gives the model's id, name, category, flags
 * and optional server, and its children give the project and the task tree. Everything is parsed
 * into local objects first, and the model's properties are assigned together at the end, so a
 * parse error thrown partway leaves them as they were. Order matters: feature types must exist
 * before features look them up, and features and net elements must exist before sub-models claim
 * them. The task tree is read recursively from the Tasks element. Small helpers at the end turn
 * attribute text into numbers, flags, dates, enums and id lists, with defaults for absent
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Cyvovo.Core.Configuration;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Reads a model file (its format is in README) into a model, replacing its content only once the
    /// whole file has been read.
    /// </summary>
    internal static class QuadriModelReader
    {
        /// <summary>
        /// Loads model.FileName, which must name a readable XML file.
        /// </summary>
        public static void Read(QuadriModel model)
        {
            XmlDocument document = new XmlDocument();
            document.Load(model.FileName);
            XmlElement root = document.DocumentElement;

            // A missing Id gives an empty string, which Guid.Parse rejects with a FormatException.
            Guid modelId = Guid.Parse(root.GetAttribute("Id"));
            QuadriModelCategory category = EnumValue(root, "Category", QuadriModelCategory.Normal);
            bool recovered = Flag(root, "Recovered");
            XmlElement server = root.SelectSingleChildElement("Server", false);
            // FeatureCatalogue is optional; ReadCatalogue turns a null element into empty strings.
            QuadriProject project = new QuadriProject(model, root.GetAttribute("TypeRegistry"), ReadCatalogue(root.SelectSingleChildElement("FeatureCatalogue", false)));
            // Feature types go in first because ReadFeature looks each feature's Type up in this
            // dictionary; a repeated Id makes Dictionary.Add throw.
            foreach (XmlElement element in root.SelectChildElements("FeatureType"))
            {
                int id = Number(element, "Id");
                project.FeatureTypes.Add(id, new QuadriFeatureTypeItem(project, id, element.GetAttribute("Name"), EnumValue(element, "Category", QuadriFeatureTypeCategory.Normal)));
            }
            foreach (XmlElement element in root.SelectChildElements("Feature"))
                project.FeatureList.Add(ReadFeature(model, project, element));
            foreach (XmlElement element in root.SelectChildElements("Link"))
                project.NetElementList.Add(ReadLink(model, element));
            // Nodes only need state, dirty flag and validations, so they skip ReadLink; links and
            // nodes share one list, links first.
            foreach (XmlElement element in root.SelectChildElements("Node"))
                project.NetElementList.Add(ReadNetElement(new QuadriNetNode(model, Number(element, "Id"), element.GetAttribute("Name")), element));
            // Sub-models come last: each copies the project's feature types and marks already-read
            // features and net elements as its own.
            foreach (XmlElement element in root.SelectChildElements("SubModel"))
                project.SubModelList.Add(ReadSubModel(project, element));

            QuadriTaskTree taskTree = new QuadriTaskTree(model);
            XmlElement tasks = root.SelectSingleChildElement("Tasks", false);
            // Without a Tasks element the tree keeps no root. The element's name Tasks falls to
            // the default case in ReadTaskType, which always makes a composite, so the cast holds.
            if (tasks != null)
                taskTree.Root = (QuadriCompositeTaskDefinition)ReadTaskType(model, modelId, tasks);

            model.ModelId = modelId;
            // Without a Name attribute the file name is used, so Road.xml gives the name Road.
            model.Name = root.HasAttribute("Name") ? root.GetAttribute("Name") : Path.GetFileNameWithoutExtension(model.FileName);
            model.Category = category;
            model.IsRecovered = recovered;
            // The server element was found earlier, but its properties are only read here, after
            // the rest of the file has parsed.
            model.ServerSource = server == null ? null : new QuadriServerSource(ReadServer(server));
            model.Project = project;
            model.TaskTree = taskTree;
        }

        private static ServerItemProperties ReadServer(XmlElement element)
        {
            return new ServerItemProperties
            {
                UseSSL = Flag(element, "UseSSL"),
                ServerName = element.GetAttribute("ServerName"),
                Port = element.GetAttribute("Port"),
                ApplicationName = element.GetAttribute("ApplicationName"),
                QMMName = element.GetAttribute("QMMName"),
                TcpsProjectId = element.GetAttribute("TcpsProjectId"),
                TcpsOrganizationId = element.GetAttribute("TcpsOrganizationId"),
                ModelSchemaName = element.GetAttribute("ModelSchemaName"),
                ProjectId = element.GetAttribute("ProjectId"),
                WorksetId = element.GetAttribute("WorksetId"),
                UserName = element.GetAttribute("UserName"),
                Region = element.HasAttribute("Region") ? Number(element, "Region") : (int?)null
            };
        }

        private static FeatureCatalogueInfo ReadCatalogue(XmlElement element)
        {
            return new FeatureCatalogueInfo
            {
                Name = element?.GetAttribute("Name") ?? string.Empty,
                Version = element?.GetAttribute("Version") ?? string.Empty,
                PersistentId = element?.GetAttribute("PersistentId") ?? string.Empty,
                Owner = element?.GetAttribute("Owner") ?? string.Empty,
                Producer = element?.GetAttribute("Producer") ?? string.Empty,
                FileName = element?.GetAttribute("FileName") ?? string.Empty
            };
        }

        private static QuadriFeatureItem ReadFeature(QuadriModel model, QuadriProject project, XmlElement element)
        {
            int id = Number(element, "Id");
            // A feature whose Type is not among the feature types read so far stops the whole
            // read.
            if (!project.FeatureTypes.TryGetValue(Number(element, "Type"), out QuadriFeatureTypeItem featureType))
                throw new FormatException("Feature " + id + " is of an unknown feature type.");
            QuadriFeatureItem feature = new QuadriFeatureItem(model, id, featureType, element.GetAttribute("Name"))
            {
                FeatureState = EnumValue(element, "State", QuadriItemServerState.Local),
                IsDirty = Flag(element, "Dirty"),
                IsProxy = Flag(element, "Proxy"),
                NumberOfFeatureVersions = element.HasAttribute("Versions") ? Number(element, "Versions") : 1,
                VersionEndDate = Date(element, "VersionEnd")
            };
            // Children are dispatched by element name; unknown names are ignored, and attributes
            // keep their document order.
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "Attribute":
                        feature.Attributes.Add(new QuadriBaseAttribute(child.GetAttribute("Name"), child.GetAttribute("Value")));
                        break;
                    case "Location":
                        feature.Attributes.Add(new QuadriLocationalAttribute(Number(child, "NetElement")));
                        break;
                    case "Association":
                        // Association type defaults to Child; Features holds whitespace-separated
                        // feature ids.
                        feature.Attributes.Add(new QuadriAssociationAttribute(project, EnumValue(child, "Type", QuadriAffiliationType.Child), Ids(child, "Features")));
                        break;
                    case "Validation":
                        feature.ValidationResults.Add(ReadValidation(child));
                        break;
                }
            }
            return feature;
        }

        private static QuadriRefLink ReadLink(QuadriModel model, XmlElement element)
        {
            // An absent TopologyLevel means level 0.
            int topologyLevel = element.HasAttribute("TopologyLevel") ? Number(element, "TopologyLevel") : 0;
            QuadriRefLink link = new QuadriRefLink(model, Number(element, "Id"), element.GetAttribute("Name"), topologyLevel);
            foreach (XmlElement child in element.SelectChildElements("Part"))
            {
                link.Parts.Add(new QuadriRefLinkPart(link, Number(child, "Number"))
                {
                    ServerState = EnumValue(child, "State", QuadriItemServerState.Local),
                    EndDate = Date(child, "EndDate")
                });
            }
            // State, dirty flag and validations are read the same way as for nodes.
            ReadNetElement(link, element);
            return link;
        }

        private static QuadriNetElementItem ReadNetElement(QuadriNetElementItem netElement, XmlElement element)
        {
            netElement.NetElementState = EnumValue(element, "State", QuadriItemServerState.Local);
            netElement.IsDirty = Flag(element, "Dirty");
            netElement.ValidationResults.AddRange(element.SelectChildElements("Validation").Select(ReadValidation));
            return netElement;
        }

        private static QuadriSubModel ReadSubModel(QuadriProject project, XmlElement element)
        {
            QuadriSubModel subModel = new QuadriSubModel(project, Guid.Parse(element.GetAttribute("Guid")), element.GetAttribute("Name"));
            List<int> featureIds = Ids(element, "Features");
            // A feature listed by several sub-models ends up in the last one read; ids matching no
            // feature are ignored.
            foreach (QuadriFeatureItem feature in project.FeatureList.Where(f => featureIds.Contains(f.FeatureId)))
                feature.SubModel = subModel;
            List<int> netElementIds = Ids(element, "NetElements");
            foreach (QuadriNetElementItem netElement in project.NetElementList.Where(n => netElementIds.Contains(n.NetElementId)))
                netElement.SubModel = subModel;
            return subModel;
        }

        private static ValidationResult ReadValidation(XmlElement element)
        {
            // A validation without Severity counts as an error.
            return new ValidationResult(EnumValue(element, "Severity", ValidationSeverity.Error), element.GetAttribute("Text"), element.GetAttribute("Detail"));
        }

        /// <summary>Reads Tasks (the root) or Composite as a composite task, Folder as a folder, Task as a task.</summary>
        private static QuadriTaskType ReadTaskType(QuadriModel model, Guid modelId, XmlElement element)
        {
            // Every task element, the root Tasks included, needs a numeric Id.
            int id = Number(element, "Id");
            string name = element.GetAttribute("Name");
            string tag = element.GetAttribute("Tag");
            QuadriTaskType taskType;
            switch (element.Name)
            {
                case "Folder":
                    taskType = new QuadriTaskFolder(model, id, name);
                    break;
                case "Task":
                    taskType = new QuadriTaskDefinition(model, id, name, tag);
                    break;
                // Both Tasks and Composite elements land here.
                default:
                    taskType = new QuadriCompositeTaskDefinition(model, id, name, tag);
                    break;
            }
            taskType.ReadOnly = Flag(element, "ReadOnly");
            taskType.IsNew = Flag(element, "New");
            taskType.IsUpdated = Flag(element, "Updated");
            taskType.LockedByUser = element.GetAttribute("LockedBy");

            // A composite is an ITaskFolder and also a QuadriTaskDefinition, so both this block
            // and the next one run for it.
            if (taskType is ITaskFolder folder)
            {
                TaskFolderContent content = TaskFolderContent.Of(folder);
                content.Restricted = Flag(element, "Restricted");
                // Allow holds whitespace-separated tags, so "A B" allows the tags A and B.
                content.AllowedTags.UnionWith(Words(element, "Allow"));
                // Only Folder, Task and Composite children are task types; Selection and Execution
                // children are read by the next block.
                foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Folder" || e.Name == "Task" || e.Name == "Composite"))
                    content.Add(ReadTaskType(model, modelId, child));
            }
            if (taskType is QuadriTaskDefinition definition)
            {
                // An absent Version reads as 0, which makes GetTaskVersionState report Old
                // whenever the registered type is at version 1 or higher.
                definition.Version = element.HasAttribute("Version") ? Number(element, "Version") : 0;
                ReadSelections(definition.Properties, element);
                // Executions are appended in document order, and LastExecution is the last one in
                // the list, so the file must list them oldest first.
                foreach (XmlElement child in element.SelectChildElements("Execution"))
                    definition.ExecutionList.Add(ReadExecution(modelId, child));
            }
            return taskType;
        }

        private static QuadriTaskExecution ReadExecution(Guid modelId, XmlElement element)
        {
            XmlElement result = element.SelectSingleChildElement("Result", false);
            QuadriFeatureQuery resultQuery = null;
            QuadriNetElementQuery netElementResultQuery = null;
            // A feature result exists only when the Result element has Type children, while a net
            // element result exists whenever the NetElements attribute is present, even an empty
            // one.
            if (result != null && result.SelectChildElements("Type").Any())
            {
                resultQuery = new QuadriFeatureQuery(modelId);
                ReadTypes(resultQuery, result);
            }
            if (result != null && result.HasAttribute("NetElements"))
            {
                netElementResultQuery = new QuadriNetElementQuery(modelId);
                netElementResultQuery.NetElementIds.AddRange(Ids(result, "NetElements"));
            }
            // A run without a Time attribute gets DateTime.MinValue.
            QuadriTaskExecution execution = new QuadriTaskExecution(element.GetAttribute("Name"), Date(element, "Time") ?? DateTime.MinValue, resultQuery, netElementResultQuery);
            ReadSelections(execution.Properties, element);
            return execution;
        }

        /// <summary>Stored selections have no model id; their users give them the task's.</summary>
        private static void ReadSelections(QuadriTaskProperties properties, XmlElement element)
        {
            foreach (XmlElement child in element.SelectChildElements("Selection"))
            {
                QuadriSelection selection = new QuadriSelection(Guid.Empty);
                selection.FeatureQuery.SelectAll = Flag(child, "All");
                selection.ChoosenTaskDefinitionIds.AddRange(Ids(child, "Tasks"));
                ReadTypes(selection.FeatureQuery, child);
                // Two selections with the same name: the later one replaces the earlier.
                properties.Selections[child.GetAttribute("Name")] = selection;
            }
        }

        private static void ReadTypes(QuadriFeatureQuery query, XmlElement element)
        {
            foreach (XmlElement type in element.SelectChildElements("Type"))
                query.AddTypeInstances(Number(type, "Id"), Ids(type, "Features"));
        }

        private static int Number(XmlElement element, string name)
        {
            // A missing attribute reads as an empty string, which XmlConvert.ToInt32 rejects with
            // a FormatException, so every attribute read here is required.
            return XmlConvert.ToInt32(element.GetAttribute(name));
        }

        private static bool Flag(XmlElement element, string name)
        {
            // Absent means false; present values follow XML Schema booleans, so true, false, 1 and
            // 0 are accepted.
            return element.HasAttribute(name) && XmlConvert.ToBoolean(element.GetAttribute(name));
        }

        private static DateTime? Date(XmlElement element, string name)
        {
            // RoundtripKind keeps the kind written in the text: a trailing Z gives a UTC time, and
            // a value without zone information gives Unspecified.
            return element.HasAttribute(name) ? XmlConvert.ToDateTime(element.GetAttribute(name), XmlDateTimeSerializationMode.RoundtripKind) : (DateTime?)null;
        }

        private static T EnumValue<T>(XmlElement element, string name, T absent) where T : struct
        {
            // Enum.Parse is case-sensitive and also accepts numeric text; an unknown name throws.
            return element.HasAttribute(name) ? (T)Enum.Parse(typeof(T), element.GetAttribute(name)) : absent;
        }

        private static string[] Words(XmlElement element, string name)
        {
            // A null separator array splits on any whitespace, and a missing attribute yields an
            // empty array.
            return element.GetAttribute(name).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        private static List<int> Ids(XmlElement element, string name)
        {
            // For example, "3 7  12" gives the list 3, 7, 12.
            return Words(element, name).Select(XmlConvert.ToInt32).ToList();
        }
    }
}
