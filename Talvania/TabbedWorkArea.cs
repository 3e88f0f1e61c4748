/*
 * Keeps a list of DataPageView pages: each page's panel is stacked in a fill area and its tab
 * label sits in a bottom strip. Activating a page brings its panel to the front and restyles the
 * tabs. Tabs are placed left to right from a shared x origin, each overlapping the previous one by
 * 1 px. When their total width exceeds the strip, a small scroll bar appears and the origin shifts
 * to keep the active tab in view. Pages are keyed by name, and PageActivated and AllPagesClosed
 * report changes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Talvania
{
	public class TabbedWorkArea: UserControl
	{

		public delegate void PageActivatedEventHandler(Object sender, UserInterfaceEventArgs args);
		public delegate void AllPagesClosedEventHAndler(Object sender, UserInterfaceEventArgs args);

		public event PageActivatedEventHandler PageActivated;
		public event AllPagesClosedEventHAndler AllPagesClosed;

		private System.ComponentModel.IContainer components = null;

		private List<DataPageView> m_DataPageList;
		private DataPageView m_CurrentDataPage;
		/// <summary>
		/// Left x of the first tab; lowering it below zero scrolls the tabs to the left.
		/// </summary>
		private int m_Tabs_X_Origin;
		/// <summary>
		/// Sum of (width - 1) over all tabs, updated only while the scroll bar is shown.
		/// </summary>
		private int m_TabsTotalLen;
		/// <summary>
		/// List index of the active page, found by the last AdjustTabsScrolling.
		/// </summary>
		private int m_ActPageInd;
		/// <summary>
		/// Previous scroll bar value; comparing against it tells the scroll direction.
		/// </summary>
		private int m_OldScrVal;

		private Panel m_TabStripPanel;
		private HScrollBar m_TabScrollBar;
		private Panel m_DataPagePanel;

		public DataPageView CurrentDataPage
		{
			get { return m_CurrentDataPage; }
		}

		public List<DataPageView> OpenDataList
		{
			get { return m_DataPageList; }
		}

		public TabbedWorkArea ()
		{
			// The list exists before InitializeComponent, because layout scaling can raise the
			// strip's Resize handler, which reads it.
			m_DataPageList = new List<DataPageView> ();
			InitializeComponent ();
			m_Tabs_X_Origin = 0;
		}

		/// <summary>
		/// A page with the same key is only activated: its table is kept and the AutoUpdate and
		/// SigDB arguments are ignored.
		/// </summary>
		public void CreateDataPage(string dataPageKey, System.Data.DataTable PageData, bool AutoUpdate, DDBInterface.FlexLogicSigDB SigDB)
		{
			for (int i = 0; i < m_DataPageList.Count; i++)
			{
				if (m_DataPageList[i].DataPageName == dataPageKey)
				{
					SetDataPageActive(m_DataPageList[i]);
					return;
				}
			}
			DataPageView RetView = new DataPageView(dataPageKey);
			// The signal DB is set before PageDataTable, whose setter resolves LogicSig names
			// through it; the table is assigned last, after the page is listed and active.
			RetView.m_SignalDB = SigDB;
			RetView.AutoUpdate = AutoUpdate;
			m_DataPageList.Add(RetView);
			m_TabStripPanel.Controls.Add(RetView.TabLabel);
			m_DataPagePanel.Controls.Add(RetView.DataPagePanel);
			SetDataPageActive(RetView);
			RetView.TabLabel.Click += new EventHandler(TabLabel_Click);
			RetView.PageDataTable = PageData;
		}

		public void CloseCurrentDataPage()
		{
			// Needs a current page. Afterwards the first remaining page is activated, not a
			// neighbour; with none left the scroll bar is hidden and AllPagesClosed is raised.
			m_DataPageList.Remove(m_CurrentDataPage);
			m_DataPagePanel.Controls.Remove(m_CurrentDataPage.DataPagePanel);
			m_TabStripPanel.Controls.Remove(m_CurrentDataPage.TabLabel);
			if (m_DataPageList.Count > 0)
				SetDataPageActive(m_DataPageList[0]);
			else
				RaiseAllPagesClosed();
		}

		public void CloseAllDataPages()
		{
			for (int i = m_DataPageList.Count; i > 0; i--)
			{
				m_DataPagePanel.Controls.Remove(m_DataPageList[i - 1].DataPagePanel);
				m_TabStripPanel.Controls.Remove(m_DataPageList[i - 1].TabLabel);
			}
			m_DataPageList.Clear();
			RaiseAllPagesClosed();
		}

		private void TabLabel_Click(object sender, EventArgs e)
		{
			// The label caption is the page name, so the lookup by text finds the clicked page.
			Label ClickedLabel = (Label)sender;
			DataPageView DataPage = GetDataPageByKey(ClickedLabel.Text);
			SetDataPageActive(DataPage);
		}

		public void SetDataPageActive(DataPageView dataPage)
		{
			// The old tab shrinks and the new one widens before AdjustTabsScrolling measures the
			// widths.
			if (m_CurrentDataPage != null)
				m_CurrentDataPage.IsActive = false;
			m_CurrentDataPage = dataPage;
			m_CurrentDataPage.IsActive = true;
			AdjustTabsScrolling(dataPage);
			// Index 0 is the front of the z-order, so this page's Fill-docked panel covers the
			// others.
			m_DataPagePanel.Controls.SetChildIndex(m_CurrentDataPage.DataPagePanel, 0);
			ArrangePageLabels();
			if (PageActivated != null)
			{
				PageActivated(this, new UserInterfaceEventArgs(m_CurrentDataPage.DataPageName));
			}
		}

		private void ArrangePageLabels()
		{
			// Needs at least one page. Example: origin 0 and widths 130, 140, 130 give X positions
			// 0, 129 and 268.
			m_DataPageList[0].TabLabel.Location = new System.Drawing.Point(m_Tabs_X_Origin, 0);
			for (int i = 1; i < m_DataPageList.Count; i++)
			{
				m_DataPageList[i].TabLabel.Location = new System.Drawing.Point(m_DataPageList[i - 1].TabLabel.Location.X + m_DataPageList[i - 1].TabLabel.Width - 1, 0);
			}
		}

		private void AdjustTabsScrolling(DataPageView dataPage)
		{
			// Example: strip 400 and scroll bar 32 give a window of 368. With four tabs of 130
			// then an active last tab of 140, the total is 655 and the active position 516. From
			// origin 0 its right edge 656 passes 368, so the origin becomes 368 - 656 = -288.
			int PageLabelPos = 0;
			int ActPageLabelPos = 0;
			for (int i = 0; i < m_DataPageList.Count; i++)
			{
				if (dataPage == m_DataPageList[i])
				{
					ActPageLabelPos = PageLabelPos;
					m_ActPageInd = i;
				}
				PageLabelPos = PageLabelPos + m_DataPageList[i].TabLabel.Width - 1;
			}

			if (PageLabelPos <= m_TabStripPanel.Width)
			{
				m_TabScrollBar.Visible = false;
				m_Tabs_X_Origin = 0;
			}
			else
			{
				m_TabScrollBar.Visible = true;
				m_TabsTotalLen = PageLabelPos;
				// TabsWinOrigin is taken from the origin before the clamp below, so the visibility
				// checks use the previous scroll position.
				int TabsWinOrigin = -m_Tabs_X_Origin;
				int TabsWinWidth = m_TabStripPanel.Width - m_TabScrollBar.Width;
				// Pulls the tabs right if their end would leave empty space inside the window.
				if (TabsWinWidth - m_Tabs_X_Origin > m_TabsTotalLen)
					m_Tabs_X_Origin = -(m_TabsTotalLen - TabsWinWidth);
				// A tab left of the window is aligned to its left edge, then moved right by a
				// quarter of the first tab's width so part of the previous tab shows; the first
				// tab gets no margin.
				if (ActPageLabelPos < TabsWinOrigin)
				{
					m_Tabs_X_Origin = -ActPageLabelPos;
					if (m_ActPageInd > 0)
						m_Tabs_X_Origin = m_Tabs_X_Origin + m_DataPageList[0].TabLabel.Width / 4;
				}
				else
				{
					if (ActPageLabelPos + m_DataPageList[m_ActPageInd].TabLabel.Width > TabsWinOrigin + TabsWinWidth)
					{
						int LastVisPage = ActPageLabelPos + m_DataPageList[m_ActPageInd].TabLabel.Width + m_DataPageList[0].TabLabel.Width / 4;
						// The quarter-width margin shows part of the next tab; the last tab has
						// none, so its right edge meets the window edge.
						if (m_ActPageInd == m_DataPageList.Count - 1)
							LastVisPage = LastVisPage - m_DataPageList[0].TabLabel.Width / 4;
						m_Tabs_X_Origin = TabsWinWidth - LastVisPage;
					}
				}
			}
		}

		public DataPageView GetDataPageByKey(string dataPageKey)
		{
			// Linear search returning the first page with that name, or null.
			for (int i = 0; i < m_DataPageList.Count; i++)
			{
				if (m_DataPageList[i].DataPageName == dataPageKey)
					return m_DataPageList[i];
			}
			return null;
		}

		private void RaiseAllPagesClosed()
		{
			// With no tabs left there is nothing to scroll.
			m_TabScrollBar.Visible = false;
			if (AllPagesClosed != null)
			{
				AllPagesClosed(this, new UserInterfaceEventArgs());
			}
		}

		private void m_TabScrollBar_ValueChanged(object sender, EventArgs e)
		{
			int ScrollStepDelta = 0;
			HScrollBar hScrollBar=(HScrollBar)sender;
			// The step is half of a tab's width minus one, taken from the second tab when the
			// first is active, so it is based on an inactive tab's width.
			if ((m_ActPageInd == 0) & (m_DataPageList.Count > 1))
				ScrollStepDelta++;

			int SrollStep = (m_DataPageList[ScrollStepDelta].TabLabel.Width - 1) / 2;

			if (hScrollBar.Value > m_OldScrVal)
			{
				m_Tabs_X_Origin = m_Tabs_X_Origin - SrollStep;
				// Scrolling right stops once the end of the last tab reaches the window's right
				// edge; scrolling left stops at origin 0.
				if ((m_TabStripPanel.Width - m_TabScrollBar.Width) - m_Tabs_X_Origin > m_TabsTotalLen)
					m_Tabs_X_Origin = m_TabStripPanel.Width - m_TabScrollBar.Width - m_TabsTotalLen;
			}
			else
			{
				m_Tabs_X_Origin = m_Tabs_X_Origin + SrollStep;
				if (m_Tabs_X_Origin > 0)
					m_Tabs_X_Origin = 0;
			}
			m_OldScrVal = hScrollBar.Value;
			ArrangePageLabels();
		}

		private void m_TabStripPanel_Resize(object sender, EventArgs e)
		{
			// ArrangePageLabels reads the first page, so nothing is laid out without pages.
			if (m_DataPageList.Count > 0)
			{
				AdjustTabsScrolling(m_CurrentDataPage);
				ArrangePageLabels();
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing  &&  (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		private void InitializeComponent ()
		{
			this.m_TabStripPanel = new System.Windows.Forms.Panel();
			this.m_TabScrollBar = new System.Windows.Forms.HScrollBar();
			this.m_DataPagePanel = new System.Windows.Forms.Panel();
			this.m_TabStripPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_TabStripPanel
			// 
			this.m_TabStripPanel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.m_TabStripPanel.Controls.Add(this.m_TabScrollBar);
			this.m_TabStripPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_TabStripPanel.Location = new System.Drawing.Point(0, 472);
			this.m_TabStripPanel.Name = "m_TabStripPanel";
			this.m_TabStripPanel.Size = new System.Drawing.Size(860, 20);
			this.m_TabStripPanel.TabIndex = 0;
			this.m_TabStripPanel.Resize += new System.EventHandler(this.m_TabStripPanel_Resize);
			// 
			// m_TabScrollBar
			// 
			this.m_TabScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_TabScrollBar.LargeChange = 2;
			this.m_TabScrollBar.Location = new System.Drawing.Point(828, 0);
			this.m_TabScrollBar.Maximum = 1000;
			this.m_TabScrollBar.Name = "m_TabScrollBar";
			this.m_TabScrollBar.Size = new System.Drawing.Size(32, 20);
			this.m_TabScrollBar.TabIndex = 0;
			// The bar starts mid-range (0 to 1000), so it can move both ways; only the direction
			// of change is used.
			this.m_TabScrollBar.Value = 500;
			this.m_TabScrollBar.Visible = false;
			this.m_TabScrollBar.ValueChanged += new System.EventHandler(this.m_TabScrollBar_ValueChanged);
			// 
			// m_DataPagePanel
			// 
			this.m_DataPagePanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_DataPagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_DataPagePanel.Location = new System.Drawing.Point(0, 0);
			this.m_DataPagePanel.Name = "m_DataPagePanel";
			this.m_DataPagePanel.Size = new System.Drawing.Size(860, 472);
			this.m_DataPagePanel.TabIndex = 1;
			// 
			// TabbedWorkArea
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// The Fill panel is added before the Bottom strip; WinForms docks from the back of the
			// z-order, so the 20 px strip is placed first and the page area fills the rest.
			this.Controls.Add(this.m_DataPagePanel);
			this.Controls.Add(this.m_TabStripPanel);
			this.Name = "TabbedWorkArea";
			this.Size = new System.Drawing.Size(860, 492);
			this.m_TabStripPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
