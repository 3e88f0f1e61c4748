namespace Talvania
{
	partial class TalvaniaMainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TalvaniaMainForm));
            this.m_MainFrameMenuStrip = new System.Windows.Forms.MenuStrip();
            this.m_ToolMenu_Project = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
            this.открытьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.выйтиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_DevSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemCompareParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemUploadAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemDownloadAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ReadOpenedTabsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WriteOpenedTabsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ReadCurrentTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WriteCurrentTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ToolStripMenuItem_Tools = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_Comm = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_ToolStripButtonNew = new System.Windows.Forms.ToolStripButton();
            this.m_ToolStripButtonOpen = new System.Windows.Forms.ToolStripButton();
            this.m_ToolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.m_ToolStripButtonUpLoad = new System.Windows.Forms.ToolStripButton();
            this.m_ToolStripButtonDownLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.m_mainFrameClientArea = new Talvania.MainFrameClientArea();
            this.m_MainFrameMenuStrip.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_MainFrameMenuStrip
            // 
            this.m_MainFrameMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ToolMenu_Project,
            this.m_DevSetToolStripMenuItem,
            this.m_ToolStripMenuItem_Tools,
            this.AboutToolStripMenuItem});
            this.m_MainFrameMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.m_MainFrameMenuStrip.Name = "m_MainFrameMenuStrip";
            this.m_MainFrameMenuStrip.Size = new System.Drawing.Size(1163, 24);
            this.m_MainFrameMenuStrip.TabIndex = 1;
            // 
            // m_ToolMenu_Project
            // 
            this.m_ToolMenu_Project.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemNew,
            this.открытьToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.выйтиToolStripMenuItem});
            this.m_ToolMenu_Project.Name = "m_ToolMenu_Project";
            this.m_ToolMenu_Project.Size = new System.Drawing.Size(93, 20);
            this.m_ToolMenu_Project.Text = "Файл уставок";
            // 
            // ToolStripMenuItemNew
            // 
            this.ToolStripMenuItemNew.Name = "ToolStripMenuItemNew";
            this.ToolStripMenuItemNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.ToolStripMenuItemNew.Size = new System.Drawing.Size(172, 22);
            this.ToolStripMenuItemNew.Text = "Новый";
            this.ToolStripMenuItemNew.Click += new System.EventHandler(this.ToolStripMenuItemNew_Click);
            // 
            // открытьToolStripMenuItem
            // 
            this.открытьToolStripMenuItem.Name = "открытьToolStripMenuItem";
            this.открытьToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.открытьToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.открытьToolStripMenuItem.Text = "Открыть";
            this.открытьToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.saveToolStripMenuItem.Text = "Сохранить";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // выйтиToolStripMenuItem
            // 
            this.выйтиToolStripMenuItem.Name = "выйтиToolStripMenuItem";
            this.выйтиToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Q)));
            this.выйтиToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.выйтиToolStripMenuItem.Text = "Выйти";
            this.выйтиToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItem_Click);
            // 
            // m_DevSetToolStripMenuItem
            // 
            this.m_DevSetToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemCompareParameters,
            this.ToolStripMenuItemUploadAll,
            this.ToolStripMenuItemDownloadAll,
            this.ReadOpenedTabsToolStripMenuItem,
            this.WriteOpenedTabsToolStripMenuItem,
            this.ReadCurrentTabToolStripMenuItem,
            this.WriteCurrentTabToolStripMenuItem});
            this.m_DevSetToolStripMenuItem.Name = "m_DevSetToolStripMenuItem";
            this.m_DevSetToolStripMenuItem.Size = new System.Drawing.Size(126, 20);
            this.m_DevSetToolStripMenuItem.Text = "Уставки устройства";
            // 
            // ToolStripMenuItemCompareParameters
            // 
            this.ToolStripMenuItemCompareParameters.Enabled = false;
            this.ToolStripMenuItemCompareParameters.Name = "ToolStripMenuItemCompareParameters";
            this.ToolStripMenuItemCompareParameters.Size = new System.Drawing.Size(268, 22);
            this.ToolStripMenuItemCompareParameters.Text = "Сравнить уставки";
            this.ToolStripMenuItemCompareParameters.Click += new System.EventHandler(this.ToolStripMenuItemCompareParameters_Click);
            // 
            // ToolStripMenuItemUploadAll
            // 
            this.ToolStripMenuItemUploadAll.Enabled = false;
            this.ToolStripMenuItemUploadAll.Name = "ToolStripMenuItemUploadAll";
            this.ToolStripMenuItemUploadAll.Size = new System.Drawing.Size(268, 22);
            this.ToolStripMenuItemUploadAll.Text = "Скачать все уставки из устройства";
            this.ToolStripMenuItemUploadAll.Click += new System.EventHandler(this.UploadAllToolStripMenuItem_Click);
            // 
            // ToolStripMenuItemDownloadAll
            // 
            this.ToolStripMenuItemDownloadAll.Enabled = false;
            this.ToolStripMenuItemDownloadAll.Name = "ToolStripMenuItemDownloadAll";
            this.ToolStripMenuItemDownloadAll.Size = new System.Drawing.Size(268, 22);
            this.ToolStripMenuItemDownloadAll.Text = "Загрузить все уставки в устройство";
            this.ToolStripMenuItemDownloadAll.Click += new System.EventHandler(this.DownloadAllToolStripMenuItem_Click);
            // 
            // ReadOpenedTabsToolStripMenuItem
            // 
            this.ReadOpenedTabsToolStripMenuItem.Enabled = false;
            this.ReadOpenedTabsToolStripMenuItem.Name = "ReadOpenedTabsToolStripMenuItem";
            this.ReadOpenedTabsToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.ReadOpenedTabsToolStripMenuItem.Text = "Скачать открытые вкладки";
            this.ReadOpenedTabsToolStripMenuItem.Click += new System.EventHandler(this.ReadOpenedTabsToolStripMenuItem_Click);
            // 
            // WriteOpenedTabsToolStripMenuItem
            // 
            this.WriteOpenedTabsToolStripMenuItem.Enabled = false;
            this.WriteOpenedTabsToolStripMenuItem.Name = "WriteOpenedTabsToolStripMenuItem";
            this.WriteOpenedTabsToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.WriteOpenedTabsToolStripMenuItem.Text = "Загрузить открытые вкладки";
            this.WriteOpenedTabsToolStripMenuItem.Click += new System.EventHandler(this.WriteOpenedTabsToolStripMenuItem_Click);
            // 
            // ReadCurrentTabToolStripMenuItem
            // 
            this.ReadCurrentTabToolStripMenuItem.Enabled = false;
            this.ReadCurrentTabToolStripMenuItem.Name = "ReadCurrentTabToolStripMenuItem";
            this.ReadCurrentTabToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.ReadCurrentTabToolStripMenuItem.Text = "Скачать текущую вкладку";
            this.ReadCurrentTabToolStripMenuItem.Click += new System.EventHandler(this.ReadCurrentTabToolStripMenuItem_Click);
            // 
            // WriteCurrentTabToolStripMenuItem
            // 
            this.WriteCurrentTabToolStripMenuItem.Enabled = false;
            this.WriteCurrentTabToolStripMenuItem.Name = "WriteCurrentTabToolStripMenuItem";
            this.WriteCurrentTabToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.WriteCurrentTabToolStripMenuItem.Text = "Загрузить текущую вкладку";
            this.WriteCurrentTabToolStripMenuItem.Click += new System.EventHandler(this.WriteCurrentTabToolStripMenuItem_Click);
            // 
            // m_ToolStripMenuItem_Tools
            // 
            this.m_ToolStripMenuItem_Tools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_Comm});
            this.m_ToolStripMenuItem_Tools.Name = "m_ToolStripMenuItem_Tools";
            this.m_ToolStripMenuItem_Tools.Size = new System.Drawing.Size(95, 20);
            this.m_ToolStripMenuItem_Tools.Text = "Инструменты";
            // 
            // ToolStripMenuItem_Comm
            // 
            this.ToolStripMenuItem_Comm.Name = "ToolStripMenuItem_Comm";
            this.ToolStripMenuItem_Comm.Size = new System.Drawing.Size(105, 22);
            this.ToolStripMenuItem_Comm.Text = "Связь";
            this.ToolStripMenuItem_Comm.Click += new System.EventHandler(this.ToolStripMenuItem_Comm_Click);
            // 
            // AboutToolStripMenuItem
            // 
            this.AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            this.AboutToolStripMenuItem.Size = new System.Drawing.Size(94, 20);
            this.AboutToolStripMenuItem.Text = "О программе";
            this.AboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ToolStripButtonNew,
            this.m_ToolStripButtonOpen,
            this.m_ToolStripButtonSave,
            this.toolStripSeparator1,
            this.toolStripSeparator2,
            this.m_ToolStripButtonUpLoad,
            this.m_ToolStripButtonDownLoad,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1163, 25);
            this.toolStrip1.TabIndex = 7;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // m_ToolStripButtonNew
            // 
            this.m_ToolStripButtonNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ToolStripButtonNew.Image = global::Talvania.Properties.Resources.ToolStripNewButtonIcon;
            this.m_ToolStripButtonNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ToolStripButtonNew.Name = "m_ToolStripButtonNew";
            this.m_ToolStripButtonNew.Size = new System.Drawing.Size(23, 22);
            this.m_ToolStripButtonNew.Text = "Новый";
            this.m_ToolStripButtonNew.Click += new System.EventHandler(this.m_ToolStripButtonNew_Click);
            // 
            // m_ToolStripButtonOpen
            // 
            this.m_ToolStripButtonOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ToolStripButtonOpen.Image = global::Talvania.Properties.Resources.ToolStripOpenButtonIcon;
            this.m_ToolStripButtonOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ToolStripButtonOpen.Name = "m_ToolStripButtonOpen";
            this.m_ToolStripButtonOpen.Size = new System.Drawing.Size(23, 22);
            this.m_ToolStripButtonOpen.Text = "Открыть";
            this.m_ToolStripButtonOpen.Click += new System.EventHandler(this.m_ToolStripButtonOpen_Click);
            // 
            // m_ToolStripButtonSave
            // 
            this.m_ToolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ToolStripButtonSave.Image = global::Talvania.Properties.Resources.ToolStripSaveButtonIcon;
            this.m_ToolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ToolStripButtonSave.Name = "m_ToolStripButtonSave";
            this.m_ToolStripButtonSave.Size = new System.Drawing.Size(23, 22);
            this.m_ToolStripButtonSave.Text = "Сохранить";
            this.m_ToolStripButtonSave.Click += new System.EventHandler(this.m_ToolStripButtonSave_Click);
            // 
            // m_ToolStripButtonUpLoad
            // 
            this.m_ToolStripButtonUpLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ToolStripButtonUpLoad.Enabled = false;
            this.m_ToolStripButtonUpLoad.Image = global::Talvania.Properties.Resources.ToolStripUpLoadButtonIcon;
            this.m_ToolStripButtonUpLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ToolStripButtonUpLoad.Name = "m_ToolStripButtonUpLoad";
            this.m_ToolStripButtonUpLoad.Size = new System.Drawing.Size(23, 22);
            this.m_ToolStripButtonUpLoad.Text = "Прочитать вкладку из устройста";
            this.m_ToolStripButtonUpLoad.Click += new System.EventHandler(this.ToolStripButtonUpLoad_Click);
            // 
            // m_ToolStripButtonDownLoad
            // 
            this.m_ToolStripButtonDownLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ToolStripButtonDownLoad.Enabled = false;
            this.m_ToolStripButtonDownLoad.Image = global::Talvania.Properties.Resources.ToolStripDownLoadButtonIcon;
            this.m_ToolStripButtonDownLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ToolStripButtonDownLoad.Name = "m_ToolStripButtonDownLoad";
            this.m_ToolStripButtonDownLoad.Size = new System.Drawing.Size(23, 22);
            this.m_ToolStripButtonDownLoad.Text = "Записать вкладку в устройство";
            this.m_ToolStripButtonDownLoad.Click += new System.EventHandler(this.m_ToolStripButtonDownLoad_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::Talvania.Properties.Resources.ToolBoxCloseButtonImage;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "Закрыть вкладку";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButtonClosePage_Click);
            // 
            // m_mainFrameClientArea
            // 
            this.m_mainFrameClientArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainFrameClientArea.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_mainFrameClientArea.Location = new System.Drawing.Point(0, 49);
            this.m_mainFrameClientArea.Name = "m_mainFrameClientArea";
            this.m_mainFrameClientArea.Size = new System.Drawing.Size(1163, 482);
            this.m_mainFrameClientArea.TabIndex = 8;
            this.m_mainFrameClientArea.Load += new System.EventHandler(this.m_mainFrameClientArea_Load);
            // 
            // TalvaniaMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1163, 531);
            this.Controls.Add(this.m_mainFrameClientArea);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.m_MainFrameMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.m_MainFrameMenuStrip;
            this.Name = "TalvaniaMainForm";
            this.Text = "Vector Config 1.01";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.m_MainForm_FormClosing);
            this.Load += new System.EventHandler(this.TalvaniaMainForm_Load);
            this.m_MainFrameMenuStrip.ResumeLayout(false);
            this.m_MainFrameMenuStrip.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private System.Windows.Forms.MenuStrip m_MainFrameMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem m_ToolMenu_Project;
		private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemNew;
		private System.Windows.Forms.ToolStripMenuItem открытьToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem выйтиToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_ToolStripMenuItem_Tools;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton m_ToolStripButtonNew;
		private System.Windows.Forms.ToolStripButton m_ToolStripButtonOpen;
		private System.Windows.Forms.ToolStripButton m_ToolStripButtonSave;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton m_ToolStripButtonUpLoad;
		private System.Windows.Forms.ToolStripButton m_ToolStripButtonDownLoad;
        private MainFrameClientArea m_mainFrameClientArea;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_Comm;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemUploadAll;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemDownloadAll;
		private System.Windows.Forms.ToolStripMenuItem AboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_DevSetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemCompareParameters;
        private System.Windows.Forms.ToolStripMenuItem ReadOpenedTabsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WriteOpenedTabsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ReadCurrentTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WriteCurrentTabToolStripMenuItem;
	}
}
