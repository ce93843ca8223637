/*
 * Shows binders, models, task folders, task definitions, feature types, queries and submodels as a
 * tree in a SandGrid control, and attaches context-menu action ids to each kind of node.
 * Construction registers three wrapper window actions, hooks the drag handlers, turns this class's
 * ActionMethod members into actions, and adds the node builders and child builders to NodeFactory.
 * InitializeActions then visits the builders and registers action ids on each one according to its
 * ObjectType. Drag and drop and cut/paste share the m_DraggedNode, m_CurrentDragTargetNode and
 * m_targetRow fields, and Paste completes a cut by calling the drop handler directly. Copy and Cut
 * each hold at most one node, and each clears the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Divelements.SandGrid;

using log4net;

using SpatialToNetworkFeature = Novapoint.Core.Modeler.SpatialToNetworkFeature;

using Cyvovo.Core;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;
using Cyvovo.Core.Log;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;

using Cyvovo.Novapoint.Core.UI.ExplorerView.Actions;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Builders;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

using FeatureTypesFeatureBuilder = Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders.FeatureTypesFeatureBuilder;

namespace Cyvovo.Novapoint.Core.UI
{
    /// <summary>
    /// The model explorer view.
    /// </summary>
    public class ModelExplorerControl : VisualNodesTreeControl, IClipboardSupport
    {
        /// <summary>
        /// Id of the action that opens a 2D window from a node's context menu. It is registered on
        /// several builders below, and the 2D wrapper created in RegisterInternalActions points at
        /// it.
        /// </summary>
        private static readonly string ActionIdWindow2D =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window2D";

        /// <summary>
        /// Id of the 3D window action. It is registered on the same builders as the 2D id and is
        /// the target of the 3D wrapper.
        /// </summary>
        private static readonly string ActionIdWindow3D =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window3D";

        /// <summary>
        /// Id of the HTML report window action. Submodel builders do not register it, but object
        /// items, task folders, task definitions, feature types and queries do.
        /// </summary>
        private static readonly string ActionIdWindowHTMLReport =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindow";

        /// <summary>
        /// Wrapper ids use a dot where the plain ids above use a colon, so each wrapper is a
        /// separate entry in the ActionManager. Only the task result feature type builder registers
        /// the wrapper ids.
        /// </summary>
        private static readonly string ActionIdWindow2DWrapper =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window2DWrapper";

        private static readonly string ActionIdWindow3DWrapper =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window3DWrapper";

        private static readonly string ActionIdWindowHTMLReportWrapper =
            "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindowWrapper";

        /// <summary>
        /// Cursor shown while a move drop is allowed. It is built once per control from the
        /// resource bitmap's icon handle and set in DragOver. GiveFeedback turns off the default
        /// cursors for moves so that this one stays visible.
        /// </summary>
        private readonly System.Windows.Forms.Cursor cursorDrag = new System.Windows.Forms.Cursor(
            Core.UI.ExplorerView.Resources.cursor_drag_24.GetHicon());

        /// <summary>
        /// Builder references are kept so that SetFilterString can pass them the search filter. The
        /// other builders are added to NodeFactory without a field.
        /// </summary>
        private FeatureTypesFeatureBuilder mFeatureTypesFeatureBuilder;
        private QuadriFeatureTypeBuilder mQuadriFeatureTypeBuilder;
        private TaskFolderBuilder mTaskFolderBuilder;
        private QuadriFeatureTypeWithSetBuilder mQuadriFeatureTypeWithSetBuilder;
        private TaskDefinitionBuilder mTaskDefinitionBuilder;
        private TaskExecutionBuilder mTaskExecutionBuilder;

        /// <summary>
        /// Node picked up in ItemDrag, or the cut node while Paste runs. DragOver and DragDrop read
        /// it, and DragLeave sets it back to null.
        /// </summary>
        private NodeBase m_DraggedNode;
        /// <summary>
        /// Last node under the pointer that is not the dragged node. It is set before the CanDrop
        /// test, so DragDrop checks CanDrop again before moving anything.
        /// </summary>
        private NodeBase m_CurrentDragTargetNode;
        /// <summary>
        /// At most one node marked by Cut. While it is set, CanPaste asks the selected node whether
        /// it would accept it as a drop.
        /// </summary>
        private NodeBase m_CutNode;
        /// <summary>
        /// Node remembered by Copy. Paste does not clear it, so the same copy can be pasted more
        /// than once.
        /// </summary>
        private NodeBase m_CopiedNode;
        /// <summary>
        /// Row that was under the pointer at the previous DragOver. Comparing it with the current
        /// row tells whether the hover timer must restart.
        /// </summary>
        private GridRow m_targetRow;
        /// <summary>
        /// One-shot timer that expands the hovered row. It is null whenever no expand is pending.
        /// </summary>
        private Timer m_Timer;
        /// <summary>
        /// Set from OnBeforeEdit until OnAfterEdit, so that OnLeave knows an in-place rename is
        /// still open when focus leaves the control.
        /// </summary>
        private bool m_Editing;
        private ObjectItemBuilder mObjectItemBuilder;
        /// <summary>
        /// Created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The logging instance.
        /// </summary>
        private static readonly ILog m_Log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Initializes a new instance of the ModelExplorerControl class.
        /// </summary>
        public ModelExplorerControl()
        {
            // The wrappers are registered first because InitializeActions, which runs inside
            // InitializeModelExplorer, attaches the wrapper ids to the task result feature type
            // builder.
            RegisterInternalActions();

            // Creates the components container and hooks the five drag-and-drop handlers before
            // any nodes exist.
            InitializeComponent();

            BorderStyle = BorderStyle.None;

            // Sets the tree's look, creates actions from this object, then adds the builders,
            // child builders and their action ids, in that order.
            InitializeModelExplorer();

            // Both clipboard fields start out null, so CanPaste returns false until Copy or Cut
            // has run.
            m_CopiedNode = null;
            m_CutNode = null;
        }

        /// <summary>
        /// This is needed as all the component that can be wrapped with windows need to be already registered
        /// to let windows subscribe to them
        /// </summary>
        private void RegisterInternalActions()
        {
            // The 2D wrapper id marks all three wrappers. If it is already in the ActionManager,
            // for example because an earlier explorer control was built, none of the three are
            // added again. The set is therefore added once per ActionManager, however many
            // controls are created.
            if (ApplicationBase.Instance.ActionManager.Find(ActionIdWindow2DWrapper) == null)
            {
                // Each wrapper receives its own id and the id of the plain window action it stands
                // for.
                ApplicationBase.Instance.ActionManager.Add(
                    new UnstandardTargetActionWrapper(ActionIdWindow2DWrapper, ActionIdWindow2D));
                ApplicationBase.Instance.ActionManager.Add(
                    new UnstandardTargetActionWrapper(ActionIdWindow3DWrapper, ActionIdWindow3D));
                ApplicationBase.Instance.ActionManager.Add(
                    new UnstandardTargetActionWrapper(ActionIdWindowHTMLReportWrapper, ActionIdWindowHTMLReport));
            }
        }

        // use when model is unloaded regardless of the cut mode used.
        public void ClearCopyCutData()
        {
            // Only the references are dropped. Unlike Copy and Cut, no UnCut is called on a
            // previously cut node.
            m_CopiedNode = null;
            m_CutNode = null;
        }

        /// <summary>
        /// Initializes a new instance of the ModelExplorerControl class with the specified container.
        /// </summary>
        /// <param name="container">An IContainer object who own the custom control.</param>
        public ModelExplorerControl(IContainer container)
        {
            // Required for Windows Forms Component Designer support
            container.Add(this);
            // As in the default constructor, the wrappers are registered before the builders.
            RegisterInternalActions();
            // The container constructor runs the same initialization order as the default
            // constructor.
            InitializeComponent();

            InitializeModelExplorer();

            m_CopiedNode = null;
            m_CutNode = null;
        }

        /// <summary>
        /// Begin renaming currently selected tree node.
        /// </summary>
        /// <param name="target">not used.</param>
        [ActionMethod("Rename", AllowedToRunMethodName = "CanRenameTreeNode")]
        public void RenameTreeNode(object target)
        {
            // The same check gates both the menu entry and direct calls. BeginEdit starts in-place
            // editing of the selected row, and OnBeforeEdit and OnAfterEdit then track that edit.
            if (CanRenameTreeNode(target))
            {
                SelectedRow.BeginEdit();
            }
        }

        /// <summary>
        /// The target argument is ignored; the decision rests on the grid's current selection and
        /// editing state.
        /// </summary>
        public bool CanRenameTreeNode(object target)
        {
            // A second rename is refused while any row is already in an editor.
            if (null != EditingRow)
            {
                return false;
            }

            // Exactly one selected element is required. With zero or several rows selected there
            // is no single node to rename.
            if (1 != SelectedElements.Count)
            {
                return false;
            }

            NodeBase node = SelectedNode;
            // The node must carry a model object in Tag and must itself agree to be renamed.
            if (null != node && null != node.Tag && node.CanRename())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true, showing the counters, if the view used by the explorer is one for which we
        /// support counters.
        /// </summary>
        public virtual bool ShowCountersForNodes
        {
            get
            {
                // Default is true but some subclasses may override this to control meany checkboxes appear
                // in this tree, for example.
                return true;
            }
        }

        /// <summary>
        /// Set the filter in the model tree
        /// </summary>
        /// <param name="filter">The filter, can contain wildcards.</param>
        public void SetFilterString(string filter)
        {
            // StringToHighlight marks matching text in the rows. The builders held in fields each
            // receive the same filter string through SearchString.
            StringToHighlight = filter;
            mQuadriFeatureTypeBuilder.SearchString(filter);
            mTaskFolderBuilder.SearchString(filter);
            mTaskDefinitionBuilder.SearchString(filter);
            mObjectItemBuilder.SearchString(filter);
            mQuadriFeatureTypeWithSetBuilder.SearchString(filter);
            mTaskDefinitionBuilder.SearchString(filter);
            mObjectItemBuilder.SearchString(filter);
        }

        internal string CreateStateFilenameFromBinder(Binder binder)
        {
            // Without a binder the result is an empty string. Otherwise the binder file's
            // extension is replaced. An example is "Road.npbinder", which becomes "Road" followed
            // by TreeState.FileExtension.
            string stateFilename = "";
            if (binder != null)
            {
                stateFilename = binder.Filename;
                // ChangeExtension keeps the directory, so the state file lies beside the binder
                // file. A binder filename without an extension simply has the state extension
                // appended.
                stateFilename = Path.ChangeExtension(stateFilename, TreeState.FileExtension);
            }

            return stateFilename;
        }

		#region Debug And Hidden actions/methods

        /// <summary>
        /// Links two selected features in both directions: first from the first feature to the
        /// second, then from the second back to the first, each in its own associator pass. The
        /// target must be the multi-selection list. A single object, or any number of features
        /// other than two, shows a message and stops.
        /// </summary>
        [ActionMethod(" Debug: Create Association")]
        public void DebugCreateAssociation(object target)
        {
            List<object> selectionList = target as List<object>;
            if (selectionList == null)
            {
                MessageBox.Show("You need to select two features.");
                return;
            }

            // Only feature items are counted, so other kinds of object in the selection do not add
            // to the two.
            if (selectionList.OfType<QuadriFeatureItem>().Count() != 2)
            {
                MessageBox.Show("You need to select two features.");
                return;
            }

            // The features are read from the first two list positions. If a non-feature sits in
            // either position, the null check below shows the message.
            QuadriFeatureItem firstFeature = selectionList[0] as QuadriFeatureItem;
            QuadriFeatureItem secondFeature = selectionList[1] as QuadriFeatureItem;
            if (firstFeature == null || secondFeature == null)
            {
                MessageBox.Show("You need to select two features.");
                return;
            }

            // Nothing is linked if either feature is read-only for the current session.
            if (QuadriItemServerState.ReadOnlyForCurrentSession == firstFeature.FeatureState ||
                QuadriItemServerState.ReadOnlyForCurrentSession == secondFeature.FeatureState)
            {
                MessageBox.Show("One or both features are read only.");
                return;
            }

            // The model is taken from the first feature, and both passes query its project.
            QuadriModel model = firstFeature.Model;
            SpatialToNetworkFeature.FeatureAssociator associator = SpatialToNetworkFeature.SpatialToNetworkFeatureManager.GetFeatureAssociator();
            // SelectAll is turned off and a single instance id is set, so the associator's source
            // set holds only the first feature.
            QuadriFeatureQuery query = new QuadriFeatureQuery(model.ModelId);
            query.SelectAll = false;
            query.SetFeatureInstances(new List<int> { firstFeature.FeatureId });
            associator.FromFeatureSet = model.Project.GetFeatures(query);
            // One connection list, keyed by the source feature's id, is handed to the associator
            // for each pass.
            List<nvdb.IConnection> connections = new List<nvdb.IConnection>();
            // Built from the first feature's id and type id, with the second feature's id as the
            // last argument.
            nvdb.Connection c1 = new nvdb.Connection(
                firstFeature.FeatureId,
                firstFeature.FeatureTypeId,
                0.0,
                0.0,
                0.0,
                0.0,
                secondFeature.FeatureId);
            connections.Add(c1);
            Dictionary<int, List<nvdb.IConnection>> connectionsDict = new Dictionary<int, List<nvdb.IConnection>>();
            connectionsDict.Add(firstFeature.FeatureId, connections);
            // SetConnections is called before CreateAssociations in each pass.
            associator.SetConnections(connectionsDict);
            associator.CreateAssociations();

            // The query object is reused with only its instance list replaced, so the second pass
            // starts from the second feature.
            query.SetFeatureInstances(new List<int> { secondFeature.FeatureId });
            associator.FromFeatureSet = model.Project.GetFeatures(query);
            List<nvdb.IConnection> connections2 = new List<nvdb.IConnection>();
            nvdb.Connection c2 = new nvdb.Connection(
                secondFeature.FeatureId,
                secondFeature.FeatureTypeId,
                0.0,
                0.0,
                0.0,
                0.0,
                firstFeature.FeatureId);
            connections2.Add(c2);
            Dictionary<int, List<nvdb.IConnection>> connections2Dict = new Dictionary<int, List<nvdb.IConnection>>();
            connections2Dict.Add(secondFeature.FeatureId, connections2);
            associator.SetConnections(connections2Dict);
            associator.CreateAssociations();
        }

        /// <summary>
        /// Opens a batch update and closes it at once with no changes in between, so only the begin
        /// and end handling itself runs.
        /// </summary>
        [ActionMethod(" Debug: Run Batch Update")]
        public void DebugBatchUpdate(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            model.BeginBatchUpdate();
            model.EndBatchUpdate();
        }

        /// <summary>
        /// Accepts the model itself or any QuadriBase object, whose Model is used. Any other
        /// target, or null, does nothing because of the null-conditional calls.
        /// </summary>
        [ActionMethod(" Debug: Run Reload Model")]
        public void DebugReloadModel(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                model = (target as QuadriBase)?.Model;
            }

            model?.ReloadModel();
        }

        /// <summary>
        /// Replaces the current selection with the task types, features and net elements that the
        /// server API reports as share dependencies of the chosen task types.
        /// </summary>
        [ActionMethod(" Debug: Select Share Dependencies")]
        public void DebugSelectShareDependencies(object target)
        {
            List<int> taskTypes = new List<int>();
            QuadriModel model = null;

            // Accepts a single task type or a selection list. In a list, non-task entries are
            // skipped and the model comes from the last task type seen.
            if (target is QuadriTaskType)
            {
                QuadriTaskType task = target as QuadriTaskType;
                model = task.Model;
                taskTypes.Add(task.TaskTypeID);
            }
            else if (target is List<object>)
            {
                IEnumerable<object> taskList = (target as List<object>).Where(x => x is QuadriTaskType);
                foreach (QuadriTaskType task in taskList)
                {
                    model = task.Model;
                    taskTypes.Add(task.TaskTypeID);
                }
            }

            // Without any task type there is no model, and the action returns.
            if (model == null)
            {
                return;
            }

            QuadriProject project = model.Project;
            ITaskIndex taskIndex = model.TaskTree.TaskIndex;
            // The model file path without its extension is passed on. For example,
            // D:\work\Road.ext becomes D:\work\Road.
            FileInfo fileInfo = new FileInfo(model.FileName);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);
            string fileName = Path.Combine(fileInfo.DirectoryName, fileNameWithoutExtension);
            QuadriBIMClientAPI.Model.ItemsToShare itemsToShare
                = QuadriBIMClientAPI.Model.ServerManagerFactory.Instance().
                    getShareDependencies(fileName, model.TaskTree.TaskManagerPtr, taskTypes, null, null);
            // Features and net elements come back as id lists and are resolved into items through
            // the project before they are selected.
            QuadriFeatureQuery featureQuery = new QuadriFeatureQuery(model.ModelId);
            featureQuery.SelectAll = false;
            featureQuery.SetFeatureInstances(itemsToShare.FeatureIDs);
            QuadriFeatureSet featureSetResult = project.GetFeatures(featureQuery);
            QuadriNetElementSet netElementSetResult = project.GetNetElementSetFromIds(model, itemsToShare.NetElementIDs);

            SelectionSet result = new SelectionSet();
            // Task type ids are looked up in the model's task index, one at a time.
            foreach (int taskID in itemsToShare.TaskTypeIDs)
            {
                QuadriTaskType task = taskIndex.FindTaskType(taskID);
                result.Add(task);
            }

            for (int i = 0; i < featureSetResult.Count; i++)
            {
                QuadriFeatureItem feature = featureSetResult.GetItem(i);
                result.Add(feature);
            }

            for (int i = 0; i < netElementSetResult.Count; i++)
            {
                QuadriNetElementItem netElementItem = netElementSetResult.GetItem(i);
                result.Add(netElementItem);
            }

            // Replace discards the previous selection rather than adding to it.
            SelectManager.Instance.MultipleItemsChosen(result, ItemCombinationMethod.Replace);
        }

        [ActionMethod(" Debug: Validate Result Queries")]
        public void DebugValidateResultQueries(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                model = (target as QuadriBase)?.Model;
            }

            // Targets are resolved the same way as in DebugReloadModel. Without a model nothing is
            // validated.
            if (model != null)
            {
                // ValidateResultQueryTypesAndInstances(ignoreCleanTasks, out isMismatch)
                bool ignoreCleanTasks = false;
                bool isMismatch;
                m_Log.Debug($"Start ValidateResultQueryTypesAndInstances with {nameof(ignoreCleanTasks)} = {ignoreCleanTasks}.");
                // Only the validation call is timed. The elapsed milliseconds go to the debug log
                // together with both results.
                Stopwatch sw = Stopwatch.StartNew();
                bool valid = model.TaskTree.ValidateResultQueryTypesAndInstances(ignoreCleanTasks, out isMismatch);
                m_Log.Debug($"Finished ValidateResultQueryTypesAndInstances in {sw.ElapsedMilliseconds} ms. Returned valid={valid}, {nameof(isMismatch)}={isMismatch}.");
                // A false return and a mismatch flag both count as failure; details are left to
                // the log.
                if (!valid || isMismatch)
                {
                    System.Windows.Forms.MessageBox.Show("ValidateResultQueryTypesAndInstances() failed, see log file for details.");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Result queries are OK.");
                }
            }
        }

        /// <summary>
        /// Creates a submodel with a new Guid, the project's type registry id and the feature
        /// catalogue's producer and owner, names it, and assigns the first feature of the project
        /// to it.
        /// </summary>
        [ActionMethod(" Debug: Create dummy SubModel")]
        public void DebugCreateDummySubModel(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            string owner = model.Project.FeatureCatalogue.Owner;
            string producer = model.Project.FeatureCatalogue.Producer;
            QuadriSubModel subModel = model.Project.CreateSubModel(Guid.NewGuid(), model.Project.GetTypeRegistryId(), producer, owner);
            subModel.Name = "Dummy Submodel";

            // Takes the feature at index 0 of the complete feature set.
            QuadriFeatureItem featureItem = model.Project.GetCompleteFeatureSet().GetItemFromIndex(0);

            featureItem.SetSubModel(subModel);
        }


        /// <summary>
        /// LockedFileMessageBox is passed as the handler that receives a filename, so
        /// RollbackAndReload can report a file that is held open.
        /// </summary>
        [ActionMethod(" Debug: Run Rollback And Reload Model")]
        public void DebugRollbackAndReload(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            model.RollbackAndReload(LockedFileMessageBox);
        }

        [ActionMethod(" Debug: Open model in QuadriDatabaseViewer")]
        public void DebugQuadriDatabaseViewer(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            // The viewer is expected in the application's base directory. The model path is quoted
            // so that a path with spaces stays one argument.
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuadriDatabaseViewer.exe");
            Process.Start(filename, $"\"{model.FileName}\"");
        }

        /// <summary>
        /// Works for a binder or a model. Windows Explorer is opened with the file selected, and
        /// only when the file exists.
        /// </summary>
        [ActionMethod(" Debug: Open Containing Folder")]
        public void DebugOpenFolderWindowsExplorer(object target)
        {
            var binder = target as Binder;
            var model = target as QuadriModel;
            FileInfo fi = null;
            if (binder != null)
            {
                fi = new FileInfo(binder.Filename);
            }
            else if (model != null)
            {
                fi = new FileInfo(model.FileName);
            }


            if (fi != null && fi.Exists == true)
            {
                Process.Start("explorer.exe", "/select, \"" + fi.FullName + "\"");
            }
        }

        /// <summary>
        /// Runs the dump tool on the model path without its extension, waits, then opens the file
        /// with the same base name and a .log extension through the shell. For example, model
        /// D:\w\Road.ext runs with -a "D:\w\Road" and opens D:\w\Road.log.
        /// </summary>
        [ActionMethod(" Debug: qdump")]
        public void DebugQDump(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"3rdParty\Quadri\qdumpBF2.exe");

            string parameters;
            FileInfo modelFile = new FileInfo(model.FileName);
            string withoutExtension = Path.GetFileNameWithoutExtension(modelFile.Name);
            string filenameWithoutExtension = Path.Combine(modelFile.DirectoryName, withoutExtension);
            parameters = "-a \"" + filenameWithoutExtension + "\"";

            Process process = Process.Start(filename, parameters);
            // WaitForExit returns after 300000 ms even if the tool is still running. The log is
            // opened in either case.
            process.WaitForExit(300000); // 5 min max
            process.Dispose();
            // Process.Start can return null when the shell hands the file to an already running
            // process, hence the null-conditional Dispose.
            Process.Start(filenameWithoutExtension + ".log")?.Dispose();
        }

        /// <summary>
        /// Applies only to models that came from a server. The address is built from http or https,
        /// chosen by UseSSL, followed by the server name, the QMM name and the model schema name,
        /// and is opened by the shell.
        /// </summary>
        [ActionMethod(" Debug: Open project in QMM")]
        public void DebugOpenInQMM(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
            {
                // should not be possible
                return;
            }

            if (qm.ServerSource == null)
            {
                // not derived from server
                return;
            }

            ServerItemProperties item = qm.ServerSource.Properties;
            string protocol = item.UseSSL ? "https" : "http";
            string url = protocol + "://" + item.ServerName + "/" + item.QMMName + "/pages/modelinformation/modeldetails/" + item.ModelSchemaName;

            Process.Start(url);
        }

        /// <summary>
        /// Public and static so it can be passed as a callback, as DebugRollbackAndReload does. It
        /// shows an OK-only box owned by the main form that names the file.
        /// </summary>
        public static void LockedFileMessageBox(string filename)
        {
            VnMessageBox.Show(
                ApplicationBase.Instance.MainForm,
                string.Format("The action can't be completed because the file '{0}' is open", filename),
                "File In Use",
                MessageBoxButtons.OK);
        }

        [ActionMethod(" Debug: Task invert readonly", DefaultToolTipText = "Toggles the read-only flag of the selected task\r\nPress Shift-key to toggle read-only also on result features and attachments")]
        public void DebugTaskReadonlyInv(object target)
        {
            QuadriTaskDefinition task = target as QuadriTaskDefinition;
            if (task == null)
            {
                return;
            }

            // Holding Shift while choosing the action also toggles read-only on result features
            // and attachments, as the tooltip says.
            var toggleReadOnlyOnChildrenToo = ModifierKeys.HasFlag(Keys.Shift);
            task.DebugSetReadOnly(!task.ReadOnly, toggleReadOnlyOnChildrenToo);
            // ReadOnly is read after the call, so the log shows the state that was actually
            // applied.
            m_Log.InfoFormat("Task '{0}' new readonly state is '{1}'", task.Name, task.ReadOnly);
        }

        /// <summary>
        /// Flips SelectAll separately on the last execution's feature result query and its net
        /// element result query. Each flipped query is assigned back through its property rather
        /// than only changed in place. A query that is null is left alone.
        /// </summary>
        [ActionMethod(" Debug: Task invert select all")]
        public void DebugTaskSelectAllInv(object target)
        {
            QuadriTaskDefinition task = target as QuadriTaskDefinition;
            if (task == null)
            {
                return;
            }

            QuadriFeatureQuery featureQuery = task.LastExecution.ResultQuery;
            if (featureQuery != null)
            {
                featureQuery.SelectAll = !task.LastExecution.ResultQuery.SelectAll;
                task.LastExecution.ResultQuery = featureQuery;
                m_Log.DebugFormat("Task '{0}' new feature query selectall state is '{1}'", task.Name, task.LastExecution.ResultQuery.SelectAll);
            }

            QuadriNetElementQuery netElementQuery = task.LastExecution.NetElementResultQuery;
            if (netElementQuery != null)
            {
                netElementQuery.SelectAll = !task.LastExecution.NetElementResultQuery.SelectAll;
                task.LastExecution.NetElementResultQuery = netElementQuery;
                m_Log.DebugFormat("Task '{0}' new net element query selectall state is '{1}'", task.Name, task.LastExecution.NetElementResultQuery.SelectAll);
            }
        }

        [ActionMethod(" Debug: Save Explorer State")]
        public void DebugSaveExplorerState(object target)
        {
            // The path comes from the current binder. With no binder, the empty string from
            // CreateStateFilenameFromBinder is passed on.
            string stateFilename = CreateStateFilenameFromBinder(Novapoint.CurrentBinder);
            SaveState(stateFilename);
        }

        [ActionMethod(" Debug: Load Explorer State")]
        public void DebugLoadExplorerState(object target)
        {
            // Uses the same derived path as DebugSaveExplorerState, so a save and a load for one
            // binder use the same file.
            string stateFilename = CreateStateFilenameFromBinder(Novapoint.CurrentBinder);
            LoadState(stateFilename);
        }

        /// <summary>
        /// Creates one new feature in an empty feature set of the model's project, passing one of
        /// two fixed ids chosen at random from a list.
        /// </summary>
        [ActionMethod(" Debug: Add Single Feature")]
        public void DebugAddSingleFeature(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            QuadriFeatureSet qfs = model.Project.GetEmptyFeatureSet();


            int featureID1 = 2000121;
            int featureID2 = 2000100;

            Random rnd = new Random();
            List<int> list = new List<int>() { featureID1, featureID2, featureID1, featureID2 };
            int index = rnd.Next(0, list.Count - 1);

            qfs.CreateNewFeature(list[index]);
        }

        /// <summary>
        /// Measures the time and memory needed to materialize every feature item. Private bytes and
        /// the managed heap are sampled before and after, with a full collection forced at each
        /// heap sample, and the number of live feature sets is compared.
        /// </summary>
        [ActionMethod(" Debug: Retrieve all features")]
        public void DebugRetrieveAllFeatures(object target)
        {
            QuadriModel model = target as QuadriModel;
            if (model == null)
            {
                return;
            }

            StringBuilder msg = new StringBuilder();

            using (Process proc = Process.GetCurrentProcess())
            {
                // Refresh discards cached process figures so PrivateMemorySize64 reflects the
                // current moment.
                proc.Refresh();
                long startMem = proc.PrivateMemorySize64;
                long startGcMem = GC.GetTotalMemory(true);
                int nrFeatureSetsBefore = QuadriFeatureSet.GetTotalNumberOfFeatureSets();

                Cursor cursor = Cursor.Current;
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Stopwatch sw = Stopwatch.StartNew();
                QuadriFeatureSet totalFeatures = model.Project.GetCompleteFeatureSet();

                // The items are held in an array so that all of them stay alive until the second
                // memory sample.
                QuadriFeatureItem[] items = new QuadriFeatureItem[totalFeatures.Count];
                for (int index = 0; index < totalFeatures.Count; ++index)
                {
                    items[index] = totalFeatures.GetItem(index);
                }

                sw.Stop();

                proc.Refresh();
                long endMem = proc.PrivateMemorySize64;
                long endGcMem = GC.GetTotalMemory(true);
                int nrFeatureSetsAfter = QuadriFeatureSet.GetTotalNumberOfFeatureSets();

                msg.AppendLine($"{items.Length:N0} features retrieved in {sw.ElapsedMilliseconds / 1000d:N3} s");
                // Dividing by 1048576 converts bytes to MiB. For example, 52428800 bytes is shown
                // as 50.0 MB.
                msg.AppendLine($"Memory spent: {(endMem - startMem) / 1048576d:N1} MB (GC-Mem: {(endGcMem - startGcMem) / 1048576d:N1} MB)");
                msg.AppendLine($"Total Memory: {endMem / 1048576:N0} MB (GC-Mem: {endGcMem / 1048576:N0} MB)");
                msg.Append($"Number of new FeatureSets: {nrFeatureSetsAfter - nrFeatureSetsBefore:N0} (Total: {nrFeatureSetsAfter:N0})");

                // The complete set is disposed and a collection is forced after sampling, so the
                // retrieved items do not stay in memory.
                totalFeatures.Dispose();
                GC.Collect();

                Cursor.Current = cursor;
            }

            VnMessageBox.Show(
                ApplicationBase.Instance.MainForm,
                msg.ToString(),
                "Retrieve all features statistics");
        }

        #endregion Debug

        #region Task

        /// <summary>
        /// Creates and sets up a new summary task.
        /// </summary>
        [ActionMethod("Summary Task", AllowedToRunMethodName = "CanMakeNewSummaryTask")]
        public void NewSummaryTask(object target)
        {
            // Creates a task folder under the selected folder with the first unused default name:
            // the base name, then the base name followed by 2, 3 and so on. If the base name and
            // base name 2 both exist, the new folder gets base name 3. There is never a suffix 1,
            // because the counter is raised before its first use.
            if (CanMakeNewSummaryTask(target))
            {
                // Any in-place edit is ended before the tree changes.
                EndEdit(true, true);
                ITaskFolder taskFolder = SelectedObject as ITaskFolder;
                GridRow folderRow = SelectedRow;
                if ((null != taskFolder) && (null != folderRow))
                {
                    string defaultTaskFolderName = ExplorerView.Resources.TaskFolderDefaultName;
                    string tempTaskFolderName = defaultTaskFolderName;
                    int indexCounter = 1;
                    while (taskFolder.ContainsSubTaskType(tempTaskFolderName))
                    {
                        indexCounter++;
                        tempTaskFolderName = $"{defaultTaskFolderName} {indexCounter}";
                    }

                    ITaskFolder newTaskFolder = taskFolder.CreateTaskFolder(tempTaskFolderName);
                    // The parent row is expanded before the new folder's row is searched for among
                    // its children.
                    folderRow.Expanded = true;
                    GridRow taskFolderRow = FindRowForItem(folderRow, newTaskFolder, false);
                    if (null != taskFolderRow)
                    {
                        // Control.Update paints pending invalid areas at once, so the new row is
                        // on screen before its editor opens.
                        System.Windows.Forms.Control view = this;
                        view.Update();
                        taskFolderRow.BeginEdit();
                    }
                }
            }
        }

        [ActionMethod("Project Document Set", AllowedToRunMethodName = "CanMakeNewDocumentSetTask")]
        public void NewDocumentSetTask(object target)
        {
            // Uses the same naming scheme as NewSummaryTask, but creates a composite task
            // definition from ProjectDocumentSetTaskSerializer's definition.
            if (!CanMakeNewDocumentSetTask(target))
                return;
            
            EndEdit(true, true);
            var taskFolder = SelectedObject as ITaskFolder;
            var folderRow = SelectedRow;

            // A selection that is not a task folder is treated as a model, and the model's
            // document root, ensured here, becomes the parent.
            if (taskFolder == null)
            {
                taskFolder = ((QuadriModel) SelectedObject).EnsureDocumentRoot();
            }

            var documentSetTask = new ProjectDocumentSetTaskSerializer();

            // In the model case folderRow is the model's row, so that row is expanded and searched
            // below.
            if (taskFolder == null || folderRow == null)
                return;

            var defaultTaskFolderName = ExplorerView.Resources.ProjectDocumentTaskFolderDefaultName;
            var tempTaskFolderName = defaultTaskFolderName;
            var indexCounter = 1;

            while (taskFolder.ContainsSubTaskType(tempTaskFolderName))
            {
                indexCounter++;
                tempTaskFolderName = $"{defaultTaskFolderName} {indexCounter}";
            }

            var newDocumentSet = taskFolder.CreateCompositeTaskDefinition(documentSetTask.Definition, tempTaskFolderName);
            folderRow.Expanded = true;
            GridRow documentSetTaskRow = FindRowForItem(folderRow, newDocumentSet, false);
            if (documentSetTaskRow == null)
                return;

            System.Windows.Forms.Control view = this;
            view.Update();
            documentSetTaskRow.BeginEdit();
        }

        /// <summary>
        /// A model, whether passed directly or as the single selection, qualifies without any of
        /// the checks below. A composite task qualifies only when it is in the active model, no
        /// comprehensive tool is running, and its tag is ProjectDocumentRoot or ProjectDocumentSet.
        /// </summary>
        public bool CanMakeNewDocumentSetTask(object target)
        {
            if (IsQuadriModel(target))
            {
                return true;
            }

            var compositeTask = GetCompositeFromTarget(target);

            if (compositeTask == null)
            {
                return false;
            }

            if (compositeTask.Model != ApplicationBase.DataManager.ActiveModel)
            {
                return false;
            }

            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
            {
                return false;
            }

            return compositeTask.TaskTypeTag == "ProjectDocumentRoot" ||
                   compositeTask.TaskTypeTag == "ProjectDocumentSet";
        }

        /// <summary>
        /// A null target falls back to the current selection, but only when exactly one item is
        /// selected.
        /// </summary>
        private static bool IsQuadriModel(object target)
        {
            if (target is QuadriModel)
            {
                return true;
            }

            if (target == null && SelectManager.Instance.CurrentSelection.Count == 1 &&
                SelectManager.Instance.CurrentSelection.FirstObjectItem is QuadriModel)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Requires a task folder in the active model that is not restricted, and no comprehensive
        /// tool running.
        /// </summary>
        public bool CanMakeNewSummaryTask(object target)
        {
            ITaskFolder taskFolder = GetTaskFolderFromTarget(target);
            if (taskFolder == null)
            {
                return false;
            }

            if (taskFolder.Model != ApplicationBase.DataManager.ActiveModel)
            {
                return false;
            }

            if (taskFolder.IsRestricted)
            {
                return false;
            }

            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a null target and exactly one selected item, that item is used. A null target with
        /// zero or several selected items gives null, so the Can checks return false.
        /// </summary>
        private static ITaskFolder GetTaskFolderFromTarget(object target)
        {
            ITaskFolder taskFolder;
            if (target == null && SelectManager.Instance.CurrentSelection.Count == 1)
            {
                taskFolder = SelectManager.Instance.CurrentSelection.FirstObjectItem as ITaskFolder;
            }
            else
            {
                taskFolder = target as ITaskFolder;
            }

            return taskFolder;
        }

        /// <summary>
        /// Resolves the target the same way as GetTaskFolderFromTarget, but for composite task
        /// definitions.
        /// </summary>
        private static QuadriCompositeTaskDefinition GetCompositeFromTarget(object target)
        {
            QuadriCompositeTaskDefinition task;
            if (target == null && SelectManager.Instance.CurrentSelection.Count == 1)
            {
                task = SelectManager.Instance.CurrentSelection.FirstObjectItem as QuadriCompositeTaskDefinition;
            }
            else
            {
                task = target as QuadriCompositeTaskDefinition;
            }

            return task;
        }

        #endregion // Task

        #region Edit
        /// <summary>
        /// The flag is set before base processing and cleared only after the base OnAfterEdit, so
        /// it stays true for the whole edit.
        /// </summary>
        protected override void OnBeforeEdit(GridBeforeEditEventArgs e)
        {
            m_Editing = true;
            base.OnBeforeEdit(e);
        }

        protected override void OnAfterEdit(GridAfterEditEventArgs e)
        {
            base.OnAfterEdit(e);
            m_Editing = false;
        }

        /// <summary>
        /// When focus leaves the control during a rename, the open edit is ended instead of being
        /// left in its editor.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (m_Editing)
            {
                EndEdit(true, false);
            }
        }
        #endregion // Edit

        #region Initialization
        /// <summary>
        /// Initialize the model explorer for presentation.
        /// </summary>
        private void InitializeModelExplorer()
        {
            // Tree buttons and lines are shown, and several rows can be selected, which the drag
            // and multi-item actions rely on.
            ShowTreeButtons = true;
            ShowTreeLines = true;
            AllowMultipleSelection = true;

            RowHighlightType = RowHighlightType.Entire;

            // tooltips in the model explorer
            Tooltips = Novapoint.ShowToolTipModelExplorer;

            // Turns this control's ActionMethod members into actions. The ids that join this
            // class's full name and a method name, registered on the builders below, refer to
            // these actions.
            ApplicationBase.Instance.ActionCreator.MakeActionsFromObject(this);

            // Builders must be in NodeFactory before InitializeActions runs, because it walks
            // NodeFactory.Builders by ObjectType.
            InitializeBuilders();
            InitializeChildBuilders();
            InitializeActions();
        }

        /// <summary>
        /// Initialize builders.
        /// </summary>
        private void InitializeBuilders()
        {
            // Each builder receives this control. Their order in NodeFactory.Builders is also the
            // order in which InitializeActions visits them.
            NodeFactory.Builders.Add(new BinderBuilder(this));
            NodeFactory.Builders.Add(new QuadriModelBuilder(this));
            NodeFactory.Builders.Add(new UnloadedModelProxyBuilder(this));

            mTaskDefinitionBuilder = new TaskDefinitionBuilder(this);
            NodeFactory.Builders.Add(mTaskDefinitionBuilder);

            mTaskExecutionBuilder = new TaskExecutionBuilder(this);
            NodeFactory.Builders.Add(mTaskExecutionBuilder);

            mTaskFolderBuilder = new TaskFolderBuilder(this);
            NodeFactory.Builders.Add(mTaskFolderBuilder);

            mQuadriFeatureTypeWithSetBuilder = new QuadriFeatureTypeWithSetBuilder(this);
            NodeFactory.Builders.Add(mQuadriFeatureTypeWithSetBuilder);

            NodeFactory.Builders.Add(new QueryBuilder(this));
            NodeFactory.Builders.Add(new SubModelFolderBuilder(this));
            NodeFactory.Builders.Add(new SubModelBuilder(this));

            mQuadriFeatureTypeBuilder = new QuadriFeatureTypeBuilder(this);
            NodeFactory.Builders.Add(mQuadriFeatureTypeBuilder);

            mObjectItemBuilder = new ObjectItemBuilder(this);
            NodeFactory.Builders.Add(mObjectItemBuilder);

            NodeFactory.Builders.Add(new ObjectSetBuilder(this));
            NodeFactory.Builders.Add(new ResultFeaturesBuilder(this));
        }

        /// <summary>
        /// Initialize child builders.
        /// </summary>
        private void InitializeChildBuilders()
        {
            // Child builders are created without a reference to this control, unlike the builders
            // above.
            NodeFactory.ChildBuilders.Add(new BindersModelBuilder());

            NodeFactory.ChildBuilders.Add(new QuadriModelsTaskRootBuilder());
            NodeFactory.ChildBuilders.Add(new QuadriModelsQueryBuilder());

            NodeFactory.ChildBuilders.Add(new TaskFoldersTaskDefinitionBuilder());
            NodeFactory.ChildBuilders.Add(new TaskFoldersTaskFolderBuilder());

            NodeFactory.ChildBuilders.Add(new FeatureTypesFeatureBuilderWithFeatureSet());
            NodeFactory.ChildBuilders.Add(new QuadriFeatureQueryFeatureTypeBuilder());
            NodeFactory.ChildBuilders.Add(new QueriesItemBuilder());

            // The feature types child builder is kept in a field as well as being added to the
            // factory.
            mFeatureTypesFeatureBuilder = new FeatureTypesFeatureBuilder();

            NodeFactory.ChildBuilders.Add(mFeatureTypesFeatureBuilder);

            NodeFactory.ChildBuilders.Add(new ObjectItemObjectItemBuilder());
            NodeFactory.ChildBuilders.Add(new ObjectItemObjectSetBuilder());
            NodeFactory.ChildBuilders.Add(new ObjectSetObjectItemBuilder());
            NodeFactory.ChildBuilders.Add(new ModelSubModelBuilder());

            NodeFactory.ChildBuilders.Add(new SubModelFolderSubModelBuilder());
            NodeFactory.ChildBuilders.Add(new SubModelQueryBuilder());
            NodeFactory.ChildBuilders.Add(new SubModelQueryObjectBuilder());

            NodeFactory.ChildBuilders.Add(new TaskDefinitionsResultFeaturesBuilder());
            NodeFactory.ChildBuilders.Add(new ResultFeaturesFeatureTypeBuilder());
        }

        /// <summary>
        /// Initialize actions.
        /// </summary>
        private void InitializeActions()
        {
            // Builders are matched by exact Type equality, not assignability, so a builder for a
            // derived type matches none of these branches. The last branch compares against a
            // static property of the builder class instead of a typeof.
            foreach (NodeBuilderBase builder in NodeFactory.Builders.Cast<NodeBuilderBase>())
            {
                if (builder.ObjectType == typeof(Binder))
                {
                    RegisterBinderActions(builder);
                }

                if (builder.ObjectType == typeof(QuadriModel))
                {
                    RegisterModelActions(builder);
                }

                if (builder.ObjectType == typeof(UnloadedModelProxy))
                {
                    RegisterUnloadedModelProxyActions(builder);
                }

                if (builder.ObjectType == typeof(QuadriBaseObjectItem))
                {
                    RegisterObjectItemActions(builder);
                }

                if (builder.ObjectType == typeof(QuadriTaskFolder))
                {
                    RegisterTaskFolderActions(builder);
                }

                if (builder.ObjectType == typeof(QuadriTaskDefinition))
                {
                    RegisterTaskDefinitionActions(builder);
                }

                if (builder.ObjectType == typeof(QuadriFeatureTypeItem))
                {
                    RegisterFeatureTypeActions(builder);
                }

                if (builder.ObjectType == typeof(IQuery))
                {
                    RegisterIQueryActions(builder);
                }
                if (builder.ObjectType == typeof(QuadriSubModel))
                {
                    RegisterSubModelActions(builder);
                }
                if (builder.ObjectType == typeof(QuadriSubModelQuery))
                {
                    RegisterSubModelQueryActions(builder);
                }

                if (builder.ObjectType == QuadriFeatureTypeWithSetBuilder.SupportedObjectType)
                {
                    RegisterTaskResultFeatureTypeActions(builder);
                }
            }
        }

        /// <summary>
        /// Submodels offer only the 3D and 2D window actions, registered for the submodel type.
        /// </summary>
        private void RegisterSubModelActions(NodeBuilderBase builder)
        {
            Type type = typeof(QuadriSubModel);
            builder.RegisterActionId(type, ActionIdWindow3D);
            builder.RegisterActionId(type, ActionIdWindow2D);
        }

        /// <summary>
        /// Submodel queries get the same two window actions as submodels.
        /// </summary>
        private void RegisterSubModelQueryActions(NodeBuilderBase builder)
        {
            Type type = typeof(QuadriSubModelQuery);
            builder.RegisterActionId(type, ActionIdWindow3D);
            builder.RegisterActionId(type, ActionIdWindow2D);
        }

        /// <summary>
        /// An unloaded model can be removed, reloaded or rolled back.
        /// </summary>
        private void RegisterUnloadedModelProxyActions(NodeBuilderBase builder)
        {
            Type type = typeof(UnloadedModelProxy);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.RemoveModel", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.ReloadModel");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.RollbackModel");
        }
        /// <summary>
        /// Registers actions of tree nodes created by BinderBuilder
        /// </summary>
        /// <param name="builder"></param>
        private static void RegisterBinderActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }

            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.NewModel");
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.OpenBinderQuadriModelOrFile");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.OpenServerWorkset");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.AddQuadriDCMProjectContextMenu");
            // ShowDeveloperInfo is read here while the control is being constructed, which decides
            // whether the developer entries are added.
            if (Novapoint.ShowDeveloperInfo)
            {
                builder.RegisterActionId("-");
                builder.RegisterActionId("Cyvovo.Core.UI.DivElements.DivElementsRibbonDriver.TraverseActiveRibbonTab");
                builder.RegisterActionId("Cyvovo.Novapoint.Extensions.Inbox.Actions.DevDebugActions.LoadDefault_3DDrawingRule");
                builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugOpenFolderWindowsExplorer");
            }
        }

        /// <summary>
        /// Model menu: activation, windows, selection tools, removal and unloading, server
        /// operations, area of interest, validation, cleanup and graphs. The early return further
        /// down ends the list for non-developers.
        /// </summary>
        private static void RegisterModelActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }
            Type type = typeof(QuadriModel);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.SetActiveModel", true);
            builder.RegisterActionId(type, "-");
            builder.RegisterActionId(type, ActionIdWindow3D, false, true);
            builder.RegisterActionId(type, ActionIdWindow2D, false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Extensions.OSGOculusWindow", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Tools.SelectionByQueryTool");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.SearchForId");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.ShowTasksOfTypeGroupAction");
            builder.RegisterActionId(type, "-", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.UpgradeModel");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.RemoveModel", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.UnloadModel", false, true);
            builder.RegisterActionId(type, "-");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.QuadriDCMReceiveAction");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.Tools.ShareToServerComprehensiveTool");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.RefreshLockedBy");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DeleteWorkset");
            builder.RegisterActionId(type, "-");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.ShowAreaOfInterestAction");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Tools.AreaOfInterestTool");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Tools.AreaOfInterestTool:Edit");
            builder.RegisterActionId(type, "-", false, true);

            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.ValidateFeature", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.ValidateTasks", false, true);
            builder.RegisterActionId(type, "-");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.DeleteAllNonResultObjects");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.CleanupAttachments");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.MakeTasksDependencyGraph");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.MakeNetElementsDependencyGraph");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.MakeFeaturesAssociationsGraph");

            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.MakeGroupTaskOfNonResultObjects");

            if (!Novapoint.ShowDeveloperInfo)
            {
                return;
            }

            // Developer-only model entries. Those carrying this class's full name refer to its
            // ActionMethod members, such as DebugBatchUpdate and DebugQDump.
            builder.RegisterActionId(type, "-");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DebugDisconnectWorkset");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugAddFeaturesWithBatchUpdate");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugRemoveAllStationFeaturesWithBatchUpdate");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugBatchUpdate");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugReloadModel");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugRollbackAndReload");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DebugCheckForLocalChangesToReadOnlyObjects");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.DebugValidateAllObjects");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugValidateResultQueries");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.BinderActions.DebugTriggerAccessManager");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugRetrieveAllFeatures");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.PresentationTools.PlanPresentationTool:DebugBuildDrawingTest");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugCreateDummySubModel");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugQuadriDatabaseViewer");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugQDump");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugOpenInQMM");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.DebugMultiLogViewer");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.DiffModelsAsJson", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.QuadriModelActions.DiffModelsAsJsonNoStates", false, true);
            builder.RegisterActionId(type, "Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugOpenFolderWindowsExplorer");
        }

        /// <summary>
        /// Object item menu: zoom, windows, rename, delete, validation, properties and JSON view.
        /// Developers also get DebugCreateAssociation, which expects a selection of exactly two
        /// features.
        /// </summary>
        private static void RegisterObjectItemActions(NodeBuilderBase builder)
        {
            builder.RegisterActionId("Cyvovo.Core.UI.Navigation.ZoomToSelection:ExplorerContextMenu", true, true);
            builder.RegisterActionId(ActionIdWindow3D, false, true);
            builder.RegisterActionId(ActionIdWindow2D, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReport, false, true);
            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.RenameTreeNode");
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Delete", false, true);
            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.ValidateFeature", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.SelectCorrespondingTasks");
            builder.RegisterActionId("Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", false, true);
            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");

            // Developer entries follow only when ShowDeveloperInfo is set.
            if (!Novapoint.ShowDeveloperInfo)
            {
                return;
            }

            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugCreateAssociation", false, true);

            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
        }

        /// <summary>
        /// Task folders offer both task creation actions. CanMakeNewSummaryTask and
        /// CanMakeNewDocumentSetTask decide which of them is enabled for the selection.
        /// </summary>
        private static void RegisterTaskFolderActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }

            // Folder menu: batch runs, task creation, rename, delete, cut and paste, selection
            // helpers, server reserve, release and share, templates, windows and validation.
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.RunTasksAsBatch", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.NewSummaryTask");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.NewDocumentSetTask");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.RenameTreeNode");
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Delete", false, true);
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Cut", false, true);
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Paste");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.SelectTaskResult", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.SelectTaskInput", false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveSelectedItemsOnlyAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseSelectedItemsOnlyAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareSelectedAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareAndReleaseSelectedAction", false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.ProcessTemplateHelper.Insert");
            builder.RegisterActionId("Cyvovo.Novapoint.ProcessTemplateHelper.Save");
            builder.RegisterActionId("-", false, true);
            builder.RegisterActionId(ActionIdWindow3D, false, true);
            builder.RegisterActionId(ActionIdWindow2D, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReport, false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.CheckForOutdatedTasks", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.ValidateTasks", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");
            builder.RegisterActionId("Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", false, true);

            if (!Novapoint.ShowDeveloperInfo)
            {
                return;
            }

            // Developer-only folder entries, including DebugSelectShareDependencies, which accepts
            // a multi-selection of task types.
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugReloadModel");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugOpenFolderWindowsExplorer");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.DebugAnalyzeDependencies");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugSelectShareDependencies", false, true);

            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
        }

        /// <summary>
        /// Task definition menu: creation, perform modes, batch runs, server actions, edit and
        /// clipboard actions, windows, dependency views, templates, connection and cache actions,
        /// and validation and upgrade.
        /// </summary>
        private static void RegisterTaskDefinitionActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.NewSummaryTask");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.NewDocumentSetTask");
            builder.RegisterActionId("Cyvovo.Novapoint.Tools.ProjectDocumentTool");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.PerformTask:Open", true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.PerformTask:Edit");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.PerformTask:Build");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.RunTasksAsBatch", false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveSelectedItemsOnlyAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseSelectedItemsOnlyAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareSelectedAction", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareAndReleaseSelectedAction", false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.RenameTreeNode");
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Delete", false, true);
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Cut", false, true);
            builder.RegisterActionId("Cyvovo.Core.UI.EditActions.Paste");
            builder.RegisterActionId("Cyvovo.Novapoint.Tasks.SaveTaskTemplateHelper.SaveTaskAsTemplate");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.SelectTaskResult", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.SelectTaskInput", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.CopyConversionFiles");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.PasteConversionFiles", false, true);
            builder.RegisterActionId("-", false, true);

            builder.RegisterActionId(ActionIdWindow3D, false, true);
            builder.RegisterActionId(ActionIdWindow2D, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReport, false, true);
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ShowPredecessors");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ShowSuccessors");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.MakeDependencyGraph");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.MakeResultFeaturesAssociationsGraph");
            // A developer check nested inside the dependency group. The main developer block comes
            // after the early return below.
            if (Novapoint.ShowDeveloperInfo)
            {
                builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ShowPredecessorsThatRequiresUpdgrade");
            }

            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.ProcessTemplateHelper.Insert");
            builder.RegisterActionId("Cyvovo.Novapoint.ProcessTemplateHelper.Save");

            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.EditConnection");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ClearMemoryCache");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ClearDiskCache");

            builder.RegisterActionId("-");

            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.CheckForOutdatedTasks", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.BinderActions.ValidateTasks", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.CleanupTaskResult", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");
            builder.RegisterActionId("Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.UpgradeTask", false, true);
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", false, true);

            if (!Novapoint.ShowDeveloperInfo)
            {
                return;
            }

            // Developer-only task entries, including the read-only and select-all toggles defined
            // in this class.
            builder.RegisterActionId("-");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.OpenContainingFolder");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.ShowTaskAsXml");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugTaskReadonlyInv");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugTaskSelectAllInv");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.PresentationTools.PlanPresentationTool:DebugBuildDrawingTest");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugReloadModel");
            builder.RegisterActionId("Cyvovo.Novapoint.TaskActions.DebugAnalyzeDependencies");
            builder.RegisterActionId("Cyvovo.Novapoint.Core.UI.ModelExplorerControl.DebugSelectShareDependencies", false, true);

            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
            builder.RegisterActionId("Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
        }

        /// <summary>
        /// Task result feature types get the wrapper ids instead of the plain window ids, so the
        /// wrappers must already exist in the ActionManager by this point.
        /// </summary>
        private static void RegisterTaskResultFeatureTypeActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }

            builder.RegisterActionId(ActionIdWindow3DWrapper, false, true);
            builder.RegisterActionId(ActionIdWindow2DWrapper, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReportWrapper, false, true);
        }

        /// <summary>
        /// Feature types get the plain 3D, 2D and HTML report window actions.
        /// </summary>
        private static void RegisterFeatureTypeActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }

            builder.RegisterActionId(ActionIdWindow3D, false, true);
            builder.RegisterActionId(ActionIdWindow2D, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReport, false, true);
        }

        /// <summary>
        /// Queries get the same three window actions as feature types.
        /// </summary>
        private static void RegisterIQueryActions(NodeBuilderBase builder)
        {
            if (builder == null)
            {
                return;
            }

            builder.RegisterActionId(ActionIdWindow3D, false, true);
            builder.RegisterActionId(ActionIdWindow2D, false, true);
            builder.RegisterActionId(ActionIdWindowHTMLReport, false, true);
        }
        #endregion // Initialization

        /// <summary>
        /// Rebuilds the tree from the given binder.
        /// </summary>
        public void RefreshTree(Binder binder)
        {
            ClearTree();
            NodeBase root = BuildVisualModel(binder);
            DisplayVisualModel(root);
            Refresh();
        }

        // Kills timer (if exists)
        private void ModelExplorerControl_KillTimer()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
        }

        /// <summary>
        /// Turning off the default cursors for a move keeps cursorDrag, set in DragOver, on screen.
        /// </summary>
        private void ModelExplorerControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
            }
        }

        /// <summary>
        /// Records the clicked row's node as m_DraggedNode, but the drag data is the queries
        /// collected from every selected row.
        /// </summary>
        private void ModelExplorerControl_ItemDrag(object sender, ItemDragEventArgs e)
        {
            GridRow draggedRow = e.Item as GridRow;
            if (null == draggedRow)
            {
                return;
            }

            m_DraggedNode = GetRowNode(draggedRow);
            if (null == m_DraggedNode)
            {
                return;
            }

            List<NodeBase> list = new List<NodeBase>();
            foreach (GridRow row in SelectedElements)
            {
                list.Add(GetRowNode(row));
            }

            ICollection<IQuery> queryCollection = GetQueriesFromNodes(list);
            // BeginInvoke defers DoDragDrop until the ItemDrag event has returned, because
            // DoDragDrop blocks until the drop ends.
            BeginInvoke(new InvokeDoDragDropDelegate(InvokeDoDragDrop), new object[] { queryCollection });
        }

        private delegate void InvokeDoDragDropDelegate(ICollection<IQuery> queryCollection);

        private void InvokeDoDragDrop(ICollection<IQuery> queryCollection)
        {
            DoDragDrop(queryCollection, DragDropEffects.Move);
        }

        /// <summary>
        /// The nodes' Tag objects, not the nodes themselves, are handed to the query collector.
        /// </summary>
        private ICollection<IQuery> GetQueriesFromNodes(List<NodeBase> baseNodes)
        {
            return ContextActionHelper.CollectQueriesFromMultipleSources(
                baseNodes.Select(node => node.Tag).ToList());
        }

        /// <summary>
        /// Runs repeatedly during a drag. It maps the pointer to a row, scrolls near the edges,
        /// accepts the drop only when the target node accepts the dragged node, and starts the
        /// hover timer when the pointer reaches a new row.
        /// </summary>
        private void ModelExplorerControl_DragOver(object sender, DragEventArgs e)
        {
            // e.X and e.Y are screen coordinates. PointToClient and then PointToGrid convert them
            // for GetElementAt.
            Point clientPoint = PointToClient(new Point(e.X, e.Y));
            Point gridPoint = PointToGrid(clientPoint);
            GridRow targetRow = GetElementAt(gridPoint) as GridRow;
            // Empty space, a missing drag node, or a node that cannot be cut refuses the drop
            // everywhere.
            if ((null == targetRow) || (null == m_DraggedNode) || (!m_DraggedNode.CanCut()))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // The hover delay below restarts only when the pointer reaches another row.
            bool rowChanged = (m_targetRow != targetRow);
            m_targetRow = targetRow;

            // Scroll the tree if the mouse is above or beneith the viewport.
            if (ScrollableViewportBounds.Bottom - targetRow.Height < clientPoint.Y)
            {
                // Scrolls in steps of a quarter row. For example, a 20-pixel row scrolls 5 pixels
                // at each DragOver while the pointer is within one row height of the bottom edge.
                VScrollOffset += targetRow.Height / 4;
                PerformElementLayout();
            }
            else if (ScrollableViewportBounds.Top + targetRow.Height > clientPoint.Y)
            {
                VScrollOffset -= targetRow.Height / 4;
                PerformElementLayout();
            }

            NodeBase targetNode = GetRowNode(targetRow);
            // A node cannot be dropped onto itself.
            if ((null == targetNode) || (m_DraggedNode == targetNode))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            m_CurrentDragTargetNode = targetNode;

            if (targetNode.CanDrop(m_DraggedNode))
            {
                e.Effect = DragDropEffects.Move;
                // The custom cursor appears only while a move is allowed; GiveFeedback keeps the
                // default cursors from replacing it.
                Cursor.Current = cursorDrag;
                FocusedElement = targetRow;

                if (rowChanged)
                {
                    ModelExplorerControl_KillTimer();
                    // A new one-shot timer is created when the pointer reaches a droppable
                    // row. This restarts the 500 ms hover delay, so a target row expands only
                    // after the pointer has stayed over it for half a second.
                    m_Timer = new Timer();

                    // The handler captures targetRow from this event, so the row expanded is the
                    // one that started the timer.
                    m_Timer.Tick += (object sender2, EventArgs e2) =>
                        {
                            if (m_Timer != null)
                            {
                                targetRow.Expanded = true;
                                Refresh();

                                m_Timer.Stop();
                                m_Timer = null;
                            }
                        };
                    m_Timer.Interval = 500;
                    m_Timer.Start();
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
                // Moving onto a row that refuses the drop cancels any pending expand.
                ModelExplorerControl_KillTimer();
            }

            Refresh();
        }

        /// <summary>
        /// Handles both real drops and the paste of a cut node, which calls this with a null sender
        /// and null arguments. Only a task type dropped onto a task folder is moved. Other pairs
        /// that pass CanDrop return without change.
        /// </summary>
        private void ModelExplorerControl_DragDrop(object sender, DragEventArgs e)
        {
            if ((null == m_DraggedNode) || (null == m_CurrentDragTargetNode))
            {
                return;
            }

            if (!m_CurrentDragTargetNode.CanDrop(m_DraggedNode))
            {
                return;
            }

            ITaskFolder target = m_CurrentDragTargetNode.Tag as ITaskFolder;
            if (target == null)
            {
                return;
            }

            ITaskType source = m_DraggedNode.Tag as ITaskType;
            if (source == null)
            {
                return;
            }

            // While any tool is active the move is refused, and a message goes to the user log
            // instead.
            if (ApplicationBase.Instance.ToolManager.ActiveTool != null)
            {
                log4net.ILog log = UserLogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                log.Info(ExplorerView.Resources.CannotUpdateTask);
                return;
            }

            // MoveInto changes the model. Layout, timer cleanup and a repaint follow so the tree
            // shows the new position.
            target.MoveInto(source);
            PerformElementLayout();
            ModelExplorerControl_KillTimer();
            Refresh();
        }

        /// <summary>
        /// Leaving the control ends the drag state. DragDrop returns early while m_DraggedNode is
        /// null.
        /// </summary>
        private void ModelExplorerControl_DragLeave(object sender, EventArgs e)
        {
            m_DraggedNode = null;
            ModelExplorerControl_KillTimer();
        }

        #region Copy/Paste
        // Applicable on the whole treeview
        public bool CanCopy()
        {
            // Unlike CanCut and CanPaste, copying is allowed with several rows selected and while
            // a comprehensive tool is active. The selected node alone decides.
            return null != SelectedNode && SelectedNode.CanCopy();
        }

        // Applicable on the whole treeview
        public bool CanCut()
        {
            // Cut is limited to a single selected row and is blocked while a comprehensive tool
            // runs.
            if (SelectedElements.Count > 1)
            {
                return false;
            }
            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
            {
                return false;
            }

            return null != SelectedNode && SelectedNode.CanCut();
        }

        /// <summary>
        /// A pending cut takes precedence over a copy. Pasting a cut is allowed where the selected
        /// node would accept the cut node as a drop; pasting a copy is allowed where the node
        /// accepts clipboard content.
        /// </summary>
        public bool CanPaste()
        {
            if (SelectedElements.Count > 1)
            {
                return false;
            }

            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
            {
                return false;
            }

            if (SelectedNode == null)
            {
                return false;
            }
            
            if (m_CutNode != null)
            {
                return SelectedNode.CanDrop(m_CutNode);
            }
            else if (m_CopiedNode != null)
            {
                return SelectedNode.CanPasteFromClipboard();
            }

            return false;
        }

        public void Copy()
        {
            // Copy and cut exclude each other: copying un-marks and forgets a pending cut before
            // the selected node copies itself.
            m_CopiedNode = SelectedNode;
            if (m_CutNode != null)
            {
                m_CutNode.UnCut();
                m_CutNode = null;
            }
            SelectedNode.Copy();
        }

        public void Cut()
        {
            // The previously cut node is un-marked first, so at most one node shows as cut.
            if (m_CutNode != null)
            {
                m_CutNode.UnCut();
            }

            m_CutNode = SelectedNode;
            m_CopiedNode = null;
            m_CutNode.Cut();
        }

        public void Paste()
        {
            // A cut is completed by replaying the drop handler with the cut node as the dragged
            // node and the selection as the target. It therefore follows the same rules: a task
            // type into a task folder, and no active tool. m_CutNode is cleared whether or not the
            // move took place.
            if (m_CutNode != null)
            {
                m_CurrentDragTargetNode = SelectedNode;
                m_DraggedNode = m_CutNode;
                m_targetRow = SelectedRow;
                ModelExplorerControl_DragDrop(null, null);
                m_CutNode = null;
            }
            else if (m_CopiedNode != null)
            {
                // The selected node pastes the clipboard content, then the visual model is rebuilt
                // and repainted. m_CopiedNode stays set.
                SelectedNode.PasteFromClipboard();
                BuildVisualModel(this);
                Refresh();
            }
        }

        #endregion // Copy/Paste

        #region Component things

        /// <summary>
        /// Release all resources.
        /// </summary>
        /// <param name="disposing">True if
        /// resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the components container created in InitializeComponent is disposed here,
            // before the base control is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Enables dropping, sets the row drag behaviour and hooks the five drag handlers, which
        /// share the drag fields declared above.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AllowDrop = true;
            RowDragBehavior = RowDragBehavior.MoveOrOpenPopup;
            ItemDrag += new ItemDragEventHandler(ModelExplorerControl_ItemDrag);
            DragOver += new DragEventHandler(ModelExplorerControl_DragOver);
            DragDrop += new DragEventHandler(ModelExplorerControl_DragDrop);
            DragLeave += new EventHandler(ModelExplorerControl_DragLeave);
            GiveFeedback += new GiveFeedbackEventHandler(ModelExplorerControl_GiveFeedback);
        }
        #endregion

        #endregion
    }
}
