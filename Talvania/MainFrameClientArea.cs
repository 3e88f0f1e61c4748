/*
 * Lays out the main window's client area from docked panels: thin strips at both edges, a toolbox
 * panel and a splitter on the left, and a tabbed work area that fills the rest. Clicking the
 * toolbox icon shows the toolbox again.
 */
namespace Talvania
{
using System.Windows.Forms;
using System.Drawing;

// This class holds the client area of the main frame:
// the tool strip panels on both sides, the toolbox panel and the tabbed work area.

    public class MainFrameClientArea : UserControl
    {
        private Panel m_LeftToolStripPanel;
        private Panel m_RightToolStripPanel;
        private Label m_ToolBoxIconLabel;
        private Panel m_SplitPanel;
        private Panel m_WorkAreaPanel;
        public ToolBoxPanel m_ToolBoxPanel;
        public TabbedWorkArea m_TabbedWorkArea;
        private System.ComponentModel.IContainer components = null;

        public MainFrameClientArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This only sets the toolbox visible; the toolbox's own close button is what hides it.
        /// </summary>
        private void m_ToolBoxIconLabel_Click(object sender, System.EventArgs e)
        {
            m_ToolBoxPanel.Visible = true;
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
            m_LeftToolStripPanel = new Panel();
            m_ToolBoxIconLabel = new Label();
            m_RightToolStripPanel = new Panel();
            m_SplitPanel = new Panel();
            m_WorkAreaPanel = new Panel();
            m_TabbedWorkArea = new TabbedWorkArea();
            m_ToolBoxPanel = new ToolBoxPanel();
            m_LeftToolStripPanel.SuspendLayout();
            m_WorkAreaPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // m_LeftToolStripPanel
            //
            m_LeftToolStripPanel.BackColor = SystemColors.ActiveBorder;
            m_LeftToolStripPanel.Controls.Add(m_ToolBoxIconLabel);
            m_LeftToolStripPanel.Dock = DockStyle.Left;
            m_LeftToolStripPanel.Location = new Point(0, 0);
            m_LeftToolStripPanel.Name = "m_LeftToolStripPanel";
            m_LeftToolStripPanel.Size = new Size(25, 556);
            m_LeftToolStripPanel.TabIndex = 0;
            //
            // m_ToolBoxIconLabel
            //
            m_ToolBoxIconLabel.Dock = DockStyle.Top;
            m_ToolBoxIconLabel.Image = Talvania.Properties.Resources.ToolBoxTabImage;
            m_ToolBoxIconLabel.Location = new Point(0, 0);
            m_ToolBoxIconLabel.Name = "m_ToolBoxIconLabel";
            m_ToolBoxIconLabel.Size = new Size(25, 209);
            m_ToolBoxIconLabel.TabIndex = 2;
            m_ToolBoxIconLabel.Click += new System.EventHandler(m_ToolBoxIconLabel_Click);
            //
            // m_RightToolStripPanel
            //
            m_RightToolStripPanel.BackColor = SystemColors.ActiveBorder;
            m_RightToolStripPanel.Dock = DockStyle.Right;
            m_RightToolStripPanel.Location = new Point(1060, 0);
            m_RightToolStripPanel.Name = "m_RightToolStripPanel";
            m_RightToolStripPanel.Size = new Size(25, 556);
            m_RightToolStripPanel.TabIndex = 1;
            //
            // m_SplitPanel
            //
            m_SplitPanel.Dock = DockStyle.Left;
            m_SplitPanel.Location = new Point(325, 0);
            m_SplitPanel.Name = "m_SplitPanel";
            m_SplitPanel.Size = new Size(5, 556);
            m_SplitPanel.TabIndex = 3;
            //
            // m_WorkAreaPanel
            //
            m_WorkAreaPanel.BackColor = SystemColors.Window;
            m_WorkAreaPanel.BorderStyle = BorderStyle.Fixed3D;
            m_WorkAreaPanel.Controls.Add(m_TabbedWorkArea);
            m_WorkAreaPanel.Dock = DockStyle.Fill;
            m_WorkAreaPanel.Location = new Point(330, 0);
            m_WorkAreaPanel.Name = "m_WorkAreaPanel";
            m_WorkAreaPanel.Size = new Size(730, 556);
            m_WorkAreaPanel.TabIndex = 4;
            //
            // m_TabbedWorkArea
            //
            m_TabbedWorkArea.Dock = DockStyle.Fill;
            m_TabbedWorkArea.Location = new Point(0, 0);
            m_TabbedWorkArea.Name = "m_TabbedWorkArea";
            m_TabbedWorkArea.Size = new Size(726, 552);
            m_TabbedWorkArea.TabIndex = 0;
            //
            // m_ToolBoxPanel
            //
            m_ToolBoxPanel.BackgroundImageLayout = ImageLayout.None;
            m_ToolBoxPanel.BorderStyle = BorderStyle.Fixed3D;
            m_ToolBoxPanel.Dock = DockStyle.Left;
            m_ToolBoxPanel.Location = new Point(25, 0);
            m_ToolBoxPanel.Name = "m_ToolBoxPanel";
            m_ToolBoxPanel.Size = new Size(300, 556);
            m_ToolBoxPanel.TabIndex = 2;
            //
            // MainFrameClientArea
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(m_WorkAreaPanel);
            this.Controls.Add(m_SplitPanel);
            this.Controls.Add(m_ToolBoxPanel);
            this.Controls.Add(m_RightToolStripPanel);
            this.Controls.Add(m_LeftToolStripPanel);
            this.Name = "MainFrameClientArea";
            this.Size = new Size(1085, 556);
            m_LeftToolStripPanel.ResumeLayout(false);
            m_WorkAreaPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
