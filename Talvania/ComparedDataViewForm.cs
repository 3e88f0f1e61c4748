/*
 * Hosts a scrollable, fixed-size tool window into which callers stack compared-data views; each
 * added view is docked to the top of one panel that fills the form, and the number of views added
 * is what tells whether any settings differ.
 */
namespace Talvania
{
    using System.Windows.Forms;
    using System.Drawing;
    using ModbusCoreNS;

    // Shows the settings that differ between a file and the device.
    public class ComparedDataViewForm : Form
    {
        private Panel m_PanelContainer;
        private System.ComponentModel.IContainer components = null;

        public ComparedDataViewForm()
        {
            InitializeComponent();
        }

        public void AddComparedDataTableView(ComparedDataViewControl ComparedDataTableView)
        {
            ComparedDataTableView.Dock = DockStyle.Top;
            m_PanelContainer.Controls.Add(ComparedDataTableView);
        }

        /// <summary>
        /// This is true when at least one view has been added; the contents of the views are not
        /// inspected.
        /// </summary>
        public bool ParametersDiffer()
        {
            if (m_PanelContainer.Controls.Count > 0) return true;
            else return false;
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
            m_PanelContainer = new Panel();
            this.SuspendLayout();
            //
            // m_PanelContainer
            //
            m_PanelContainer.AutoScroll = true;
            m_PanelContainer.Dock = DockStyle.Fill;
            m_PanelContainer.Location = new Point(0, 0);
            m_PanelContainer.Name = "m_PanelContainer";
            m_PanelContainer.Size = new Size(894, 516);
            m_PanelContainer.TabIndex = 0;
            //
            // ComparedDataViewForm
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(894, 516);
            this.Controls.Add(m_PanelContainer);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ComparedDataViewForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Сравнение уставок из файла и устройства";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
