/*
 * Shows a QuadriTaskType, held in the node's Tag, as a leaf in the explorer tree. Name, liveness,
 * hash code and active-model membership are all read through the TaskType cast. State and
 * SecondaryImageKey turn the same flags into a server state and an overlay key: IsNew, IsUpdated,
 * ReadOnly, LockedByUser and the sign of TaskTypeID. Their if/else chains run in parallel, so a
 * change to one usually needs the same change in the other. RegisterTaskDefinitionImages fills the
 * shared static image dictionaries under the key constants that SecondaryImageKey returns.
 */
using System;
using System.ComponentModel;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.Images;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Core.Utilities.Utility;
using Cyvovo.Novapoint.Core;


namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    /// <summary>
    /// Base node for any QuadriTaskType Tag. It has no children and works out server state and
    /// overlay images from the task type's flags.
    /// </summary>
    public class QuadriTaskTypeNode : ExplorerViewNodeBase
    {
        #region Override inherited properties

        /// <summary>
        /// QuadriTaskFolderNode overrides this to also expand folders whose model category is
        /// LandXml.
        /// </summary>
        public override bool AutoExpand => IsVirtualRootFolder;

        /// <summary>
        /// The order of the checks matters. New or updated take precedence over lock state. A
        /// writable item counts as Reserved when its id is positive and as Added when its id is
        /// negative. An id of 0 stays Shared.
        /// </summary>
        public override string State
        {
            get
            {
                // Items not from a server keep Local and skip every flag check below.
                var itemServerState = QuadriItemServerState.Local;
                if (IsFromServer)
                {
                    // Shared is the fallback for server items. For example, an item that is
                    // read-only, not new, not updated and has no LockedByUser passes through every
                    // branch and stays Shared.
                    itemServerState = QuadriItemServerState.Shared;
                    if (TaskType.IsNew)
                    {
                        itemServerState = QuadriItemServerState.Added;
                    }
                    else if (TaskType.IsUpdated)
                    {
                        itemServerState = QuadriItemServerState.Modified;
                    }
                    else if (TaskType.ReadOnly && !string.IsNullOrEmpty(TaskType.LockedByUser))
                    {
                        itemServerState = QuadriItemServerState.Shared;
                    }
                    else if (!TaskType.ReadOnly && TaskType.TaskTypeID > 0)
                    {
                        // Example: a server item that is not new, not updated and not read-only,
                        // with TaskTypeID 42, ends as Reserved. With TaskTypeID -7 it ends as
                        // Added.
                        itemServerState = QuadriItemServerState.Reserved;
                    }
                    else if (!TaskType.ReadOnly && TaskType.TaskTypeID < 0)
                    {
                        itemServerState = QuadriItemServerState.Added;
                    }

                }

                // The enum member name is the returned string, so callers compare against names
                // such as "Reserved".
                return itemServerState.ToString();
            }
        }
        #endregion

        #region ExplorerViewNodeBase implementation

        #region Construction and Destruction

        public QuadriTaskTypeNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
        }

        #endregion

        #region Virtual methods

        public override bool IsAlive()
        {
            return TaskType.IsAlive;
        }

        /// <summary>
        /// The setter writes straight to the task type's Name. Any rename permission check has to
        /// happen before this is set.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                return TaskType.Name;
            }
            set
            {
                TaskType.Name = value;
            }
        }

        #endregion

        /// <summary>
        /// Follows the wrapped task type, so two nodes around the same model object report the same
        /// value.
        /// </summary>
        public override int HashCode
        {
            get
            {
                return TaskType.GetHashCode();
            }
        }

        /// <summary>
        /// Tag must be a QuadriTaskType or a subclass such as QuadriTaskFolder. Any other Tag makes
        /// this cast throw InvalidCastException. A null Tag gives null, and members that
        /// dereference it then throw.
        /// </summary>
        public QuadriTaskType TaskType
        {
            get { return (QuadriTaskType)Tag; }
        }

        /// <summary>
        /// A task type without a parent folder is treated as the top of the tree.
        /// </summary>
        protected bool IsVirtualRootFolder => TaskType.ParentFolder == null;

        /// <summary>
        /// Plain task types are leaves. A new empty list is returned on every call.
        /// </summary>
        public override System.ComponentModel.BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // Nothing is cached, so changes made to the returned list are not kept by the node.
            return new BindingList<ExplorerViewNodeBase>();
        }
        /// <summary>
        /// Items with no model count as local.
        /// </summary>
        protected bool IsFromServer => (TaskType.Model?.IsFromServer()) ?? false;

        public override bool IsPartOfActiveModel
        {
            get
            {
                // Compares the item's Model with the application's current active model.
                return TaskType.Model == ApplicationBase.DataManager.ActiveModel;
            }
        }
        #endregion

        #region Declared

        #region Enable registration and updates of additional images

        /// <summary>
        /// Safe to call from several static constructors, since every key is checked first. Icons
        /// drawn from SVG are sized to the shared additional-image size.
        /// </summary>
        protected static void RegisterTaskDefinitionImages()
        {
            // One helper serves every SVG conversion in this call.
            var baseSvgImageHelper = BaseSvgImageHelper.Create();
            if (!Images.ContainsKey(ImageTaskNeedUpgrade))
            {
                // This key goes into the primary Images dictionary. All other keys here go into
                // Additional_images.
                Images.Add(ImageTaskNeedUpgrade, ConfigurationResources.Overlay_State_Upgrade_16);
            }
            if (!Additional_images.ContainsKey(ImageTaskDefinition_Locked))
                Additional_images.Add(ImageTaskDefinition_Locked, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.StatusReadOnlyReserved_svg), ConfigurationResources.StatusReadOnlyReserved_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            if (!Additional_images.ContainsKey(ImageTaskDefinition_ReadOnly))
                Additional_images.Add(ImageTaskDefinition_ReadOnly, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.StatusReadOnlyNotReserved_svg), ConfigurationResources.StatusReadOnlyNotReserved_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            if (!Additional_images.ContainsKey(ImageTaskDefinition_Reserved))
                Additional_images.Add(ImageTaskDefinition_Reserved, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.StatusReservedForEditing_svg), ConfigurationResources.StatusReservedForEditing_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            // This one and the Error_16 and StatusReadOnly_Update entries below use bitmap
            // resources as they are, so their size comes from the resource and not from
            // s_AdditionalImageSize.
            if (!Additional_images.ContainsKey(ImageTaskDefinition_Reserved_UpdateNeeded))
                Additional_images.Add(ImageTaskDefinition_Reserved_UpdateNeeded, ConfigurationResources.StatusReserved_Update);

            if (!Additional_images.ContainsKey(ImageTaskDefinition_Added))
                Additional_images.Add(ImageTaskDefinition_Added, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.StatusCreatedNotShared_svg), ConfigurationResources.StatusCreatedNotShared_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            if (!Additional_images.ContainsKey(ImageTaskDefinition_Modified))
                Additional_images.Add(ImageTaskDefinition_Modified, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.StatusReservedChangedNotShared_svg), ConfigurationResources.StatusReservedChangedNotShared_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            if (!Additional_images.ContainsKey(ImageTaskDefinition_Warning))
                Additional_images.Add(ImageTaskDefinition_Warning, ConfigurationResources.Error_16);

            if (!Additional_images.ContainsKey(ImageTaskDefinition_ReadOnly_UpdateNeeded))
                Additional_images.Add(ImageTaskDefinition_ReadOnly_UpdateNeeded, ConfigurationResources.StatusReadOnly_Update);

            // Runs even when every key was already present and nothing was added.
            NotifyImageAdded();
        }

        /// <summary>
        /// SecondaryImageKey returns these strings as dictionary keys, so a key must match the one
        /// used at registration to find its image.
        /// </summary>
        public const string ImageTaskDefinition_Locked = "TaskDefinition_Locked";
        public const string ImageTaskDefinition_ReadOnly = "TaskDefinition_ReadOnly";
        public const string ImageTaskDefinition_Reserved = "TaskDefinition_Reserved";
        public const string ImageTaskDefinition_Reserved_UpdateNeeded = "TaskDefinition_Reserved_UpdateNeeded";
        public const string ImageTaskDefinition_Added = "TaskDefinition_Added";
        public const string ImageTaskDefinition_Modified = "TaskDefinition_Modified";
        public const string ImageTaskDefinition_Warning = "TaskDefinition_Warning";
        public const string ImageTaskDefinition_ReadOnly_UpdateNeeded = "TaskDefinition_ReadOnly_UpdateNeeded";
        public const string ImageTaskNeedUpgrade = "Overlay_State_Upgrade_16";


        #endregion

        /// <summary>
        /// A dead task type gets no overlay. Only server items get one. The branch order gives
        /// precedence to new, then updated, then lock state. An updated item that is read-only
        /// shows the warning icon instead of the modified one.
        /// </summary>
        public override string SecondaryImageKey
        {
            get
            {
                // An empty string means no overlay. A non-server item also gets empty, through the
                // else branch.
                var retVal = string.Empty;

                if (!TaskType.IsAlive)
                {
                    return retVal;
                }

                if (IsFromServer)
                {
                    if (TaskType.IsNew)
                    {
                        retVal = ImageTaskDefinition_Added;
                    }
                    else if (TaskType.IsUpdated && TaskType.ReadOnly)
                    {
                        retVal = ImageTaskDefinition_Warning;
                    }
                    else if (TaskType.IsUpdated)
                    {
                        retVal = ImageTaskDefinition_Modified;
                    }
                    else if (TaskType.ReadOnly && string.IsNullOrEmpty(TaskType.LockedByUser))
                    {
                        retVal = ImageTaskDefinition_ReadOnly;
                    }
                    else if (TaskType.ReadOnly && !string.IsNullOrEmpty(TaskType.LockedByUser))
                    {
                        retVal = ImageTaskDefinition_Locked;
                    }
                    else if (!TaskType.ReadOnly && TaskType.TaskTypeID > 0)
                    {
                        retVal = ImageTaskDefinition_Reserved;
                    }
                    else if (!TaskType.ReadOnly && TaskType.TaskTypeID < 0)
                    {
                        retVal = ImageTaskDefinition_Added;
                    }

                    return retVal;

                }
                else
                    return string.Empty;

            }
        }
        #endregion
    }
}
