/*
 * Shows one named page of parameters. It is a tab label plus a panel holding a DataView grid that
 * mirrors a DataTable of parameter rows, and the user edits a row through a modal dialog.
 * Assigning PageDataTable fills the grid rows, then paints each row's status icon and value. A
 * double-click looks up the row, picks a dialog by the row's Type, and the dialog's ParameterSet
 * event writes the chosen value back into both grid and table. Grid columns are used by position:
 * 0 status icon, 1 Name, 2 Value, 3 Unit, 4 legenda.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Drawing;

namespace Talvania
{

	public class DataPageView
	{

		private Panel m_DataPagePanel;
		private Label m_TabLabel;
		private string m_DataPageName;
		private bool m_IsActive;
		private DataView m_DataView;
		private DataTable m_PageDataTable;
		/// <summary>
		/// Holds the dialog opened by the latest double-click; it is replaced on each edit, and its
		/// ParameterSet event always goes to GUIForm_ParameterSet.
		/// </summary>
		private ParameterSetGUIForm m_ParameterSetGUIForm;
		private bool m_AutoUpdate;

		// Указатель на базу данных логических сигналов
		public DDBInterface.FlexLogicSigDB m_SignalDB;

		//конструктор по умолчанию
		public DataPageView()
		{
			// m_DataPageName stays null here, so Init gives the tab label no caption.
			m_DataPagePanel = new Panel();
			m_TabLabel=new Label();
			Init();
		}

		/// конструктор с параметрами
		/// <param name="dataPageName"> </param>
		public DataPageView(string dataPageName)
		{
			m_DataPagePanel = new Panel();
			m_TabLabel = new Label();
			// The name is set before Init, which copies it into the tab caption; TabbedWorkArea
			// later finds the page by that caption.
			m_DataPageName = dataPageName;
			Init();
		}

		public bool IsActive
		{
			// The active tab is drawn 10 px wider (140 against 130); TabbedWorkArea positions tabs
			// from these widths, so it lays them out after this setter runs.
			set
			{
				m_IsActive = value;
				if (m_IsActive)
				{
					m_TabLabel.Image = global::Talvania.Properties.Resources.TabDataPageActive;
					m_TabLabel.Width = 140;
				}
				else
				{
					m_TabLabel.Image = global::Talvania.Properties.Resources.TabDataPageNoActive;
					m_TabLabel.Width = 130;
				}
			}
			get { return m_IsActive; }
		}

		public DataTable PageDataTable
		{
			get { return m_PageDataTable; }
			set
			{
				// InitGridView runs first because RefreshGridView writes into grid rows by index
				// and needs them to exist. Any LogicSig row needs m_SignalDB set before this
				// assignment, since the refresh resolves signal names through it.
				m_PageDataTable = value;
				InitGridView();
				RefreshGridView();
			}
		}

		public Label TabLabel
		{
			get { return  m_TabLabel; }
		}

		public Panel DataPagePanel
		{
			get { return m_DataPagePanel; }
		}

		public string DataPageName
		{
			get { return m_DataPageName; }
		}

		public bool AutoUpdate
		{
			set { m_AutoUpdate = value; }
			get { return m_AutoUpdate; }
		}

		// работа с DataPagePanel
		private void Init()
		{
			m_TabLabel.BackColor = Color.Transparent;
			m_DataPagePanel.BackColor = Color.White;
			m_TabLabel.Size = new Size(140, 20);
			m_TabLabel.Text = m_DataPageName;
			m_TabLabel.TextAlign = ContentAlignment.TopCenter;
			m_DataPagePanel.Dock = DockStyle.Fill;
			m_DataView = new DataView();
			m_DataView.Dock = DockStyle.Fill;
			m_DataPagePanel.Controls.Add(m_DataView);
			m_DataView.DataGridCellDoubleClicked+=new DataView.DataGridCellDoubleClickEventHandler(m_DataView_DataGridCellDoubleClicked);
		}

		private void m_DataView_DataGridCellDoubleClicked(object sender, UserInterfaceEventArgs args)
		{
			// Rows.Find needs a primary key on the table, with the key value taken from the event
			// argument; ROnly is compared as the text "true".
			DataRow selRow = m_PageDataTable.Rows.Find(args.Argument);
			if ((string)selRow["ROnly"] == "true") return;

			// The Type text picks the dialog: LogicSig, numeric, or logic/enum. Each branch wires
			// ParameterSet before the modal ShowDialog, and a row of any other type opens nothing.
			if ((string)selRow["Type"] == "LogicSig")
			{
				m_ParameterSetGUIForm = new SigSelectForm(m_SignalDB, (string)selRow["Value"]);
				m_ParameterSetGUIForm.ParameterSet += new ParameterSetGUIForm.SettingSetEventHandler(GUIForm_ParameterSet);
				m_ParameterSetGUIForm.Text = (string)selRow["Name"];
				m_ParameterSetGUIForm.CurrentValue = (string)selRow["Value"];
				m_ParameterSetGUIForm.ShowDialog();
			}

			if ((string)selRow["Type"] == "numeric")
			{
				m_ParameterSetGUIForm = new SetNumericForm();
				m_ParameterSetGUIForm.ParameterSet += new ParameterSetGUIForm.SettingSetEventHandler(GUIForm_ParameterSet);
				m_ParameterSetGUIForm.Text = (string)selRow["Name"];
				m_ParameterSetGUIForm.CurrentValue = (string)selRow["Value"];
				// ValRng for numeric rows is expected as min..max: all spaces are removed, then
				// the text splits at the first "..". Example: "-5 .. 10" becomes "-5..10", LimsSep
				// is 2, MinValue "-5" and MaxValue "10".
				string RangeStr = (string)selRow["ValRng"];
				// Удалим пробелы
				while (RangeStr.Contains(" "))
				{
					int SpaceInd = RangeStr.IndexOf(" ");
					RangeStr = RangeStr.Remove(SpaceInd, 1);
				}

				int LimsSep = RangeStr.IndexOf("..");
				string tMinVal = RangeStr.Substring(0, LimsSep);
				RangeStr = RangeStr.Remove(0, tMinVal.Length + 2);
				string tMaxVal = RangeStr;
				m_ParameterSetGUIForm.MinValue = tMinVal;
				m_ParameterSetGUIForm.MaxValue = tMaxVal;
				m_ParameterSetGUIForm.StepOfChange = (string)selRow["StpOfChg"];
				m_ParameterSetGUIForm.ShowDialog();
			}

			if (((string)selRow["Type"] == "logic") | ((string)selRow["Type"] == "enum"))
			{
				m_ParameterSetGUIForm = new SetEnumForm();
				m_ParameterSetGUIForm.ParameterSet += new ParameterSetGUIForm.SettingSetEventHandler(GUIForm_ParameterSet);
				m_ParameterSetGUIForm.Text = (string)selRow["Name"];
				m_ParameterSetGUIForm.CurrentValue = (string)selRow["Value"];
				// Сформируем список значений из строки
				List<string> EnumList=new List<string>();
				string ValRng = (string)selRow["ValRng"];
				// Удалим пробелы
				for (int i = 0; i < ValRng.Length; )
				{
					if (ValRng[i] == ' ')
					{
						if ((i == 0) || (i == ValRng.Length - 1))
							ValRng = ValRng.Remove(i, 1);
						else i++;
					}
					else
						i++;
				}

				// Each pass cuts the text before the first comma into the list and drops it with
				// its comma, leaving the last item in ValRng.
				while (ValRng.Contains(","))
				{
					int SepInd = ValRng.IndexOf(",");
					string tmpstr = ValRng.Substring(0, SepInd);
					ValRng = ValRng.Remove(0, SepInd + 1);
					EnumList.Add(tmpstr);
					}
				// One extra slot holds the text after the last comma, so N commas give N+1 items
				// and no comma gives the whole ValRng as one item.
				string[] EnumArr = new string[EnumList.Count + 1];
				for (int i = 0; i < EnumList.Count; i++)
				{
					EnumArr[i] = EnumList[i];
				}
				EnumArr[EnumList.Count] = ValRng;
				m_ParameterSetGUIForm.ItemList = EnumArr;
				m_ParameterSetGUIForm.ShowDialog();
			}
		}

		private void GUIForm_ParameterSet(object sender, UserInterfaceEventArgs args)
		{
			// The grid's first selected row is taken as the edited one; its Name cell (column 1)
			// is the key for finding the table row.
			DataGridViewRow selRow = m_DataView.m_DataGridView.SelectedRows[0];
			DataRow actRow = m_PageDataTable.Rows.Find((string)selRow.Cells[1].Value);
			// For LogicSig rows the argument is a signal number: the table keeps the number while
			// the grid shows the name from m_SignalDB. Other types show and store the text as
			// given.
			if ((string)actRow["Type"] == "LogicSig")
				selRow.Cells[2].Value=m_SignalDB.GetSigName(Int32.Parse(args.Argument));
			else
				selRow.Cells[2].Value = args.Argument;
			selRow.Cells[0].Value = global::Talvania.Properties.Resources.StatusChecked;
			actRow["Status"] = "Checked";
			actRow["Value"] = args.Argument;
		}
		private void InitGridView()
		{
			// Equal row counts mean the grid is taken as already filled, so its Name, Unit and
			// legenda cells are left as they are.
			if (m_DataView.m_DataGridView.Rows.Count == m_PageDataTable.Rows.Count) return;
			for (int i = 0; i < m_PageDataTable.Rows.Count; i++)
			{
				// Rows follow table order, so grid row i matches table row i, which
				// RefreshGridView and the value writes rely on.
				m_DataView.m_DataGridView.Rows.Add();
				m_DataView.m_DataGridView.Rows[i].Cells[1].Value = (string)m_PageDataTable.Rows[i]["Name"];
				m_DataView.m_DataGridView.Rows[i].Cells[3].Value = (string)m_PageDataTable.Rows[i]["Unit"];
				m_DataView.m_DataGridView.Rows[i].Cells[4].Value = (string)m_PageDataTable.Rows[i]["legenda"];
			}
		}

		private void RefreshGridView()
		{
			for (int i = 0; i < m_PageDataTable.Rows.Count; i++)
			{
				// A read-only row always gets the closed icon whatever its Status; otherwise only
				// "Checked" and "None" set an icon, and any other Status leaves the cell
				// unchanged.
				if ((string)m_PageDataTable.Rows[i]["ROnly"] == "true")
					m_DataView.m_DataGridView.Rows[i].Cells[0].Value = global::Talvania.Properties.Resources.StatusClosed;
				else
				{
					if ("Checked" == (string)m_PageDataTable.Rows[i]["Status"])
						m_DataView.m_DataGridView.Rows[i].Cells[0].Value = global::Talvania.Properties.Resources.StatusChecked;
					if ("None" == (string)m_PageDataTable.Rows[i]["Status"])
						m_DataView.m_DataGridView.Rows[i].Cells[0].Value = global::Talvania.Properties.Resources.StatusNone;
				}
				if ((string)m_PageDataTable.Rows[i]["Type"] == "LogicSig")
				{
					// Int32.Parse throws FormatException if a LogicSig Value is not an integer.
					int SigNum = Int32.Parse((string)m_PageDataTable.Rows[i]["Value"]);
					m_DataView.m_DataGridView.Rows[i].Cells[2].Value = m_SignalDB.GetSigName(SigNum);
				}
				else
					m_DataView.m_DataGridView.Rows[i].Cells[2].Value = (string)m_PageDataTable.Rows[i]["Value"];
			}
		}
	}
}
