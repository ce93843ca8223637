/*
 * Base class for the nodes of an explorer tree. Each node wraps a Tag object and its owning tree
 * control, and subclasses override the virtual members for text, images, children, sorting,
 * expansion and cut/paste. A static registry maps exact node types to ActionReference lists.
 * RegisterActionId fills it, and FindActions and FindDefaultActions resolve the ids through the
 * static ActionManager. MouseDoubleClick runs the first default action whose IsAllowedToRun
 * accepts the Tag. The static constructor builds shared image dictionaries sized from the main
 * form's DPI, so that form must exist before the type is first touched. Disposing a node disposes
 * its loaded children recursively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Cyvovo.Core;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.Utils;

namespace Cyvovo.Novapoint.Core.UI
{
    public class ExplorerViewNodeBase: IDisposable
    {
        /// <summary>
        /// Subclasses choose one of these values through ChildrenSortType. The base class returns
        /// Text.
        /// </summary>
        public enum ChildSortType
        {
            None,
            Text,
            SortKey,
            SortKeyThenText
        }

        /// <summary>
        /// These are keys into Additional_images, filled by RegisterImages and returned by
        /// GetSecondaryImageKeyForObject.
        /// </summary>
        public const string ImageStatusNew = "StatusNew";
        public const string ImageStatusReserved = "StatusReserved";
        public const string ImageStatusModified = "StatusModified";
        public const string ImageStatusReadonly = "StatusReadonly";

        /// <summary>
        /// This object is passed to an action's IsAllowedToRun and Execute, so it must be whatever
        /// the registered actions expect.
        /// </summary>
        public object Tag;
        /// <summary>
        /// RemoveChild relies on this to notify the tree. GetChildren passes it on to the nodes it
        /// creates.
        /// </summary>
        protected ExplorerView.TreeListBase Owner;
        /// <summary>
        /// Stays null until GetChildren runs on a node whose HasChildren is true. ChildrenLoaded
        /// and Dispose both test it.
        /// </summary>
        protected BindingList<ExplorerViewNodeBase> m_Children;

        protected static readonly ILog s_Log = LogManager.GetLogger(typeof(ExplorerViewNodeBase));
        protected static readonly string ActionIdWindow2D = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window2D";
        protected static readonly string ActionIdWindow3D = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window3D";
        protected static readonly string ActionIdWindowHTMLReport = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindow";
        protected static readonly string ActionIdWindow2DWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window2DWrapper";
        protected static readonly string ActionIdWindow3DWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window3DWrapper";
        protected static readonly string ActionIdWindowHTMLReportWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindowWrapper";

        /// <summary>
        /// These dictionaries are shared by every node and built lazily by RegisterImages. Both
        /// stay null until the static constructor has run.
        /// </summary>
        public static Dictionary<string, Image> Additional_images;
        public static Dictionary<string, Image> Images;

        /// <summary>
        /// Both sizes are set only when RegisterImages first creates the matching dictionary. Later
        /// calls reuse them even if the DPI has changed.
        /// </summary>
        protected static Size s_ImageSize;
        protected static Size s_AdditionalImageSize;

        public const string IfcContainedInSpatial = "IFC_IfcRelContainedInSpatialStructure";
        public const string IfcReferencedInSpatial = "IFC_IfcRelReferencedInSpatialStructure";
        public const string IfcVoidsElement = "IFC_IfcRelVoidsElement";
        public const string IfcAssignsToGroup = "IFC_IfcRelAssignsToGroup";
        public const string IfcAggregatedIn = "IFC_IfcRelAggregates";
        public const string IfcVirtualSpatialObjectCollection = "IfcVirtualSpatialObjectCollection";
        public const string IfcSpatialObject = "IfcVirtualSpatialObject";
        public const string IfcGroup = "IfcGroup";
        public const string IfcProject = "IfcProject";
        public const string IfcAlignment = "IfcAlignment";
        public const string IfcSite = "IfcSite";
        public const string IfcRoad = "IfcRoad";
        public const string SpatialBreakdownStructure = "Spatial Breakdown Structure";

        public delegate void ImageAddedEvent();
        /// <summary>
        /// When no second argument is given, refreshParentsAlso defaults to false, as happens in
        /// NotifyPropertyChanged.
        /// </summary>
        public delegate void NodeChangedEvent(ExplorerViewNodeBase changed, bool refreshParentsAlso = false);
        public delegate void NodeRemovedEvent(ExplorerViewNodeBase removed);

        internal static List<string> m_IfcTaskTypes= new List<string>() { IfcVirtualSpatialObjectCollection, IfcSpatialObject, IfcGroup, IfcProject, IfcSite, IfcAlignment, };

        /// <summary>
        /// These events are static, so a subscriber hears about changes from every node, not just
        /// one instance.
        /// </summary>
        public static event ImageAddedEvent ImageAdded;
        public static event NodeChangedEvent Changed;

        private bool _disposedValue;

        /// <summary>
        /// The cast throws InvalidCastException if owner is a Control of another type. A null owner
        /// is stored as null, and RemoveChild would then fail.
        /// </summary>
        public ExplorerViewNodeBase(object tag, Control owner)
        {
            Tag = tag;
            Owner = (ExplorerView.TreeListBase)owner;
        }

        /// <summary>
        /// Runs once, before the first use of the type. RegisterImages reads
        /// ApplicationBase.Instance.MainForm, so calling this before the main form exists throws a
        /// TypeInitializationException.
        /// </summary>
        static ExplorerViewNodeBase()
        {
            RegisterImages();
        }

        public virtual bool AutoExpand => false;

        public virtual bool IsAlive()
        {
            return true;
        }

        public virtual void InvalidateInstanceCount()
        {
            // default: nothing
        }

        public virtual bool IsPartOfActiveModel => false;

        public virtual string ToolTip { get; set; }

        public virtual string DisplayText { get; set; }
        public virtual string State => string.Empty;
        public virtual bool IsDirty => false;
        public virtual int? Counter => null;
        public virtual int? Id => null;
        public virtual DateTime? LastExecution => null;

        public virtual string TaskTypeName => "";
        public virtual int HashCode => 0;

        #region Children

        /// <summary>
        /// Returns true as soon as GetChildren has created a list, whatever the list contains.
        /// </summary>
        public virtual bool ChildrenLoaded()
        {
            return m_Children != null;
        }

        /// <summary>
        /// When HasChildren is true, this builds a new list holding one node with a null Tag and
        /// the same Owner, replaces any list held before, and sets HasDirtyChildren. Otherwise it
        /// returns the current list, which stays null in the base class.
        /// </summary>
        public virtual BindingList<ExplorerViewNodeBase> GetChildren()
        {
            if (HasChildren())
            {
                m_Children = new BindingList<ExplorerViewNodeBase>
                {
                    new ExplorerViewNodeBase(null, Owner)
                };
                HasDirtyChildren = true;
            }
            return m_Children;
        }

        public virtual bool HasChildren()
        {
            return false;
        }

        public virtual void AddChild(object newItem)
        {
            //nothing by default
        }

        public virtual void RefreshChildren()
        {
            // nothing to do by default
        }

        public virtual bool ShouldRefreshChildren()
        {
            return true;
        }

        public virtual bool HasDirtyChildren { get; set; }

        /// <summary>
        /// The owner is notified first, while the node is not yet disposed. Disposing it then
        /// disposes its loaded children too. This method does not change m_Children itself.
        /// </summary>
        public virtual void RemoveChild(ExplorerViewNodeBase removeItem)
        {
            Owner.OnNodeRemoved(removeItem);
            removeItem.Dispose();
        }

        #endregion

        #region Actions

        public virtual bool CanCut()
        {
            return false;
        }

        public virtual bool CanDrop(ExplorerViewNodeBase nodeToBeDropped)
        {
            return false;
        }

        public virtual bool CanRename()
        {
            return false;
        }

        public virtual void Cut()
        {
            // nothing by default
        }

        public virtual void UnCut()
        {
            // nothing by default
        }

        public virtual void Paste()
        {
            // nothing by default
        }
        #endregion

        /// <summary>
        /// Raises the static Changed event with refreshParentsAlso left false, passing this node as
        /// the changed one.
        /// </summary>
        protected virtual void NotifyPropertyChanged()
        {
            Changed?.Invoke(this);
        }

        protected static void NotifyImageAdded()
        {
            ImageAdded?.Invoke();
        }

        public virtual void RefreshNodeData() { }

        #region Sorting

        public virtual ChildSortType ChildrenSortType => ChildSortType.Text;
        
        public virtual int SortKey => 0;
        #endregion

        #region Expanding / Collapsing

        public virtual bool ShouldExpand(ExplorerView.Explorer.TreeListNodeFilter filter)
        {
            return false;
        }

        public virtual bool ShouldCollapse(ExplorerView.Explorer.TreeListNodeFilter filter)
        {
            return false;
        }
        #endregion

        #region Action System

        /// <summary>
        /// Every lookup reads this shared property at call time. While it is null, FindActions
        /// returns an empty list and FindDefaultActions yields nothing.
        /// </summary>
        public static ActionManager ActionManager { get; set; }

        /// <summary>
        /// Returns the first default action in FindDefaultActions order that accepts the Tag, so
        /// base-type registrations are tried first. Returns null when none accepts it or none is
        /// registered.
        /// </summary>
        public ActionBase GetDefaultAction()
        {
            return FindDefaultActions().FirstOrDefault(action => action.IsAllowedToRun(Tag));
        }

        /// <summary>
        /// Only registrations under the node's exact runtime type are read, in the order they were
        /// registered. With forMultiSelect set, entries without SupportsMultiSelect are dropped. An
        /// id the manager cannot find is logged as a warning and skipped. Duplicate registrations
        /// give duplicate entries.
        /// </summary>
        public List<ActionBase> FindActions(bool forMultiSelect)
        {
            var result = new List<ActionBase>();
            var actionIds = new List<ActionReference>();
            if (s_ActionIds.ContainsKey(GetType()))
            {
                var actionIdValues = s_ActionIds[GetType()];
                actionIds.AddRange(!forMultiSelect ? (IEnumerable<ActionReference>)actionIdValues : actionIdValues.Where(ar => ar.SupportsMultiSelect));
            }

            var mgr = ActionManager;
            if (mgr != null)
            {
                foreach (var aid in actionIds)
                {
                    var action = mgr.Find(aid.ActionId);
                    if (action != null) result.Add(action);
                    else s_Log.Warn($"Action with id '{aid.ActionId}' not found in ActionManager");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when a default action was found and executed with the Tag. A false
        /// result tells the caller that nothing ran.
        /// </summary>
        public bool MouseDoubleClick()
        {
            var action = GetDefaultAction();
            if (action != null)
            {
                action.Execute(Tag);
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is a lazy iterator, so the registry and the manager are consulted again each time
        /// it is enumerated. Unlike FindActions, it skips unknown ids without logging a warning.
        /// </summary>
        public IEnumerable<ActionBase> FindDefaultActions()
        {
            var manager = ActionManager;
            if (manager != null)
            {

                // Registered under the base type, they serve every node. Looked up before the
                // node's own type, so actions registered under this key come first and win in
                // GetDefaultAction.
                if (s_ActionIds.TryGetValue(typeof(ExplorerViewNodeBase), out var actionReferences))
                {
                    foreach (var actionReference in actionReferences.Where(ar => ar.IsDefaultAction))
                    {
                        var action = manager.Find(actionReference.ActionId);
                        if (action != null) yield return action;
                    }
                }

                if (s_ActionIds.TryGetValue(GetType(), out actionReferences))
                { 
                    foreach (var actionReference in actionReferences.Where(ar => ar.IsDefaultAction))
                    {
                        var action = manager.Find(actionReference.ActionId);
                        if (action != null) yield return action;
                    }
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// The registry is static and keyed by exact Type. Lists only ever grow, because nothing
        /// removes entries.
        /// </summary>
        private static readonly Dictionary<Type, List<ActionReference>> s_ActionIds = new Dictionary<Type, List<ActionReference>>();

        /// <summary>
        /// Registers an action for nodes of the given exact type; lookups use GetType(), so a
        /// registration does not apply to derived node types (only a default action registered
        /// under ExplorerViewNodeBase serves every node). Registering the same id twice adds it
        /// twice, so it is then found twice. When an instance is given, the id becomes
        /// "actionId:instanceId", e.g. "X" with instance "7" gives "X:7", and ActionManager.Find
        /// must be given that combined form.
        /// </summary>
        public static void RegisterActionId(Type type, string actionId, bool isDefaultAction = false, bool supportsMultiSelect = false, IInstanceId actionClassInstance = null )
        {
            // The first registration for a type creates and stores its list. Later ones append to
            // that same list.
            if (!s_ActionIds.TryGetValue(type, out var actionIds))
            {
                actionIds = new List<ActionReference>();
                s_ActionIds[type] = actionIds;
            }

            if (actionClassInstance != null)
            {
                actionId = actionId + ":" + actionClassInstance.GetId();
            }

            actionIds.Add(new ActionReference(actionId, isDefaultAction, supportsMultiSelect));
        }


        #endregion

        #region IDisposable Support

        public bool IsDisposed()
        {
            return _disposedValue;
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. Children are disposed only when disposing is
        /// true, but the flag is set in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (m_Children != null)
                    {
                        foreach(var item in m_Children)
                        {
                            item.Dispose();
                        }
                    }
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region images
        /// <summary>
        /// Each key is added only if it is absent, so repeated calls neither duplicate entries nor
        /// replace existing bitmaps. ImageAdded is raised on every call, even when nothing was
        /// added.
        /// </summary>
        protected static void RegisterImages()
        {
            BaseSvgImageHelper aSvgImageHelper = BaseSvgImageHelper.Create();

            if (Images == null)
            {
                Images = new Dictionary<string, Image>();
                // Width and height both come from the base size 16 scaled by ScaleHelper for the
                // main form's DeviceDpi.
                s_ImageSize = new Size(Cyvovo.Core.UI.ScaleHelper.ScaleValue(16, ApplicationBase.Instance.MainForm.DeviceDpi), Cyvovo.Core.UI.ScaleHelper.ScaleValue(16, ApplicationBase.Instance.MainForm.DeviceDpi));
            }

            if (Additional_images == null)
            {
                Additional_images = new Dictionary<string, Image>();
                s_AdditionalImageSize = new Size(Cyvovo.Core.UI.ScaleHelper.ScaleValue(16, ApplicationBase.Instance.MainForm.DeviceDpi), Cyvovo.Core.UI.ScaleHelper.ScaleValue(16, ApplicationBase.Instance.MainForm.DeviceDpi));
            }

            if (!Additional_images.ContainsKey(ImageStatusNew))             Additional_images.Add(ImageStatusNew, aSvgImageHelper.ConvertSvgToBitmap_FromResource("StatusCreatedNotShared_svg", ConfigurationResources.StatusCreatedNotShared_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));
            if (!Additional_images.ContainsKey(ImageStatusReserved))        Additional_images.Add(ImageStatusReserved, aSvgImageHelper.ConvertSvgToBitmap_FromResource("StatusReservedForEditing_svg", ConfigurationResources.StatusReservedForEditing_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));
            if (!Additional_images.ContainsKey(ImageStatusModified))        Additional_images.Add(ImageStatusModified, aSvgImageHelper.ConvertSvgToBitmap_FromResource("StatusReservedChangedNotShared_svg", ConfigurationResources.StatusReservedChangedNotShared_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));
            if (!Additional_images.ContainsKey(ImageStatusReadonly))        Additional_images.Add(ImageStatusReadonly, aSvgImageHelper.ConvertSvgToBitmap_FromResource("StatusReadOnlyNotReserved_svg", ConfigurationResources.StatusReadOnlyNotReserved_svg, s_AdditionalImageSize.Width, s_AdditionalImageSize.Height));

            NotifyImageAdded();
        }

        /// <summary>
        /// Draws the images onto one bitmap of s_ImageSize in list order, each at the full
        /// rectangle, so later entries are painted over earlier ones. For example, with two tuples,
        /// the first forms the base layer and the second is drawn over it. An empty list gives a
        /// blank bitmap. Images must already exist, which the static constructor ensures.
        /// </summary>
        protected static Bitmap ComposeBitmapFromSvgImages(List<(string, string, byte[])> sourceImages, BaseSvgImageHelper imageHelper)
        {
            List<Image> icons = new List<Image>();

            foreach (var tuple in sourceImages)
            {
                string imageKey = tuple.Item1;
                string resourceKey = tuple.Item2;
                byte[] resourceData = tuple.Item3;

                // An image cached under imageKey is used as it is. Otherwise the SVG resource is
                // converted at s_ImageSize, and that result is not added to Images.
                if (Images.TryGetValue(imageKey, out Image image))
                {
                    icons.Add(image);
                }
                else
                {
                    icons.Add(imageHelper.ConvertSvgToBitmap_FromResource(resourceKey, resourceData, s_ImageSize.Width, s_ImageSize.Height));
                }
            }

            Bitmap bmp = new Bitmap(s_ImageSize.Width, s_ImageSize.Height);
            var loc = new Rectangle(new Point(0, 0), s_ImageSize);

            // Disposing the Graphics releases the drawing surface but leaves bmp usable. The
            // caller then owns bmp.
            using (Graphics graphics = Graphics.FromImage(bmp))
            {
                foreach (Image icon in icons)
                    graphics.DrawImage(icon, loc);
            }

            return bmp;
        }

        public virtual string ImageKey => "";

        public virtual string SecondaryImageKey => "";

        /// <summary>
        /// Maps the four server states to the status image keys. Any other state returns an empty
        /// string, which RegisterImages never adds to Additional_images.
        /// </summary>
        protected string GetSecondaryImageKeyForObject(QuadriItemServerState state)
        {
            switch (state)
            {
                case QuadriItemServerState.New:
                    return ImageStatusNew;
                case QuadriItemServerState.Modified:
                    return ImageStatusModified;
                case QuadriItemServerState.Reserved:
                    return ImageStatusReserved;
                case QuadriItemServerState.ReadOnly:
                    return ImageStatusReadonly;
                default:
                    return "";
            }
        }
        #endregion
    }
}
