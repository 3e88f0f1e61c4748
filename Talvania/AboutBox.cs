/*
 * Shows a fixed-size, screen-centred about window. The constructor builds its controls through
 * InitalizeComponent, fills four labels inside a right-docked group box with the supplied product,
 * version, company and support strings, and lists the change lines in a read-only scrolling text
 * box. The window title is set to the product name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talvania
{
    class AboutBox : Form
    {
        private GroupBox gbox;
        private Label lProductName;
        private Label lVersion;
        private Label lCompanyName;
        private Label lSupportEmail;
        private Label lTrademark;
        private TextBox tChanges;

        /// <summary>
        /// Controls must exist before their Text is set, so InitalizeComponent runs first. Each
        /// entry of _Changes becomes its own line ending in CRLF. An empty array leaves the box
        /// empty, and a null array throws at the foreach.
        /// </summary>
        public AboutBox(string _ProductName, string _Version, string _CompanyName, string _SupportEmail, string[] _Changes)
    {
            InitalizeComponent();
            
            this.Text = _ProductName;
            lProductName.Text = string.Format("Программа: {0}", _ProductName);
            lVersion.Text = string.Format("Версия: {0}", _Version);
            lCompanyName.Text = string.Format("Компания: {0}", _CompanyName);
            lSupportEmail.Text = string.Format("Техническая поддержка: {0}", _SupportEmail);
            foreach (string str in _Changes)
                tChanges.AppendText(str + "\r\n");
        }

        /// <summary>
        /// Labels are stacked 25 pixels apart from y = 25 inside the group box, and the change box
        /// is docked to the group box's bottom at 150 pixels high. The group box is 275 wide and
        /// docked right in a client area that is also 275 wide, so it fills the whole width.
        /// </summary>
        private void InitalizeComponent()
        {
            lProductName = new Label();
            lVersion = new Label();
            lCompanyName = new Label();
            lSupportEmail = new Label();
            lTrademark = new Label();
            gbox = new GroupBox();
            tChanges = new TextBox();

            // Layout is suspended while controls are created and added, then resumed without
            // forcing an immediate layout pass.
            this.SuspendLayout();

            StartPosition = FormStartPosition.CenterScreen;

            FormBorderStyle = FormBorderStyle.FixedToolWindow;

            lProductName.AutoSize = true;
            lProductName.Location = new Point(10, 25);
            gbox.Controls.Add(lProductName);

            lVersion.AutoSize = true;
            lVersion.Location = new Point(10, 50);
            gbox.Controls.Add(lVersion);

            lCompanyName.AutoSize = true;
            lCompanyName.Location = new Point(10, 75);
            gbox.Controls.Add(lCompanyName);

            lSupportEmail.AutoSize = true;
            lSupportEmail.Location = new Point(10, 100);
            gbox.Controls.Add(lSupportEmail);

            tChanges.ReadOnly = true;
            tChanges.BackColor = Color.White;
            tChanges.Multiline = true;
            tChanges.ScrollBars = ScrollBars.Vertical;
            tChanges.WordWrap = true;
            tChanges.Dock = DockStyle.Bottom;
            tChanges.Size = new Size(0, 150);
            gbox.Controls.Add(tChanges);

            gbox.Dock = DockStyle.Right;
            gbox.Size = new Size(275, 0);
            gbox.Text = "О программе";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(275, 300);
            this.Controls.Add(gbox);
            this.Name = "AboutBox";

            this.ResumeLayout(false);
        }

        private void AboutBox_Load(object sender, EventArgs e)
        {

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AboutBox
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "AboutBox";
            this.Load += new System.EventHandler(this.AboutBox_Load_1);
            this.ResumeLayout(false);

        }

        private void AboutBox_Load_1(object sender, EventArgs e)
        {

        }
    }
}
