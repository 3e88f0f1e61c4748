/*
 * Builds a tree view from an XML device model whose elements carry nodeType, nodeID and legenda
 * attributes, and turns double clicks on tree nodes into UserInterfaceEventArgs actions.
 * DeployDeviceDataModel must run first: it rebuilds the tree and fills a sorted list that maps
 * each nodeID to its XmlNode. The double-click handler later looks nodes up in that list by the
 * tree node's Name. Only elements whose nodeType is root or page become tree nodes, and their
 * display text drops a trailing set-group suffix while Name keeps the full nodeID.
 */
namespace Talvania
{
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Drawing;

//---------------------------------------------------------------[ToolBox Panel]
// Shows the IED's device model as a tree.
// Double clicking a tree node raises an event
// with the action bound to the node's type.
//---------------------------------------------------------------[ToolBox Panel]
    public class ToolBoxPanel : UserControl
    {
        /// <summary>
        /// Holds the last document passed to DeployDeviceDataModel and stays an empty document
        /// until then.
        /// </summary>
        XmlDocument m_DDBModel;

        /// <summary>
        /// Keys are nodeID strings, so SortedList.Add throws ArgumentException if two deployed
        /// elements share a nodeID. Apart from the top node, the values come from per-level copies
        /// of the model rather than from m_DDBModel itself.
        /// </summary>
        SortedList m_DataBaseNodeMenuNameLinker;//binding the name of the node to the xml element data

        private Label m_ToolBoxHeaderLabel;
        private Button m_ToolBoxCloseButton;
        private Panel m_ToolBoxHeaderPanel;
        private TreeView m_ToolBoxTreeView;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Raised only from the double-click handler, and only while a subscriber is attached.
        /// </summary>
        public event TreeViewNodeDoubleClickEventHandler TreeViewNodeDoubleClicked;

        public delegate void TreeViewNodeDoubleClickEventHandler(object sender, UserInterfaceEventArgs arg);
        //--------------------------------------
        //the ToolBox Panel constructor.
        //--------------------------------------
        public ToolBoxPanel()
        {
            InitializeComponent();
            //create a shallow document to be filled on update of the DDB.
            m_DDBModel = new XmlDocument();
            m_DataBaseNodeMenuNameLinker = new SortedList();
        }

        private void ToolBoxCloseButton_Click(object sender, System.EventArgs e)
        {
            this.Visible = false;
        } 

        /// <summary>
        /// This method deployes the menu options returned from the opening of the DDB.
        /// </summary>
        /// <param name="ddbDocument">The root node returned with the openening of the DDB. All info is
        /// organized under this node.
        /// </param>
        public void DeployDeviceDataModel(XmlDocument ddbDocument)
        {
            //clear the treeview the MenuNameLinker
            m_ToolBoxTreeView.Nodes.Clear();
            // Clearing both keeps the tree and the lookup list in step; if the list were not
            // cleared, deploying the same model again would throw on duplicate keys.
            m_DataBaseNodeMenuNameLinker.Clear();
            m_DDBModel = ddbDocument;

            // Only the document's first child is examined; if it is not a root node, nothing is
            // shown and both the tree and the list stay empty.
            if (m_DDBModel.FirstChild.Attributes["nodeType"].Value == "root")
            {
                //-------------------core interface deployment code--------------
                //add the root node to the windows form's tree view as deviceModel renamed

                string NodeId = m_DDBModel.FirstChild.Attributes["nodeID"].Value;
                // For example, nodeID "Уставки гр2" is shown as "Уставки" but is kept as the
                // node's Name, so later lookups use the full id.
                string NodeText = RemoveSetGrIndicator(NodeId);
                TreeNode nodeDeviceModel = new TreeNode(NodeText);
                nodeDeviceModel.Name = NodeId;
                //make a copy of the document to bind to the tree node.
                XmlDocument innerDocument = new XmlDocument();
                //the OuterXml property returns the root node and all of its children.
                innerDocument.LoadXml(m_DDBModel.FirstChild.OuterXml);
                //---------------------------
                DeployXmlInToTree(innerDocument, nodeDeviceModel);
                //---------------------------
                nodeDeviceModel.ToolTipText = m_DDBModel.FirstChild.Attributes["legenda"].Value;
                m_ToolBoxTreeView.Nodes.Add(nodeDeviceModel);
                //add into the list for menu functionality binding
                m_DataBaseNodeMenuNameLinker.Add(NodeId, m_DDBModel.FirstChild);
            }
        }

        /// <summary>
        /// Walks the children of the document's top element. Each root or page child is copied into
        /// its own XmlDocument, and the method recurses on that copy, so at every level FirstChild
        /// is the element being expanded. A child is attached to its parent only after its own
        /// subtree is built, and children of any other nodeType get no tree node and no list entry.
        /// </summary>
        private void DeployXmlInToTree(XmlDocument innerXmlDoc, TreeNode parentTreeNode)
        {
            for (int i = 0; i < innerXmlDoc.FirstChild.ChildNodes.Count; i++)
            {
                // The non-short-circuit | evaluates both comparisons but gives the same result as
                // ||.
                if (innerXmlDoc.FirstChild.ChildNodes[i].Attributes["nodeType"].Value == "root" | 
                    innerXmlDoc.FirstChild.ChildNodes[i].Attributes["nodeType"].Value == "page")
                {
                    string NodeId = innerXmlDoc.FirstChild.ChildNodes[i].Attributes["nodeID"].Value;
                    string NodeText = RemoveSetGrIndicator(NodeId);
                    TreeNode node = new TreeNode(NodeText);
                    node.Name = NodeId;
                    //make a copy of the document to bind to the tree node.
                    XmlDocument document = new XmlDocument();
                    // OuterXml includes the child and all of its descendants, so the copy's
                    // FirstChild is this child element.
                    document.LoadXml(innerXmlDoc.FirstChild.ChildNodes[i].OuterXml);
                    //---------------------------
                    DeployXmlInToTree(document, node);
                    //---------------------------
                    node.ToolTipText = innerXmlDoc.FirstChild.ChildNodes[i].Attributes["legenda"].Value;
                    //---------------------------
                    parentTreeNode.Nodes.Add(node);
                    //---------------------------
                    m_DataBaseNodeMenuNameLinker.Add(innerXmlDoc.FirstChild.ChildNodes[i].Attributes["nodeID"].Value,
                        innerXmlDoc.FirstChild.ChildNodes[i]);
                }
            }
        }
        /// <summary>
        /// Strips a trailing " гр" followed by one digit. It requires a length of at least 4 and a
        /// digit as the last character, then compares the three characters before that digit with "
        /// гр". "Уставки гр2" becomes "Уставки", while "гр2" (too short), "А гр" (no final digit)
        /// and "X гр12" (only one final digit is allowed) come back unchanged. The string " гр1"
        /// itself becomes empty.
        /// </summary>
        private string RemoveSetGrIndicator(string Str)
        {
            if (Str.Length >= (" гр1").Length)
            {
                if (char.IsDigit(Str[Str.Length - 1]))
                {
                    bool bInString = true;
                    for (int i = 0; i <= (" гр1").Length - 2; i++)
                    {
                        if (Str[Str.Length - (" гр1").Length + i] != (" гр1")[i])
                        {
                            bInString = false;
                            break;
                        }
                    }
                    if (bInString) return Str.Substring(0, Str.Length - (" гр1").Length);
                }
            }
            return Str;
        }
        private void ToolBoxTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The tree node's Name is the full nodeID, which is the same key DeployDeviceDataModel
            // used when filling the list.
            XmlNode node = (XmlNode)m_DataBaseNodeMenuNameLinker[e.Node.Name];
            // A nodeType other than these three, or an actionElement with any other nodeID, raises
            // no event.
            switch (node.Attributes["nodeType"].Value)
            {
                case ("root"):
                    RaiseTreeViewNodeDoubleClicked(e.Node, UserInterfaceEventArgs.Action.RegisterCurrentMenuRoot);
                    break;
                case ("page"):
                    RaiseTreeViewNodeDoubleClicked(e.Node, UserInterfaceEventArgs.Action.DeployNodePage);
                    break;
                case ("actionElement"):
                    if (node.Attributes["nodeID"].Value == "Регистратор")
                        RaiseTreeViewNodeDoubleClicked(e.Node, UserInterfaceEventArgs.Action.ShowRecoderDialog);
                    break;
            }
        }

        /// <summary>
        /// The event carries the tree node's Name, which is the full nodeID including any set-group
        /// suffix, not the displayed text.
        /// </summary>
        private void RaiseTreeViewNodeDoubleClicked(TreeNode treeNode, UserInterfaceEventArgs.Action action)
        {
            // The null check skips raising when there are no subscribers, because invoking a null
            // delegate throws.
            if (TreeViewNodeDoubleClicked != null)
                TreeViewNodeDoubleClicked(this, new UserInterfaceEventArgs(treeNode.Name, action));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_ToolBoxHeaderLabel = new Label();
            m_ToolBoxCloseButton = new Button();
            m_ToolBoxHeaderPanel = new Panel();
            m_ToolBoxTreeView = new TreeView();
            m_ToolBoxHeaderPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // m_ToolBoxHeaderLabel
            //
            m_ToolBoxHeaderLabel.AutoSize = true;
            m_ToolBoxHeaderLabel.BackColor = Color.Transparent;
            m_ToolBoxHeaderLabel.Location = new Point(3, 0);
            m_ToolBoxHeaderLabel.Name = "m_ToolBoxHeaderLabel";
            m_ToolBoxHeaderLabel.Size = new Size(105, 13);
            m_ToolBoxHeaderLabel.TabIndex = 1;
            m_ToolBoxHeaderLabel.Text = "Панель устройства";
            //
            // m_ToolBoxCloseButton
            //
            m_ToolBoxCloseButton.BackgroundImage = Talvania.Properties.Resources.ToolBoxCloseButtonImage;
            m_ToolBoxCloseButton.Dock = DockStyle.Right;
            m_ToolBoxCloseButton.Location = new Point(226, 0);
            m_ToolBoxCloseButton.Name = "m_ToolBoxCloseButton";
            m_ToolBoxCloseButton.Size = new Size(15, 15);
            m_ToolBoxCloseButton.TabIndex = 1;
            m_ToolBoxCloseButton.UseVisualStyleBackColor = true;
            m_ToolBoxCloseButton.Click += new System.EventHandler(ToolBoxCloseButton_Click);
            //
            // m_ToolBoxHeaderPanel
            //
            m_ToolBoxHeaderPanel.BackColor = SystemColors.AppWorkspace;
            m_ToolBoxHeaderPanel.Controls.Add(m_ToolBoxCloseButton);
            m_ToolBoxHeaderPanel.Controls.Add(m_ToolBoxHeaderLabel);
            m_ToolBoxHeaderPanel.Dock = DockStyle.Top;
            m_ToolBoxHeaderPanel.Location = new Point(0, 0);
            m_ToolBoxHeaderPanel.Name = "m_ToolBoxHeaderPanel";
            m_ToolBoxHeaderPanel.Size = new Size(241, 15);
            m_ToolBoxHeaderPanel.TabIndex = 0;
            //
            // m_ToolBoxTreeView
            //
            m_ToolBoxTreeView.Dock = DockStyle.Fill;
            m_ToolBoxTreeView.HideSelection = false;
            m_ToolBoxTreeView.HotTracking = true;
            m_ToolBoxTreeView.ItemHeight = 20;
            m_ToolBoxTreeView.Location = new Point(0, 15);
            m_ToolBoxTreeView.Name = "m_ToolBoxTreeView";
            m_ToolBoxTreeView.ShowNodeToolTips = true;
            m_ToolBoxTreeView.Size = new Size(241, 506);
            m_ToolBoxTreeView.TabIndex = 1;
            m_ToolBoxTreeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(ToolBoxTreeView_NodeMouseDoubleClick);
            //
            // ToolBoxPanel
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.None;
            this.Controls.Add(m_ToolBoxTreeView);
            this.Controls.Add(m_ToolBoxHeaderPanel);
            this.Name = "ToolBoxPanel";
            this.Size = new Size(241, 521);
            m_ToolBoxHeaderPanel.ResumeLayout(false);
            m_ToolBoxHeaderPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
