using System;
using System.IO;
using System.Collections.Generic;

using System.Xml;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using log4net;
using Cyvovo.Core.UI;

// Tree state
// State of the visual tree of nodes identified by the tree state nodes in the collection, persistent between sessions.
namespace Cyvovo.Novapoint.Core.UI.ExplorerView
{
  // Storage for nodes keeping track of node position in the visual tree.
  public class TreeListState
  {
    #region Instance variables
    // Local store of the nodes.
    private List<TreeStateNode> m_Nodes = new List<TreeStateNode>();
    // Generic node tag.
    const string TREE_STATE_TAG = "TreeState";
    // Specific node tag.
    const string TREE_STATE_NODE_TAG = "TreeStateNode";
    // Name attribute tag.
    const string NAME_TAG = "Name";
    // Expanded attribute tag.
    const string EXPANDED_TAG = "Expanded";
    // File extension of save files.
    public static string FileExtension = ".TreeState";
    // Use for debugging.
    private static readonly ILog m_Log = LogManager.GetLogger(typeof(TreeListState));

    #endregion Instance variables

    #region Operations
    public void Clear()
    {
      m_Nodes.Clear();
    }

    // Save the state.
    // Create the nodes.
    public void SaveState(TreeList control)
    { // Ignore misses.
      // A null control leaves the previous state untouched.
      if (control == null)
        return;
      // Create new state.
      Clear();
      foreach (var node in control.Nodes)
      {
        TreeListNode visualNode = node as TreeListNode;
        if (visualNode != null)
        { // Create the node.
          TreeStateNode stateNode = new TreeStateNode();
          // Every child is recorded, collapsed or not, so one state holds the whole tree.
          SaveState(visualNode, stateNode);
          m_Nodes.Add(stateNode);
        }
      }
    }

    // Save the state of a visual node and add a state node to local storage.
    private void SaveState(TreeListNode visualNode, TreeStateNode node)
    { // Ignore misses.
      if (visualNode == null || node == null)
        return;
      // Save state properities of the node.
      SaveStateProperties(visualNode, node);
      // Save state properties of the children.
      foreach (var childNode in visualNode.Nodes)
      {
        TreeListNode visualChild = childNode as TreeListNode;
        if (visualChild != null)
        { // Create the node.
          TreeStateNode child = new TreeStateNode();
          SaveState(visualChild, child);
          node.Children.Add(child);
        }
      }
    }

    // Save the properties of a node.
    private void SaveStateProperties(TreeListNode visualNode, TreeStateNode node)
    {
      // Save certain properties.
      node.Text = TrimNodeText(visualNode.GetDisplayText(0));
      node.Expanded = visualNode.Expanded;
    }

    public void LoadState(TreeList control)
    { // Ignore misses.
      if (control == null)
        return;
      // Check if there is anything to load.
      if (m_Nodes.Count == 0)
        return;
      // Restore state, node by node, level by level.
      int index = 0;
      foreach (var node in control.Nodes)
      {
        // Roots beyond the saved count keep their current state.
        if (index >= m_Nodes.Count)
          break;
        TreeListNode visualNode = (TreeListNode)node;
        TreeStateNode stateNode = m_Nodes[index];
        // Root nodes are paired by position only. A root whose text differs keeps its current
        // state, whereas a child that finds no match is collapsed.
        if (EqualStateNode(visualNode, stateNode))
        {
            // A collapsed state node stops the descent, so saved states below it are not applied.
            if(stateNode.Expanded)
            {
            visualNode.Expanded = true;
            // Load texts and states neste node structure.
            LoadState(visualNode, stateNode);
            }
            else
            visualNode.Expanded = false;
        }
        ++index;
      }
    }

    // Load the node text properties.
    // Expand the node structure.
    private void LoadState(TreeListNode visualNode, TreeStateNode stateNode)
    { // Ignore misses.
      if (visualNode == null || stateNode == null)
        return;
      // Space for the index of node in the state level.
      int index = 0;
      foreach (TreeListNode visualChild in visualNode.Nodes)
      { // Find an equivalent state node at this level.
        // First node is tried first. Then a number of relevant nodes.
        int stateIndex = stateNode.Children.FindIndex(TrimNodeText(visualChild.GetDisplayText(0)), index);
        TreeStateNode stateChild = null;
        // This node contains an appropriate state node.
        if (stateIndex >= 0 && stateIndex < stateNode.Children.Count)
          stateChild = stateNode.Children[stateIndex];
        // Compare with the next visual and state nodes.
        if (EqualStateNode(visualChild, stateChild))
        {
            // EqualStateNode treats two nulls as equal, so stateChild may still be null here.
            if(stateChild?.Expanded==true)
            {

                visualChild.Expanded = true;
                // Load next level.
                LoadState(visualChild, stateChild);
            }
            else
            {
                visualChild.Expanded=false;
            }
        }
        else
        {
          // The collapsed nodes will be expanded 
          //   if needed when the applications requests the value of a collapsed node.
          visualChild.Expanded = false;      
        }
        // Step index to next starting point.
        if (stateIndex >= 0)  
        {
          // A miss leaves index where it was, so the next visual child searches from the same
          // place; a match at 2 makes the next search start at 3.
          index = stateIndex;
          ++index;
        }
      }
    }

    // Compare a visual node and a state node.
    private bool EqualStateNode(TreeListNode visualNode, TreeStateNode node)
    {
      if (visualNode == null && node == null)
        return true;
      else if (visualNode == null || node == null)
        return false;
      else
        return String.Compare(node.Text, TrimNodeText(visualNode.GetDisplayText(0)), StringComparison.InvariantCulture) == 0;
    }

    // Trim node texts.
    private string TrimNodeText(string originalText)
    {
      string result = originalText;
      // Cuts at the first '(' and then at the first '[', but only when that character is not at
      // position 0, and keeps trailing spaces: "Roads (3) [x]" becomes "Roads ". Saved and live
      // texts both pass through here, so such suffixes do not block a match.
      int index = result.IndexOf('(');
      // Any text after and in addition to the parameter part is removed.
      if (index > 0)
        result = result.Substring(0, index);
      index = result.IndexOf('[');
      if (index > 0)
        result = result.Substring(0, index);
      return result;
    }

    public void Load(string filename)
    { // Ignore misses.
      if (string.IsNullOrEmpty(filename))
        return;
      if (File.Exists(filename) == false)
        return;
      // A missing file keeps the current state. Once the file exists, the state is cleared, so a
      // file that cannot be parsed leaves it empty with only a log entry.
      m_Nodes.Clear();
      XmlDocument xDoc = new XmlDocument();
      // No external resources such as DTDs are resolved while loading.
      xDoc.XmlResolver = null;
      try
      {
        xDoc.Load(filename);
        // Only a root element named TreeState is read; any other root yields no state.
        XmlNode state = xDoc.SelectSingleNode(TREE_STATE_TAG);
        if (state != null)
        {
          foreach (XmlNode node in state.ChildNodes)
          {
            TreeStateNode stateNode = LoadXmlNode(node);
            if (stateNode != null)
              m_Nodes.Add(stateNode);
          }
        }
      }
      catch (Exception ex)
      {
        m_Log.Error(string.Format("Failed loading the Explorer State Tree: {0}", ex.Message));
      }
    }

    private TreeStateNode LoadXmlNode(XmlNode xNode)
    { // Ignore misses.
      if (xNode == null)
        return null;
      // Set up result.
      TreeStateNode node = null;
      // Any other element, and text or comment nodes, yield null, which drops that whole subtree.
      if (xNode.Name == TREE_STATE_NODE_TAG)
      {
        node = new TreeStateNode();
        LoadXmlAttributes(xNode, node);
        foreach (XmlNode xChild in xNode.ChildNodes)
        {
          TreeStateNode child = LoadXmlNode(xChild);
          if (child != null)
            node.Children.Add(child);
        }
      }
      return node;
    }

    private void LoadXmlAttributes(XmlNode xNode, TreeStateNode node)
    { // Ignore misses.
      if (xNode == null || node == null)
        return;
      // Check xml node validity.
      if (xNode.Attributes == null)
        return;
      // Loop true attributes and step through it.
      foreach (XmlAttribute attribute in xNode.Attributes)
      {
        switch (attribute.Name)
        {
          case (NAME_TAG):
            node.Text = attribute.Value;
            break;
          case (EXPANDED_TAG):
            bool expanded;
            // A value that does not parse gives false. Parsing ignores case, so the "True" or
            // "False" written by Save reads back.
            bool.TryParse(attribute.Value, out expanded);
            node.Expanded = expanded;
            break;
        }
      }
    }

    // Save the list of node states to an xml file.
    public void Save(string filename)
    { // Ignore misses.
      if (string.IsNullOrEmpty(filename))
        return;
      XmlDocument xDoc = new XmlDocument();
      XmlNode xNode = CreateXmlHeader(xDoc);
      foreach (TreeStateNode node in m_Nodes)
      {
        XmlNode xChild = xDoc.CreateElement(TREE_STATE_NODE_TAG);
        xNode.AppendChild(xChild);
        SaveXmlNode(xChild, node);
      }
      // Overwrites any existing file. I/O errors reach the caller here, whereas Load only logs
      // them.
      xDoc.Save(filename);
    }

    protected XmlNode CreateXmlHeader(XmlDocument xDoc)
    {
      // The declaration has to be the document's first node, so it goes in before the root
      // element.
      XmlNode header = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
      xDoc.AppendChild(header);
      XmlNode tree = xDoc.CreateElement(TREE_STATE_TAG);
      xDoc.AppendChild(tree);
      return tree;
    }

    // Write the attributes of a tree state node to xml.
    private void SaveXmlNode(XmlNode xNode, TreeStateNode node)
    { // Ignore misses.
      if (xNode == null || node == null)
        return;
      // Save the owner document.
      XmlDocument xDoc = xNode.OwnerDocument;
      SaveXmlAttributes(xNode, node);
      foreach (TreeStateNode child in node.Children)
      { // Create xml child node.
        XmlNode xChild = xDoc.CreateElement(TREE_STATE_NODE_TAG);
        xNode.AppendChild(xChild);
        SaveXmlNode(xChild, child);
      }
    }
    // Create and add the attributes to the given xNode.
    private void SaveXmlAttributes(XmlNode xNode, TreeStateNode node)
    { // Save the owner document.
      XmlDocument xDoc = xNode.OwnerDocument;
      XmlAttribute name = xDoc.CreateAttribute(NAME_TAG);
      name.Value = node.Text;
      xNode.Attributes.Append(name);
      XmlAttribute expanded = xDoc.CreateAttribute(EXPANDED_TAG);
      expanded.Value = node.Expanded.ToString();
      xNode.Attributes.Append(expanded);
    }

    #endregion Operations

    #region Properties
    public List<TreeStateNode> CurrentTreeState
    {
      // Returns the live list, so changes made by the caller alter the stored state.
      get { return m_Nodes; }
    }
    // Query for set state.
    public bool HasState
    {
      get { return m_Nodes.Count > 0; }
    }

    #endregion Properties
  }
}
