/*
 * Shows the current binder's model as a tree in a virtual tree list, with a search box and a
 * toolbar that holds a refresh button and a settings drop-down. The constructor reads the stored
 * explorer settings, builds the controls with them and then wires the tree, data manager and
 * selection manager events before it applies the menu states, columns and saved layout. When the
 * current model set changes, the view moves its Saved and ActiveModelChanged handlers to the new
 * binder, reloads the tree and restores the tree state file that sits beside the binder. Selection
 * flows both ways between the tree and SelectManager, and the shared IsUpdatingSelection flag
 * keeps each side from echoing the other's change. Settings and layout are written back when the
 * parent form closes, and drag and drop inside the tree moves task types into task folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.DragDrop;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Controls;
using QuadriBIMClientAPIModel;
using ExplorerSettings = Cyvovo.Novapoint.Core.UI.ExplorerView.Properties.ExplorerSettings;
using Cyvovo.Core.Application;
using Cyvovo.Core.Configuration;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.Forms;
using Cyvovo.Core.UI.UserControls.Controls;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer;
using log4net;

namespace Cyvovo.Novapoint.Core.UI
{
    /// <summary>
    /// This view presents the model in a tree structure.
    /// </summary>

    public partial class ModelExplorerView : UiViewBase, IClipboardSupport, IContextHelp
    {
        /// <summary>
        /// Used only to log a task type that could not be moved during a drop.
        /// </summary>
        private static readonly ILog s_Log =
            LogManager.GetLogger(typeof(ModelExplorerView));

        /// <summary>
        /// Binder whose Saved and ActiveModelChanged events this view has hooked. It is replaced in
        /// DataManager_CurrentModelSetChanged, and the model callback helpers read their models
        /// from it. It stays null until the first model set change.
        /// </summary>
        private Core.Binder m_CurrentlyExploredBinder;
        /// <summary>
        /// Queries built from the dragged nodes' tags in Behavior_DragOver. Behavior_DragLeave
        /// hands them to a Windows Forms drag when the pointer leaves the tree. The field stays
        /// null until the first drag over the tree.
        /// </summary>
        private List<IQuery> m_QueriesForAllDraggedItems;
        private ExplorerView.VirtualExplorerTreeList m_VirtualTreeList;

        /// <summary>
        /// InitializeSettings has to run before InitializeComponent, because the tree list is
        /// constructed with the view settings. All event wiring and ApplySettings come afterwards,
        /// because the controls they touch only exist once InitializeComponent has run.
        /// </summary>
        public ModelExplorerView()
        {
            // Absolute height of the search and toolbar row: 24 passed through
            // ScaleHelper.ScaleValue for this control.
            var split = ScaleHelper.ScaleValue(24, this);
            ViewSettings viewSettings = InitializeSettings();
            InitializeComponent(split, viewSettings);
            BorderStyle = BorderStyle.None;

            InitializeVirtualTreeListControl();
            SetupModelConnection();
            SetupSelectionManagerConnection();

            ApplySettings(viewSettings);
            SetColumns();
            RestoreLayout();
            GiveFeedback += ModelExplorerView_GiveFeedback;
        }

        /// <summary>
        /// When the effect is Move, this turns off the default system cursors, so the cursor set by
        /// the drag-over and drop handlers is kept.
        /// </summary>
        private void ModelExplorerView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
            }
        }

        /// <summary>
        /// Unhooks from the selection manager singleton and the data manager before disposing, so
        /// those long-lived objects stop calling back into a disposed view. TearDownModelConnection
        /// throws InvalidOperationException when no application instance exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TearDownSelectionManagerConnection();
                TearDownModelConnection();

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both toolbar icons are rendered from SVG at the size of the refresh button's content
        /// rectangle, so the two buttons get bitmaps of the same size. Each bitmap is then scaled
        /// for this control.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (ParentForm != null)
            {
                // Hooking the parent form's Closing event is how settings and layout get
                // persisted.
                ParentForm.Closing += ParentForm_Closing;
            }

            var svgImageHelper = BaseSvgImageHelper.Create();

            var contentSize = toolStripButtonRefresh.ContentRectangle.Size;
            toolStripButtonRefresh.Image = svgImageHelper.ConvertSvgToBitmap_FromResource("Refresh_svg", ConfigurationResources.Refresh_svg,
                contentSize.Width, contentSize.Height).MakeScaledImage(this);
            toolStripButtonRefresh.ToolTipText = ExplorerView.Resources.RefreshButtonToolTip;
            toolStripDropDownButton1.Image = svgImageHelper.ConvertSvgToBitmap_FromResource("Settings_svg", ConfigurationResources.Settings_svg,
                contentSize.Width, contentSize.Height).MakeScaledImage(this);
        }

        /// <summary>
        /// Detaches itself first so the handler runs at most once per subscription, then writes
        /// settings and layout.
        /// </summary>
        private void ParentForm_Closing(object sender, CancelEventArgs e)
        {
            if (ParentForm != null)
            {
                ParentForm.Closing -= ParentForm_Closing;
            }

            StoreSettings();
        }

        /// <summary>
        /// Each plugin type is created through its parameterless constructor by reflection. Types
        /// that do not implement IModelNodePlugin are created and then dropped. Plugins are
        /// registered on the tree list type itself, not on this view's instance.
        /// </summary>
        public override void InitializePlugins()
        {
            foreach (Type pluginType in PluginTypes)
            {
                object possiblePlugin = pluginType.InvokeMember(null, BindingFlags.CreateInstance, null, null, null);
                IModelNodePlugin plugin = possiblePlugin as IModelNodePlugin;
                if (plugin != null)
                    ExplorerView.VirtualExplorerTreeList.AddModelNodePlugin(plugin);
            }
        }

        /// <summary>
        /// Ignores selection events raised while the tree is pushing its own selection to
        /// SelectManager, or while it is collapsing. Without this check, the echo would overwrite
        /// the tree's selection.
        /// </summary>
        private void NovapointCurrentSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_VirtualTreeList.IsUpdatingSelection == false)
                UpdateCurrentItemSelection(e.SelectionSet);
        }

        /// <summary>
        /// Sets the flag around SetObjectSelection, so any SelectionChanged the tree raises
        /// meanwhile is not sent back to SelectManager. Items whose ObjectItem is null are skipped,
        /// and an empty set clears the tree selection by passing an empty list.
        /// </summary>
        private void UpdateCurrentItemSelection(ReadOnlySelectionSet selectionSet)
        {
            if (selectionSet == null)
                return;
            m_VirtualTreeList.IsUpdatingSelection = true;

            List<object> selection = new List<object>();
            foreach (SelectedItemBase selectedItem in selectionSet)
            {
                object obj = selectedItem.ObjectItem;
                if(obj!=null)
                    selection.Add(obj);
            }
            m_VirtualTreeList.SetObjectSelection(selection);
            m_VirtualTreeList.IsUpdatingSelection = false;
        }

        /// <summary>
        /// Throws before subscribing when no application instance exists, so no handler is left
        /// half attached.
        /// </summary>
        private void SetupModelConnection()
        {
            if (Novapoint.Instance == null)
                throw new InvalidOperationException("No Novapoint application present");


            ApplicationBase.DataManager.CurrentModelSetChanged += DataManager_CurrentModelSetChanged;
            ApplicationBase.DataManager.ModelAdded += DataManager_ModelAdded;
            ApplicationBase.DataManager.ModelRemoved += DataManager_ModelRemoved;
        }

        /// <summary>
        /// Only QuadriModel instances carry TaskModelChanged; other models are ignored. This undoes
        /// the subscription made in DataManager_ModelAdded.
        /// </summary>
        private void DataManager_ModelRemoved(object sender, Cyvovo.Core.Model.ModelEventArgs e)
        {
            QuadriModel model = e.Model as QuadriModel;
            if (model == null)
                return;
            model.TaskModelChanged-=QuadriModel_TaskModelChanged;
        }

        /// <summary>
        /// Every added QuadriModel gets the handler that drops pending cut data, whether or not it
        /// is the active model.
        /// </summary>
        private void DataManager_ModelAdded(object sender, Cyvovo.Core.Model.ModelEventArgs e)
        {
            QuadriModel model = e.Model as QuadriModel;
            if (model == null)
                return;
            model.TaskModelChanged+=QuadriModel_TaskModelChanged;
        }

        /// <summary>
        /// Drops the tree's pending cut data after any task model change, so a later Paste cannot
        /// act on items cut before the change.
        /// </summary>
        private void QuadriModel_TaskModelChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ClearCutAndPasteData();
        }

        /// <summary>
        /// Hooked only on the explored binder's active model. For each modified task type id, it
        /// looks up the task definition, finds every tree node that shows it, and refreshes the
        /// children of those nodes that ask for it. It returns early if the arguments are not
        /// TaskModelChangedEventArgs or the sender has no task index.
        /// </summary>
        private void ActiveModel_TaskModelChanged(object sender, EventArgs e)
        {
            var modelArgs = e as QuadriModel.TaskModelChangedEventArgs;
            var quadriTaskIndex = (sender as QuadriModel)?.TaskTree?.TaskIndex;

            if (modelArgs == null || quadriTaskIndex == null)
                return;

            foreach (int taskId in modelArgs.IdsOfModifiedTaskTypes)
            {
                QuadriTaskDefinition taskDef = quadriTaskIndex.FindTaskDefinition(taskId);
                foreach (TreeListNode node in m_VirtualTreeList.FindNodesForQuadriObject(taskDef))
                {
                    ExplorerViewNodeBase ourNode = m_VirtualTreeList.GetBusinessNode(node.Id);
                    if(ourNode.ShouldRefreshChildren())
                        ourNode.RefreshChildren();
                }
            }
        }

        /// <summary>
        /// Removes the data manager handlers, the cut-data handler from every QuadriModel in the
        /// current model set, the active-model handler and the binder handlers. It throws
        /// InvalidOperationException when no application instance exists.
        /// </summary>
        private void TearDownModelConnection()
        {
            if (Novapoint.Instance == null)
                throw new InvalidOperationException("No Novapoint application present");

            
            ApplicationBase.DataManager.CurrentModelSetChanged -= DataManager_CurrentModelSetChanged;
            ApplicationBase.DataManager.ModelAdded -= DataManager_ModelAdded;
            ApplicationBase.DataManager.ModelRemoved -= DataManager_ModelRemoved;
            if (ApplicationBase.DataManager.CurrentModelSet != null)
            {
                foreach (QuadriModel model in ApplicationBase.DataManager.CurrentModelSet.Models.OfType<QuadriModel>())
                    model.TaskModelChanged -= QuadriModel_TaskModelChanged;
            }
            UnregisterModelCallbacks();
            UnregisterBinderCallbacks(m_CurrentlyExploredBinder);
        }

        private void SetupSelectionManagerConnection()
        {
            SelectManager.Instance.CurrentSelectionChanged += NovapointCurrentSelectionChanged;
        }

        private void TearDownSelectionManagerConnection()
        {
            SelectManager.Instance.CurrentSelectionChanged -= NovapointCurrentSelectionChanged;
        }
        
        /// <summary>
        /// When the binder has changed, model callbacks are removed while m_CurrentlyExploredBinder
        /// still points at the old binder, because UnregisterModelCallbacks reads that field. Only
        /// then is the field replaced. The tree is cleared and reloaded even when the binder is
        /// unchanged.
        /// </summary>
        private void DataManager_CurrentModelSetChanged(object sender, EventArgs e)
        {
            Core.Binder binder = Novapoint.CurrentBinder;
            if (binder != m_CurrentlyExploredBinder)
            {
                UnregisterModelCallbacks();
                UnregisterBinderCallbacks(m_CurrentlyExploredBinder);
                RegisterBinderCallbacks(binder);
                m_CurrentlyExploredBinder = binder;
            }

            m_VirtualTreeList.ClearTree();
            m_VirtualTreeList.ClearCutAndPasteData();

            m_VirtualTreeList.LoadTree(binder);
            // Restores expansion and similar state from the file beside the binder after the nodes
            // have been loaded.
            LoadExplorerState(binder);
            // Unregistering before registering keeps ActiveModel_TaskModelChanged attached once.
            // Without it, an unchanged binder would get a second subscription and every refresh
            // would run twice.
            UnregisterModelCallbacks();
            RegisterModelCallbacks();
        }

        /// <summary>
        /// Unregistering walks every model of the binder, which removes the handler from the
        /// previously active model. Registering then hooks only the new active model.
        /// </summary>
        public void ActiveModel_Changed(Object sender, ModelSetEventArgs e)
        {
            UnregisterModelCallbacks();
            RegisterModelCallbacks();
        }

        /// <summary>
        /// The state file sits beside the binder file, for example "Road.npbinder" becomes "Road"
        /// plus TreeListState.FileExtension. A null binder gives an empty name.
        /// </summary>
        internal string CreateStateFilenameFromBinder(Core.Binder binder)
        {
            string stateFilename = "";
            if (binder != null)
            {
                stateFilename = binder.Filename;
                // Path.ChangeExtension returns null when Filename is null, and it appends the
                // extension when Filename has none.
                stateFilename = System.IO.Path.ChangeExtension(stateFilename, ExplorerView.TreeListState.FileExtension);
            }

            return stateFilename;

        }

        /// <summary>
        /// A null binder leaves the tree state untouched.
        /// </summary>
        private void LoadExplorerState(Core.Binder binder)
        {
            if (binder == null)
                return;

            string stateFilename = CreateStateFilenameFromBinder(binder);
            m_VirtualTreeList.LoadState(stateFilename);
        }

        /// <summary>
        /// Called only from OnBinderSaved, so the tree state file is rewritten each time the binder
        /// is saved.
        /// </summary>
        private void SaveExplorerState(Core.Binder binder)
        {
            if (binder == null)
                return;

            string stateFilename = CreateStateFilenameFromBinder(binder);
            m_VirtualTreeList.SaveState(stateFilename);
        }

        /// <summary>
        /// The sender must be the binder itself; any other sender is ignored.
        /// </summary>
        private void OnBinderSaved(object sender, EventArgs e)
        {
            Core.Binder binder = sender as Core.Binder;
            if (binder != null)
            {
                SaveExplorerState(binder);
            }
        }

        /// <summary>
        /// Hooks the binder's Saved event and two ActiveModelChanged handlers: the tree's own
        /// handler and ActiveModel_Changed. A null binder is skipped.
        /// </summary>
        private void RegisterBinderCallbacks(Core.Binder binder)
        {
            if (binder == null)
                return;

            binder.Saved += OnBinderSaved;

            binder.ActiveModelChanged += m_VirtualTreeList.Binder_ActiveModelChanged;
            binder.ActiveModelChanged += ActiveModel_Changed;
        }

        /// <summary>
        /// Must receive the same binder that was registered, or the old binder keeps calling this
        /// view.
        /// </summary>
        private void UnregisterBinderCallbacks(Core.Binder binder)
        {
            if (binder == null)
                return;


            binder.Saved -= OnBinderSaved;

            binder.ActiveModelChanged -= m_VirtualTreeList.Binder_ActiveModelChanged;
            binder.ActiveModelChanged -= ActiveModel_Changed;
        }
   
        /// <summary>
        /// Removes the handler from all models of the binder, not just the active one, because the
        /// active model may have changed since the handler was hooked. Removing a handler that was
        /// never added has no effect.
        /// </summary>
        private void UnregisterModelCallbacks()
        {
            if(m_CurrentlyExploredBinder?.Models == null)
                return;
            foreach (IModel model in m_CurrentlyExploredBinder.Models)
            {
                QuadriModel quadriModel = model as QuadriModel;
                if (quadriModel != null)
                    quadriModel.TaskModelChanged -= ActiveModel_TaskModelChanged;
            }
        }
        
        /// <summary>
        /// Only the active model is hooked, so ActiveModel_TaskModelChanged reacts to that model
        /// alone.
        /// </summary>
        private void RegisterModelCallbacks()
        {
            if(m_CurrentlyExploredBinder?.ActiveModel!=null)
                m_CurrentlyExploredBinder.ActiveModel.TaskModelChanged += ActiveModel_TaskModelChanged;
        }

        /// <summary>
        /// Splits the search text on spaces, but keeps a double-quoted run as a single token
        /// without its quotes. Example: road "main line" 12 gives "road" at the first space and
        /// "main line" at the closing quote. The space after the quote adds nothing, and the
        /// trailing "12" is added after the loop. Runs of spaces give no empty tokens, an empty
        /// string gives an empty list, and an unclosed quote makes the rest of the text one token.
        /// </summary>
        private List<string> GetFilterTokens(string filter)
        {
            var filterTokens = new List<string>();
            int tokenStart = 0;
            bool isWithinQuotes = false;
            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] == '"')
                {
                    // Text directly before a quote, as in ab"cd", ends the current token.
                    if (i != tokenStart )
                        filterTokens.Add(filter.Substring(tokenStart, i - tokenStart));
                    isWithinQuotes = !isWithinQuotes;
                    tokenStart = i + 1;
                    continue;
                }
                else if (isWithinQuotes)
                { //is wihtin quotes
                    continue;
                }

                if (filter[i] == ' ')
                {
                    if (i != tokenStart)
                        filterTokens.Add(filter.Substring(tokenStart, i - tokenStart));
                    tokenStart = i + 1;
                }
            }

            if (tokenStart < filter.Length)
                filterTokens.Add(filter.Substring(tokenStart, filter.Length - tokenStart));

            return filterTokens;
        }

        /// <summary>
        /// Does nothing without an active model. The feature and result-feature options take part
        /// in filtering only when FilterOnlyOnTasks is off, so turning that option on limits
        /// matching to task nodes whatever those two options say.
        /// </summary>
        private void devExSearchControl_Searching(object sender, EventArgs e)
        {
            if (m_CurrentlyExploredBinder?.ActiveModel == null)
                return;

            var filterTokens = GetFilterTokens(devExSearchControl.Text);

            // The overlay covers the tree while the filter is built and matching nodes are
            // expanded. It is closed afterwards.
            IOverlaySplashScreenHandle overlayHandle = m_VirtualTreeList.ShowOverlay();

            TreeListNodeFilter filter = FilterHelper.MakeFilter(m_VirtualTreeList.Nodes,
                m_CurrentlyExploredBinder.ActiveModel,
                filterTokens,
                m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks == false &&
                m_VirtualTreeList.ViewSettings.ShowFeatures,
                m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks == false &&
                m_VirtualTreeList.ViewSettings.ShowResultFeaturesForTasks);

            m_VirtualTreeList.ExpandMatchingNodes(filter);
            m_VirtualTreeList.CloseOverlay(overlayHandle);
        }

        /// <summary>
        /// Builds the same filter as the Searching handler, from the current search text. It is
        /// used after a tree reload so the existing search applies to the new nodes.
        /// </summary>
        private void ReCreateFilter()
        {
            if (m_CurrentlyExploredBinder?.ActiveModel == null)
                return;

            var filterTokens = GetFilterTokens(devExSearchControl.Text);

            IOverlaySplashScreenHandle overlayHandle = m_VirtualTreeList.ShowOverlay();

            TreeListNodeFilter filter = FilterHelper.MakeFilter(m_VirtualTreeList.Nodes,
                m_CurrentlyExploredBinder.ActiveModel,
                filterTokens,
                m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks==false && 
                m_VirtualTreeList.ViewSettings.ShowFeatures,
                m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks == false &&
                m_VirtualTreeList.ViewSettings.ShowResultFeaturesForTasks);

            m_VirtualTreeList.ExpandMatchingNodes(filter);
            m_VirtualTreeList.CloseOverlay(overlayHandle);
        }

        /// <summary>
        /// Reloads from the explored binder. It neither reapplies the search nor reads the state
        /// file.
        /// </summary>
        private void toolStripButtonRefresh_Click(object sender, EventArgs e)
        {
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
        }


        private void showAssociationsForFeaturesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Like the other option handlers, this copies the menu check into the tree's ViewSettings
        /// and rebuilds the whole tree. ApplySettings also triggers it during construction, when
        /// the explored binder is still null.
        /// </summary>
        private void showFeaturesToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ViewSettings.ShowFeatures = showFeatures.Checked;
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
        }

        private void showNetElementsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ViewSettings.ShowNetElements = showNetElements.Checked;
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
        }

        /// <summary>
        /// The reload drops the previous filtering, so the search is rebuilt, but only when there
        /// is search text.
        /// </summary>
        private void filterOnlyOnTasksToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks = filterOnlyOnTasksToolStripMenuItem.Checked;
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
            if(string.IsNullOrEmpty(devExSearchControl.Text) == false)
                ReCreateFilter();
        }

        /// <summary>
        /// Decides whether typing applies the search automatically. Auto-apply is turned off only
        /// when the tree is large, typing counts, text is present and it is at most two characters
        /// long. Example with 20000 nodes and FilterOnlyOnTasks off: "a" counts as not limited,
        /// because 20000 is at least 10000 and the text has one character, so auto-apply is off.
        /// "ab" counts as limited, because 20000 is under 50000, so auto-apply is on. With 60000
        /// nodes, "ab" turns it off, "abc" turns it back on, and empty text always leaves it on.
        /// </summary>
        private void Properties_EditValueChanged(object sender, EventArgs e)
        {
            SearchControl searchControl = sender as SearchControl;
            if (searchControl == null)
                return;
            int fullNodeCount = m_VirtualTreeList.AllNodesCount;
            bool limitedNumberOfNodes = fullNodeCount < 10000 ||
                                        (fullNodeCount < 50000 && searchControl.Text.Length != 1);
            bool acceptsAllChanges = !m_VirtualTreeList.ViewSettings.FilterOnlyOnTasks ||
                                     searchControl.Text.Length == 1;
            bool hasText = searchControl.Text.Length > 0;
            bool resultAllowsAutoApply = !(!limitedNumberOfNodes && acceptsAllChanges && hasText);
            searchControl.Properties.AllowAutoApply = resultAllowsAutoApply || searchControl.Text.Length > 2;
        }

        private void showAssociationsForFeaturesToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ViewSettings.ShowAssociationsBetweenFeatures = showAssociationsForFeaturesToolStripMenuItem.Checked;
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
        }

        private void showResultFeaturesFromTasksToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            m_VirtualTreeList.ViewSettings.ShowResultFeaturesForTasks = showResultFeaturesFromTasksToolStripMenuItem.Checked;
            m_VirtualTreeList.LoadTree(m_CurrentlyExploredBinder);
        }

        #region ViewSettings
        /// <summary>
        /// Copies the five stored flags into a new ViewSettings. The used columns are read
        /// separately in SetColumns.
        /// </summary>
        private ViewSettings InitializeSettings()
        {
            ExplorerSettings explorerSettings = ExplorerSettings.Default;
            //Upgrade the settings from a previous version of the program.
            if (explorerSettings.UpgradeRequired)
            {
                explorerSettings.Upgrade();
                explorerSettings.UpgradeRequired = false;
                explorerSettings.Save();
            }

            ViewSettings viewSettings = new ViewSettings()
            {
                ShowAssociationsBetweenFeatures = explorerSettings.ShowAssociationsForFeature,
                ShowResultFeaturesForTasks = explorerSettings.ShowResultFeaturesForTasks,
                ShowFeatures = explorerSettings.ShowFeatures,
                ShowNetElements = explorerSettings.ShowNetElements,
                FilterOnlyOnTasks = explorerSettings.FilterOnlyOnTasks
            };

            return viewSettings;
        }
        /// <summary>
        /// Each Checked value that differs from the designer default fires that item's
        /// CheckedChanged handler, which writes the flag back into ViewSettings and reloads the
        /// tree.
        /// </summary>
        private void ApplySettings(ViewSettings viewSettings)
        {
            showAssociationsForFeaturesToolStripMenuItem.Checked =
                            viewSettings.ShowAssociationsBetweenFeatures;
            showResultFeaturesFromTasksToolStripMenuItem.Checked =
                            viewSettings.ShowResultFeaturesForTasks;
            filterOnlyOnTasksToolStripMenuItem.Checked = viewSettings.FilterOnlyOnTasks; 
            showFeatures.Checked = viewSettings.ShowFeatures;
            showNetElements.Checked = viewSettings.ShowNetElements;
        }

        /// <summary>
        /// On first use no layout file exists, so the designer layout stays.
        /// </summary>
        private void RestoreLayout()
        {
            if (System.IO.File.Exists(ApplicationBase.Instance.Configuration.ExplorerViewLayoutFilename))
                m_VirtualTreeList.RestoreLayoutFromXml(ApplicationBase.Instance.Configuration.ExplorerViewLayoutFilename);
        }

        private void SetColumns()
        {
            m_VirtualTreeList.SetUsedColumns(ExplorerSettings.Default.UsedColumns);
        }

        /// <summary>
        /// Reads the menu checks rather than ViewSettings; the CheckedChanged handlers keep the two
        /// equal. It is called only when the parent form closes. The layout goes to the same file
        /// RestoreLayout reads.
        /// </summary>
        private void StoreSettings()
        {
            ExplorerSettings explorerSettings = ExplorerSettings.Default;
            explorerSettings.ShowAssociationsForFeature = showAssociationsForFeaturesToolStripMenuItem.Checked;
            explorerSettings.ShowResultFeaturesForTasks = showResultFeaturesFromTasksToolStripMenuItem.Checked;
            explorerSettings.FilterOnlyOnTasks =filterOnlyOnTasksToolStripMenuItem.Checked;
            explorerSettings.ShowNetElements = showNetElements.Checked;
            explorerSettings.ShowFeatures = showFeatures.Checked;
            explorerSettings.UsedColumns = m_VirtualTreeList.GetUsedColumns();

            explorerSettings.Save();
            m_VirtualTreeList.SaveLayoutToXml(ApplicationBase.Instance.Configuration.ExplorerViewLayoutFilename);
        }

        #endregion

        #region IClipBoardSupport
        public bool CanCopy()
        {
            return false;
        }

        /// <summary>
        /// Cut and paste are delegated to the tree's own cut store. That store is cleared by task
        /// model changes and by a change of the model set.
        /// </summary>
        public bool CanCut()
        {
            return m_VirtualTreeList.CanCut();
        }

        public bool CanPaste()
        {
            return m_VirtualTreeList.CanPaste();
        }

        public void Copy()
        {
        }

        public void Cut()
        {
            m_VirtualTreeList.Cut();
        }

        /// <summary>
        /// Paste performs the tree's cut-paste, so only items taken with Cut can be pasted.
        /// </summary>
        public void Paste()
        {
            m_VirtualTreeList.CutPaste();
        }
        #endregion

        #region IContextHelp
        /// <summary>
        /// GetType returns the runtime type, so a subclass reports its own namespace-qualified
        /// name.
        /// </summary>
        public string ContextHelpID
        {
            get { return GetType().FullName; }
        }
        #endregion

        #region DragDrop
        /// <summary>
        /// The tooltip handler is attached only if tooltips are on at construction; turning them on
        /// later has no effect here.
        /// </summary>
        private void InitializeVirtualTreeListControl()
        {
            m_VirtualTreeList.SelectionChanged += VirtualTreeList_SelectionChanged;
            m_VirtualTreeList.BeforeCollapse += VirtualTreeList_BeforeCollapse;
            m_VirtualTreeList.AfterCollapse += VirtualTreeList_AfterCollapse;

            InitializeDragDropEvents();
            if (m_VirtualTreeList.ShowToolTips == true)
                toolTipController.GetActiveObjectInfo+=toolTipController_GetActiveObjectInfo;
        }

        
        /// <summary>
        /// The tree raises its own drag events, which lead to the three handlers below.
        /// </summary>
        private void InitializeDragDropEvents()
        {
            m_VirtualTreeList.EnableDragDrop = true;
            m_VirtualTreeList.RaiseDragDropEvent += Behavior_DragDropToTreeList;
            m_VirtualTreeList.RaiseDragLeaveEvent += Behavior_DragLeave;
            m_VirtualTreeList.RaiseDragOverEvent += Behavior_DragOver;
        }

        /// <summary>
        /// When the pointer leaves the tree after a drag-over has collected queries, this starts a
        /// standard Windows Forms drag that carries the query list, so other controls can receive
        /// it. The in-tree drag is then cancelled.
        /// </summary>
        private void Behavior_DragLeave(object sender, DragLeaveEventArgs e)
        {
            if (m_QueriesForAllDraggedItems == null)
                return;


            DoDragDrop(m_QueriesForAllDraggedItems, DragDropEffects.All);
            DragDropManager.Default.CancelDragDrop();
            e.Handled = true;
        }

        /// <summary>
        /// Drags coming from another control are refused. For drags inside the tree, the dragged
        /// nodes are mapped to their business nodes' tags and turned into queries for a possible
        /// drag out of the tree.
        /// </summary>
        private void Behavior_DragOver(object sender, DragOverEventArgs e)
        {
            if (e.Source != e.Target)
            {
                e.Action = DragDropActions.None;
                e.Handled = true;
                return;
            }

            IEnumerable<object> draggedItems = e.GetData<IEnumerable<object>>();

            List<object> nodes = new List<object>(draggedItems);

            List<ExplorerViewNodeBase> businessNodes = new List<ExplorerViewNodeBase>();
            foreach (TreeListNode node in nodes)
            {
                businessNodes.Add(node.TreeList.GetRow(node.Id) as ExplorerViewNodeBase);
            }
            List<object> actualObjects =
                businessNodes.Select(node => node.Tag)
                    .ToList();



            m_QueriesForAllDraggedItems = ContextActionHelper.CollectQueriesFromMultipleSources(actualObjects);
            // The default drag action is applied first. The checks below can then override it with
            // None when the target node refuses a source.
            e.Default();

            TreeList targetTreeList = (TreeList) e.Target;
            TreeListHitInfo info = targetTreeList.CalcHitInfo(
                targetTreeList.PointToClient(e.Location));


            // Over empty space no node is hit, so the default action is kept.
            if (info.Node == null)
                return;


            IEnumerable<TreeListNode> sourceNodes = e.GetData<IEnumerable<TreeListNode>>();

            if (sourceNodes == null)
                return;
            ExplorerViewNodeBase destNode = (ExplorerViewNodeBase) targetTreeList.GetRow(info.Node.Id);

            // Any single source that is not a business node, or that the target refuses, rejects
            // the whole drag.
            foreach (TreeListNode treeNode in sourceNodes)
            {
                ExplorerViewNodeBase node = targetTreeList.GetRow(treeNode.Id) as ExplorerViewNodeBase;
                if (node == null || destNode.CanDrop(node) == false)
                {
                    e.Cursor = Cursors.No;
                    e.Action = DragDropActions.None;
                    return;
                }
            }

            e.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Only drops inside the same tree are accepted. Every source must be cuttable and tagged
        /// with an ITaskType, otherwise nothing is moved. The target node must be tagged with an
        /// ITaskFolder.
        /// </summary>
        private void Behavior_DragDropToTreeList(object sender, DragDropEventArgs e)
        {
            if (e.Source != e.Target)
            {
                e.Action = DragDropActions.None;
                e.Handled = true;
                return;
            }


            ExplorerView.VirtualExplorerTreeList treeList = (ExplorerView.VirtualExplorerTreeList)e.Target;

            IEnumerable<TreeListNode> sourceNodes = e.GetData<IEnumerable<TreeListNode>>();

            if (sourceNodes == null)
                return;
            List<ITaskType> taskTypes = new List<ITaskType>();
            foreach (var treeNode in sourceNodes)
            {
                ExplorerViewNodeBase node = treeList.GetRow(treeNode.Id) as ExplorerViewNodeBase;
                ITaskType taskType;
                if (node == null || node.CanCut() == false ||
                    (taskType = node.Tag as ITaskType) == null)
                {
                    e.Cursor = Cursors.No;
                    e.Action = DragDropActions.None;
                    return;
                }
                taskTypes.Add(taskType);
            }

            TreeListHitInfo info = treeList.CalcHitInfo(
                treeList.PointToClient(e.Location));

            // Dropping on empty space or on a non-folder returns without moving anything and
            // without marking the event handled.
            if (info.Node == null)
                return;

            ExplorerViewNodeBase destNode = (ExplorerViewNodeBase) treeList.GetRow(info.Node.Id);
            ITaskFolder destFolder = destNode?.Tag as ITaskFolder;

            if (destFolder == null)
                return;

            // A failed move is logged and the remaining task types are still moved.
            foreach (ITaskType taskType in taskTypes)
            {
                if (destFolder.MoveInto(taskType) == false)
                    s_Log.Error("Failed to move task type \"" + taskType.Name + "\".");
            }
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Clears the flag set in BeforeCollapse, so selection changes are synchronised again after
        /// the collapse.
        /// </summary>
        private void VirtualTreeList_AfterCollapse(object sender, NodeEventArgs e)
        {
            m_VirtualTreeList.IsUpdatingSelection = false;
        }

        /// <summary>
        /// Any selection change raised during the collapse is ignored by both selection handlers.
        /// </summary>
        private void VirtualTreeList_BeforeCollapse(object sender, BeforeCollapseEventArgs e)
        {
            m_VirtualTreeList.IsUpdatingSelection = true;
        }

        /// <summary>
        /// Answers only for the tree control, matched by its Name. When the pointer is over a cell,
        /// it shows the node's ToolTip text if non-empty and uses node id plus column field name as
        /// the key. For example, node 7 in column Name gives "7Name", so each cell is its own
        /// tooltip target. Elsewhere it returns an empty tip with no key.
        /// </summary>
        private void toolTipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl.Name == "m_VirtualTreeList" && m_VirtualTreeList.ShowToolTips == true)
            {
                SuperToolTip superTip = new SuperToolTip();
                ToolTipItem item = new ToolTipItem();
                superTip.Items.Add(item);
                ToolTipControlInfo cinfo = new ToolTipControlInfo
                {
                    SuperTip = superTip
                };
                TreeListHitInfo hitInfo = m_VirtualTreeList.CalcHitInfo(e.ControlMousePosition);
                if (hitInfo.Node != null && hitInfo.Column != null)
                {
                    String cellKey = (hitInfo.Node.Id.ToString()) + (hitInfo.Column.FieldName);
                    ExplorerViewNodeBase node = m_VirtualTreeList.GetBusinessNode(hitInfo.Node.Id);
                    if (node != null && node.ToolTip != null && node.ToolTip.Length > 0)
                        item.Text = node.ToolTip;
                    cinfo.Object = cellKey;
                }
                e.Info = cinfo;
            }
        }

        /// <summary>
        /// Keeps the flag set while calling SelectManager, so the CurrentSelectionChanged event
        /// that results is not applied back to the tree. Only tags that are ISelectableObject are
        /// sent. Feature items that are no longer alive are left out, and the items are added to
        /// the existing selection rather than replacing it.
        /// </summary>
        private void VirtualTreeList_SelectionChanged(object sender, EventArgs e)
        {
            if (m_VirtualTreeList.IsUpdatingSelection == true)
                return;
            m_VirtualTreeList.IsUpdatingSelection = true;

            if (m_VirtualTreeList != null)
            {
                TreeListSelection selection = m_VirtualTreeList.Selection;
                SelectionSet newSelection = new SelectionSet();
                foreach (TreeListNode treeListNode in selection)
                {
                    ExplorerViewNodeBase node = treeListNode.TreeList.GetRow(treeListNode.Id) as ExplorerViewNodeBase;
                    ISelectableObject selectableObject;
                    if (node != null && (selectableObject = node.Tag as ISelectableObject) != null)
                    {
                        QuadriFeatureItem featureItem = selectableObject as QuadriFeatureItem;
                        if (featureItem == null || featureItem.IsAlive)
                        {
                            newSelection.Add(selectableObject);
                        }
                    }
                }

                SelectManager.Instance.MultipleItemsChosen(newSelection, ItemCombinationMethod.AddToSelection);
            }
            m_VirtualTreeList.IsUpdatingSelection = false;
        }
    }
}
