/*
 * Main window of a device-settings configurator. It loads an encrypted data model into a Document,
 * shows the model's tree and its settings pages as tabs, and moves settings between those pages
 * and a device on a serial port. The port name, baud rate and slave address are held here and
 * copied into each Document through AcceptCommunucationOptions. Device traffic from the menus and
 * from the 200 ms auto-update timer goes through the one-slot ComInUse semaphore. Tab events and
 * model selection decide which read and write commands are enabled. Plug-in entries under the
 * Tools menu come from the Document's PluggedToolAdded event and are cleared when a new model is
 * selected.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using ModbusCoreNS;


namespace Talvania
{
	public partial class TalvaniaMainForm : Form
	{
        /* ports and baud */
		private string m_PortName;
		/// <summary>
		/// Default baud rate and slave address are set in the constructor. They are edited in the
		/// port dialog and copied into every Document that this form creates, including the
		/// throwaway probe documents.
		/// </summary>
		private int m_BaudRate;
		private byte m_SlaveAddr;

        /* document instance */
		private Document m_Document;

        /* model selecting panel */
		private DataModelChooseDialog m_dataModelsDialog;

		/* plug-in tools list */
		private List<string> m_PluggedToolNameList;

		/* auto update */
		private System.Timers.Timer m_autoUpdateTimer;

		/* software ver */
		private string m_VerStrFirstPart;

		/* synchronization */
		Semaphore ComInUse;

		/* close synchro domain flag */
		bool fExitSynchDomain;

		/// <summary>
		/// This is a field, not a local, so the All branch of UploadFromTerminal can subscribe and
		/// later unsubscribe IncrementProgress on the same form instance.
		/// </summary>
		DDBInterface.DownloadProgressForm m_ProgrForm;

		public TalvaniaMainForm()
		{
			InitializeComponent();

			// The semaphore starts with one free slot and allows at most one, so it works as a
			// lock around device access. Unlike a Monitor, it can be taken and released from the
			// thread-pool thread that raises System.Timers.Timer.Elapsed when no
			// SynchronizingObject is set.
			ComInUse = new Semaphore(1,1);

			// Only this line assigns the flag. It is passed as the exitContext argument of every
			// WaitOne call in this form.
			fExitSynchDomain = true;

			m_VerStrFirstPart = "1.01";

			Text = "Vector Config " + m_VerStrFirstPart;

			m_mainFrameClientArea.m_ToolBoxPanel.TreeViewNodeDoubleClicked += new ToolBoxPanel.TreeViewNodeDoubleClickEventHandler(ToolBoxPanel_TreeViewNodeDoubleClicked);
			
            m_SlaveAddr = 1;
			m_BaudRate = 115200;
            // GetComPorts returns "none" instead of an empty array, so indexing element 0 always
            // finds an entry. The first port the registry lists becomes the default.
            m_PortName = GetComPorts()[0];

			// "none" is the sentinel for no port. PageActivated checks for it before it starts
			// polling or enables the per-tab read and write commands.
			if (m_PortName == "none")
			{
				MessageBox.Show("программе не удалось обнаружить установленный последовательный порт, проверьте настройки связи", "предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			m_PluggedToolNameList = new List<string>();

			// These two events drive which per-tab device commands are enabled. See the handlers
			// below.
			m_mainFrameClientArea.m_TabbedWorkArea.PageActivated += new TabbedWorkArea.PageActivatedEventHandler(m_TabbedWorkArea_PageActivated);
			m_mainFrameClientArea.m_TabbedWorkArea.AllPagesClosed += new TabbedWorkArea.AllPagesClosedEventHAndler(m_TabbedWorkArea_AllPagesClosed);

			/* auto-update timer construct */
			m_autoUpdateTimer = new System.Timers.Timer();

			// The timer is created stopped. It is started only by PageActivated and by the port
			// dialog's OK handler, and only for pages with AutoUpdate. Its Elapsed handler stops
			// it while working and restarts it afterwards, so ticks do not overlap.
			m_autoUpdateTimer.Interval = 200;
			m_autoUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_autoUpdateTimer_Elapsed);
		}

		/* all pages closed handler */
		private void m_TabbedWorkArea_AllPagesClosed(object sender, UserInterfaceEventArgs args)
		{
			// With no page left there is nothing to read or write, so every per-tab and
			// opened-tabs command is switched off.
			m_ToolStripButtonDownLoad.Enabled = false;
			m_ToolStripButtonUpLoad.Enabled = false;

			ReadCurrentTabToolStripMenuItem.Enabled = false;
			WriteCurrentTabToolStripMenuItem.Enabled = false;

			ReadOpenedTabsToolStripMenuItem.Enabled = false;
			WriteOpenedTabsToolStripMenuItem.Enabled = false;
		}

		/* page activated handler */
		private void m_TabbedWorkArea_PageActivated(object sender, UserInterfaceEventArgs args)
		{
			// Everything is switched off first and then turned on again for the kind of page that
			// was activated. The opened-tabs commands are enabled for any active page, even when
			// the port is "none".
			m_ToolStripButtonDownLoad.Enabled = false;
			m_ToolStripButtonUpLoad.Enabled = false;

			ReadCurrentTabToolStripMenuItem.Enabled = false;
			WriteCurrentTabToolStripMenuItem.Enabled = false;

			ReadOpenedTabsToolStripMenuItem.Enabled = true;
			WriteOpenedTabsToolStripMenuItem.Enabled = true;


			// Polling for the previous page stops here. It restarts below only if the new page is
			// auto-updating and a port exists.
			m_autoUpdateTimer.Stop();

			// args.Argument is the page key. The same key selects the Document's current table and
			// looks up the view page.
			m_Document.SetCurrentDataPageTable(args.Argument);

			// An auto-updating page is refreshed by the timer, so it gets no manual read and write
			// buttons. Other pages get the buttons, but only when a port is present.
			if (m_mainFrameClientArea.m_TabbedWorkArea.GetDataPageByKey(args.Argument).AutoUpdate)
			{
				if (m_PortName != "none")
				{
					m_autoUpdateTimer.Start();		
				}
			}
			else
			{
				if (m_PortName != "none")
				{
					m_ToolStripButtonUpLoad.Enabled = true;
					m_ToolStripButtonDownLoad.Enabled = true;

					ReadCurrentTabToolStripMenuItem.Enabled = true;
					WriteCurrentTabToolStripMenuItem.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Polls the device for the page that is current at tick time. The timer is stopped during
		/// the work and restarted at the end in every case. When the current page is not
		/// auto-updating, each tick only rechecks the flag.
		/// </summary>
		private void m_autoUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			DataPageView viewPage = m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage;

			m_autoUpdateTimer.Stop();
			if (viewPage.AutoUpdate)
			{
				bool fError = false;
				bool fLocked = false;
				try
				{
					// The wait is up to 50 s, so a long menu transfer holding the lock delays this
					// tick instead of colliding with it. fLocked makes the finally release only a
					// slot this call took. Releasing a semaphore whose count is already at its
					// maximum of one throws SemaphoreFullException.
					if(ComInUse.WaitOne(50000,fExitSynchDomain))
					{
						fLocked = true;
						string DataPageName = viewPage.DataPageName;
						m_Document.UpdateDataPageTableFromDevice(DataPageName);
						viewPage.PageDataTable = m_Document.GetDataPageTable(DataPageName);
					}
					else
					{
						fError = true;
					}
				}
				catch (DeviceCommunicationException)
				{
					fError = true;
				}
				finally
				{
					if (fLocked)
						ComInUse.Release();
				}
				// A timeout or a communication error replaces every Value cell with "????". For
				// example, a three-row page shows "????" three times until a later tick succeeds.
				// The edited table is then assigned back to the view.
				if (fError)
				{
					DataTable dt = viewPage.PageDataTable;
					for (int ri = 0; ri < dt.Rows.Count; ri++)
					{
						dt.Rows[ri]["Value"] = "????";
					}
					viewPage.PageDataTable = dt;
				}
			} 
			m_autoUpdateTimer.Start();
		}

		/// <summary>
		/// The item's Name and Text are both the tool name. ToolStripItem_Click later uses the Name
		/// as the key into the Document's plug-in property tables.
		/// </summary>
		private void AddPluginActivator(string ItemTool)
		{
            ToolStripMenuItem menuItemPlugInTool = new ToolStripMenuItem();
			menuItemPlugInTool.Name = ItemTool;
			menuItemPlugInTool.Text = ItemTool;

			m_ToolStripMenuItem_Tools.DropDownItems.Add(menuItemPlugInTool);															
			m_PluggedToolNameList.Add(ItemTool);

			menuItemPlugInTool.Click += new EventHandler(ToolStripItem_Click);
		}

		/// <summary>
		/// Adds a fixed Tools entry wired to RunFlexLogicSynchronizer instead of
		/// ToolStripItem_Click. It is also recorded in m_PluggedToolNameList, and because it sits
		/// after the first Tools item, RemoveAllPluginActivators takes it away too.
		/// </summary>
		public void AddFlexLogicSynchronizer()
		{
			string ItemTool = "Пользовательская логика";
            ToolStripMenuItem menuItemPlugInTool = new ToolStripMenuItem();
			menuItemPlugInTool.Name = ItemTool;
			menuItemPlugInTool.Text = ItemTool;
			m_ToolStripMenuItem_Tools.DropDownItems.Add(menuItemPlugInTool);															
			m_PluggedToolNameList.Add(ItemTool);

			menuItemPlugInTool.Click += new EventHandler(RunFlexLogicSynchronizer);
		}

		private void RunFlexLogicSynchronizer(object sender, System.EventArgs e)
		{
			// Waits up to 2 s. The returned flag decides whether the finally releases, so a
			// timed-out wait is never followed by a Release.
			bool fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

			try
			{
				// Open pages are closed before the Document updates its user signals, so no tab
				// keeps showing a table from before the update.
				m_mainFrameClientArea.m_TabbedWorkArea.CloseAllDataPages();
				m_Document.UserActivatedSignalsUpdate();
			}
			finally
			{
				if (fLocked)
					ComInUse.Release();
			}
		}

		private void RemoveAllPluginActivators()
		{
			// Only items beyond the first one ("Связь") in the Tools menu are plug-in entries.
			// The loop walks from the end, so each RemoveAt leaves the remaining indices valid.
			for (int i = m_ToolStripMenuItem_Tools.DropDownItems.Count; i > 1; i--)
			{
				m_ToolStripMenuItem_Tools.DropDownItems.RemoveAt(i-1);
			}
			
			// Keeps the name list in step with the menu, which now holds only its first item.
			m_PluggedToolNameList.Clear();
		}

		/// <summary>
		/// Runs in two phases. The first phase checks the device firmware against the loaded model
		/// under the lock and releases the lock. The second phase decides whether the plug-in may
		/// run and takes the lock again to run it. If the check passes, the plug-in runs. If the
		/// check fails on a connected device, an error is shown and a new document is started. If
		/// the device cannot be reached, only a plug-in whose first property node has
		/// AllowNoConnection="+" runs; otherwise nothing further happens after the error box.
		/// </summary>
		private void ToolStripItem_Click(Object sender, EventArgs e)
		{
            ToolStripMenuItem itemActivated = (ToolStripMenuItem)sender;
		
			bool fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

			// All pages are closed before the plug-in runs, whatever the outcome of the version
			// check.
			m_mainFrameClientArea.m_TabbedWorkArea.CloseAllDataPages();

			/* versatile device stuff:
			 * - check if the model loaded is appropriate for the device 
			 * - parse out cfg files for given device firmware */
			bool fVersCheckPassed = false;
			bool fNoConnection = false;
			try
			{
				if (m_Document.CheckWareVersion())
					fVersCheckPassed = true;
			}
			catch (DeviceCommunicationException ex)
			{
				MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				fNoConnection = true;	
			}
			finally	
			{
				if (fLocked)
					ComInUse.Release();
			}

			/* lock and do port transfer */
			bool correctClosed = false;
			try
			{
				bool fItemEnabled = fVersCheckPassed;

				// Worked case: the cable is unplugged, so CheckWareVersion throws. Then
				// fNoConnection is true and fVersCheckPassed is false. A plug-in whose property
				// table is marked "+" still gets fItemEnabled set to true and runs offline.
				if (fNoConnection)
				{
					if (m_Document.m_PluginPropetryTablesList.ContainsKey(itemActivated.Name))
					{
						XmlNode propNode = m_Document.m_PluginPropetryTablesList[itemActivated.Name].FirstChild;
						if (propNode.Attributes["AllowNoConnection"] != null)
							if (propNode.Attributes["AllowNoConnection"].Value == "+")
								fItemEnabled = true;
					}
				}

				if (!fItemEnabled && !fNoConnection)
				{
					MessageBox.Show("Версия ПО подключенного устройства не совпадает с выбранной моделью данных.\nВыберите соответствующую версию устройства, если она недоступна, обратитесь в службу техподдержки", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					OnNewDocument();
					return;
				}

				if (fItemEnabled)
				{
					// This is a second acquisition, separate from the one released in the first
					// phase's finally. correctClosed records whether it succeeded so that only a
					// held slot is released.
					correctClosed = ComInUse.WaitOne(2000, fExitSynchDomain);

					m_Document.UserActivatedPlugin(itemActivated.Name);
				}
			}
			catch (DeviceCommunicationException ex)
			{
				MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
			finally
			{
				if (correctClosed)
					ComInUse.Release();
			}
		}

        /// <summary>
        /// The timer is stopped while the dialog is open. Only the OK handler restarts it, so after
        /// Cancel an auto-updating page stays unpolled until another page is activated or the
        /// settings are accepted.
        /// </summary>
        private void PortPropertiesFormShow()
        {
			if (m_autoUpdateTimer.Enabled)
				m_autoUpdateTimer.Stop();

            PortPropertiesForm portproperties = new PortPropertiesForm();
            portproperties.m_comboBoxPortName.Items.AddRange(GetComPorts());
			portproperties.InitValues(m_PortName, m_BaudRate, m_SlaveAddr);
            
			portproperties.m_buttorOk.Click += new EventHandler(PortProperties_buttorOk_Click);
            
			// Shown modally. PortProperties_buttorOk_Click closes the dialog itself after applying
			// the values.
			portproperties.ShowDialog();
        }

		private void PortProperties_buttorOk_Click(object sender, EventArgs e)
		{
			Control okButton = (Control)sender;
			// The sender is the OK button, and its Parent is cast to the dialog. This needs the
			// button to sit directly on the form and not inside a panel.
			PortPropertiesForm portProperties = (PortPropertiesForm)okButton.Parent;
			m_PortName = portProperties.m_comboBoxPortName.Text;
			// int.Parse and byte.Parse throw on text that is not a number. byte.Parse also throws
			// for a slave address above 255.
			m_BaudRate = int.Parse(portProperties.m_comboBoxBaudRate.Text);
			m_SlaveAddr = byte.Parse(portProperties.m_numericUpDownSlaveAddr.Value.ToString());

			// Before any model is chosen there is no Document. The values are then only stored
			// here and are passed in when SelectDataModel builds the next one.
			if (m_Document != null)
			{
				m_Document.PortName = m_PortName;
				m_Document.BaudRate = m_BaudRate;
				m_Document.SlaveAddr = m_SlaveAddr;

				m_Document.AcceptCommunucationOptions();
			}

			portProperties.Close();

			if (m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage != null)
			{
				if (m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.AutoUpdate)
					m_autoUpdateTimer.Start();
			}


		}

		private void ToolBoxPanel_TreeViewNodeDoubleClicked(object sender, UserInterfaceEventArgs arg)
		{
			// Only the DeployNodePage action opens a tab. The tab gets the Document's table for
			// the node key, its auto-update flag and m_LogSigDB.
			if (arg.ReferredAction == UserInterfaceEventArgs.Action.DeployNodePage)
			{
				m_mainFrameClientArea.m_TabbedWorkArea.CreateDataPage(
							arg.Argument, 
							m_Document.GetDataPageTable(arg.Argument),						
							m_Document.CheckIfAutoUpdateNesessery(arg.Argument), m_Document.m_LogSigDB);
			}
		}

		#region main menu stuff

		/* create new file */
		private void ToolStripMenuItemNew_Click(object sender, EventArgs e)
		{
			OnNewDocument();
		}

        void dataModelsDialog_DDB_Canceled(object sender, UserInterfaceEventArgs args)
        {
            m_dataModelsDialog.Close();
        }

		void dataModelsDialog_DDB_Selected(object sender, UserInterfaceEventArgs args)
		{
            // A null selection is ignored and the dialog stays open.
            if(args.Argument != null)
            {
			    m_dataModelsDialog.Close();
			    SelectDataModel(args.Argument);
            }
		}

		private void SelectDataModel(string FileName)
		{
			try
			{
				// The whole-document commands are enabled before loading. If loading fails, the
				// catch blocks set m_Document to null but leave these items as they are.
				ToolStripMenuItemCompareParameters.Enabled = true;
				ToolStripMenuItemDownloadAll.Enabled = true;
				ToolStripMenuItemUploadAll.Enabled = true;

				// Tabs and plug-in entries belong to the previous model, so both are cleared
				// before the new Document is built.
				m_mainFrameClientArea.m_TabbedWorkArea.CloseAllDataPages();
	
				RemoveAllPluginActivators();

				/* setting of the new document for the specified device */
				m_Document = new Document(CryptHandler.Discrypt(FileName, 21), m_PortName, m_BaudRate, this);

				// The constructor already receives the port and baud rate. Here the slave address
				// is added and AcceptCommunucationOptions applies all three.
				m_Document.PortName = m_PortName;
				m_Document.BaudRate = m_BaudRate;
				m_Document.SlaveAddr = m_SlaveAddr;
				m_Document.AcceptCommunucationOptions();

				// The handler is subscribed before MakeDocument, so any tool announced while the
				// document is built reaches the Tools menu.
				m_Document.PluggedToolAdded += new Document.PluggedToolAddedEventHandler(m_Document_PluggedToolAdded);

				m_Document.MakeDocument();
		
				// The tool-box tree is filled from the new model. Double-clicks on its nodes then
				// open pages through ToolBoxPanel_TreeViewNodeDoubleClicked.
				m_mainFrameClientArea.m_ToolBoxPanel.DeployDeviceDataModel(m_Document.DDBDocument);
			}
			catch (DeviceCommunicationException exDC)
			{
				MessageBox.Show(exDC.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				m_Document = null;
			}
			catch (Exception ex)
			{
				MessageBox.Show("некорректная база данных " + ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				m_Document = null;
			}
		}

		private void m_Document_PluggedToolAdded(object sender, UserInterfaceEventArgs args)
		{
			AddPluginActivator(args.Argument);
		}

		/* get list of COM ports */
		private string[] GetComPorts()
		{
			// Windows lists serial ports under this key as values whose data is the port name. For
			// example, one value holding "COM3" yields {"COM3"}. A missing key or a key with no
			// values yields {"none"}.
			using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
			{
				if (subkey == null)
                {
                    return new string[1] { "none" };
                }

				string[] names = subkey.GetValueNames();

				string[] output = new string[names.Length];

				for (int i = 0; i < names.Length; i++)
					output[i] = subkey.GetValue(names[i]) as string;

				if (output.Length == 0)
				{
                    return new string[1] { "none" };
				}
				else
				{
					return output;
				}
			}
		}

        /* exit */
        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/* open document */
		private void OpenToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnOpenDocument();
		}

        /* open port properties panel */
        private void ToolStripMenuItem_Comm_Click(object sender, EventArgs e)
        {
			PortPropertiesFormShow();
        }

        #endregion

		/* toolbar stuff */
		private void toolStripButtonClosePage_Click(object sender, EventArgs e)
		{
			if (m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage != null)
				m_mainFrameClientArea.m_TabbedWorkArea.CloseCurrentDataPage();
		}

		private void m_ToolStripButtonNew_Click(object sender, EventArgs e)
		{
			OnNewDocument();
		}

		private void OnSaveDocument()
		{
			// Without a loaded document this does nothing. Otherwise the Document writes itself to
			// the chosen XML path.
			if (m_Document != null)
			{
				SaveFileDialog saveFileDlg = new SaveFileDialog();
				saveFileDlg.InitialDirectory = Application.StartupPath;
				saveFileDlg.Filter = "xml Files (*.xml)|*.xml";
				if (saveFileDlg.ShowDialog() == DialogResult.OK)
				{
					string pathAndFileName = saveFileDlg.FileName;
				
					m_Document.SaveDocument(pathAndFileName);
				}
			}
		}

		private void OnOpenDocument()
		{
			if (m_Document != null)
			{
                // Anything other than OK leaves the current document untouched.
                if (MessageBox.Show("закрыть текущий документ?", "",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    return;
			}
			
			OpenFileDialog openFileDlg = new OpenFileDialog();
			openFileDlg.InitialDirectory = Application.StartupPath;
			openFileDlg.Filter = "xml Files (*.xml)|*.xml";
			if (openFileDlg.ShowDialog() == DialogResult.OK)
			{
				string pathAndFileName = openFileDlg.FileName;
				DataSet xd = new DataSet();
				
				string devID = "";
				string devVer = "";
				string devWare = "";

				try
				{
					// The file must carry its own schema. The firmware identity comes from the
					// first row of DeviceFirmware_version. For example, ID "K" and Ver "3" give
					// devWare "K3".
					xd.ReadXml(pathAndFileName, XmlReadMode.ReadSchema);

					devID = (string)xd.Tables["DeviceFirmware_version"].Rows[0]["ID"];
					devVer = (string)xd.Tables["DeviceFirmware_version"].Rows[0]["Ver"];	
					devWare = devID + devVer;
				}
				catch(Exception)
				{
					MessageBox.Show("невозможно прочитать указанный файл: " + pathAndFileName, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				}

				/* look for the appropriate model of the device */
				/* check every model available for the device firmware here */
				string[] availModelFiles = System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath + "\\Lib\\DataModels");
				
				XmlDocument xd1 = new XmlDocument();

				// Each model file is decrypted and its first node's deviceID and ver attributes
				// are joined the same way. The first file whose joined value equals devWare is
				// selected. A file that fails to decrypt, fails to parse, lacks the attributes or
				// throws during selection is skipped by the empty catch, and the scan moves on.
				for (int i = 0; i < availModelFiles.Length; i++)
				{
					/* parse model document XML */

					try
					{
						xd1.Load(CryptHandler.Discrypt(availModelFiles[i], 21));

						string modelID = xd1.FirstChild.Attributes["deviceID"].Value;
						string modelVer = xd1.FirstChild.Attributes["ver"].Value;
						string ddbWare = modelID + modelVer;
						
						/* if vers appropriate */
						if (ddbWare == devWare)
						{
							SelectDataModel(availModelFiles[i]);							
							// This comes after SelectDataModel because that call replaces
							// m_Document. The file's DataSet and user signals are attached to the
							// new instance.
							m_Document.XDocument = xd; 	
							m_Document.ReadUserSignalsFromDataSet(xd);
							
							/* options */
							ToolStripMenuItemCompareParameters.Enabled = true;
							ToolStripMenuItemDownloadAll.Enabled = true;
							ToolStripMenuItemUploadAll.Enabled = true;

							return;
						}
					}
					catch (Exception)
					{
					}
				}

				// Reached only when no model file matched the saved firmware identity.
				MessageBox.Show("модель данных устройства не найдена", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}			
		}
		
		private void OnNewDocument()
		{			
			// Two routes lead to a new document. Auto-detect probes the device against every model
			// file, shows the detected version, and on confirmation probes again to select the
			// model. The manual route lists the model files in a chooser dialog.
			if (m_Document != null)
			{			
                if (MessageBox.Show("закрыть текущий документ?", "", 
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    return;
			}
			
			DialogResult dialResModel = MessageBox.Show("Произвести автоматическое определение версии подключенного устройства?", "",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			
			if (dialResModel == DialogResult.Yes)
			{
				string devVer = "";

				// The lock covers only the probing. It is released before the confirmation box, so
				// the port is not held while the user decides.
				bool fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);
				
				try
				{
					devVer = DeviceVersionAutoDetect();
				}
				catch (DeviceCommunicationException ex)
				{
					MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
					return;
				}
				finally
				{
					if (fLocked)
						ComInUse.Release();
				}

				DialogResult dialRes = MessageBox.Show("Версия подключенного устройства - " +  devVer + "\nпродолжить работу с этой версией устройства", "",
					MessageBoxButtons.YesNo);

				if (dialRes == DialogResult.Yes)
				{
					// DeviceVersionAutoSelect probes the device a second time and, through
					// SelectDataModel, builds the real Document under this lock.
					fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

					DeviceVersionAutoSelect();

					if (fLocked)
						ComInUse.Release();
				}
				else
				{
                    /* user doesn't want to continue, abort operation */
                    return;
				}
			}
			else
			{
                /* user doesn't want to auto-detect device version */
                string[] availFiles = null;

                // If the folder cannot be read, the error is shown and the dialog still opens,
                // with a null file list.
                try
				{
					availFiles = System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath + "\\Lib\\DataModels");
				}
				catch (Exception)
				{
					MessageBox.Show("модели данных устройств не найдены\nпапка: " + 
						System.Windows.Forms.Application.StartupPath + "\\Lib\\DataModels", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				}

				// A new dialog is built on every call. Its Selected and Canceled handlers close it
				// through this field.
				m_dataModelsDialog = new DataModelChooseDialog();
		
				m_dataModelsDialog.DDB_Selected += new DataModelChooseDialog.DDBSelectedEventHandler(dataModelsDialog_DDB_Selected);
				m_dataModelsDialog.DDB_Canceled += new DataModelChooseDialog.DDBDialogCanceled(dataModelsDialog_DDB_Canceled);

				m_dataModelsDialog.DDBFileList = availFiles;
				m_dataModelsDialog.UpdateDDBListView();

				m_dataModelsDialog.ShowDialog();
			}
		}

		private string DeviceVersionAutoDetect()
		{
			/* look for the appropriate model of the device */
			string[] availModelFiles = System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath + "\\Lib\\DataModels");
	
			// For each model file, a throwaway Document with the current port settings asks the
			// device whether its firmware matches. The first match returns the version read from
			// the device. A communication error from CheckWareVersion ends the scan and
			// propagates. If no file matches, the exception below is thrown, and OnNewDocument
			// shows it and aborts.
			for (int i = 0; i < availModelFiles.Length; i++)
			{
				Document docTry = new Document(CryptHandler.Discrypt(availModelFiles[i], 21), m_PortName, m_BaudRate, this);
						
				docTry.PortName = m_PortName;
				docTry.BaudRate = m_BaudRate;
				docTry.SlaveAddr = m_SlaveAddr;
			
				docTry.AcceptCommunucationOptions();
				
				if (docTry.CheckWareVersion())
				{ 
					return docTry.ReadWareVersion();
				}
			}
			throw new DeviceCommunicationException("Модель данных для версии подключенного устройства отсутствует");
		}

		private void DeviceVersionAutoSelect()
		{
			/* look for the appropriate model of the device */
			string[] availModelFiles = System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath + "\\Lib\\DataModels");
	
			// Probes in the same file order as DeviceVersionAutoDetect and loads the first match
			// through SelectDataModel. If nothing matches, it returns without selecting anything.
			for (int i = 0; i < availModelFiles.Length; i++)
			{
				Document docTry = new Document(CryptHandler.Discrypt(availModelFiles[i], 21), m_PortName, m_BaudRate, this);
						
				docTry.PortName = m_PortName;
				docTry.BaudRate = m_BaudRate;
				docTry.SlaveAddr = m_SlaveAddr;
			
				docTry.AcceptCommunucationOptions();
				
				if (docTry.CheckWareVersion())
				{ 
					SelectDataModel(availModelFiles[i]);
					return;
				}
			}
		}

		private void m_ToolStripButtonSave_Click(object sender, EventArgs e)
		{
			OnSaveDocument();
		}

		private void m_ToolStripButtonOpen_Click(object sender, EventArgs e)
		{
			OnOpenDocument();
		}

		private void DownloadAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DownloadTabsSettingsToDev(TabInclusionMode.All);		
		}

		private void UploadAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UploadTabsSettingsFromDev(TabInclusionMode.All);
		}

		private void UploadFromTerminal(TabInclusionMode InclMode)
		{
			if (m_Document != null)
			{
				// Only the wait cursor is set here. The calling Upload/Download wrappers restore
				// the default cursor after the lock is released.
				this.Cursor = Cursors.WaitCursor;

				if (InclMode == TabInclusionMode.Current)
				{
					DataTable dtPage = m_Document.GetDataPageTable(m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.DataPageName);
					
					// The Current mode asks the Document to refresh the table from the device and
					// then gives the view the Document's table for that page.
					m_Document.UpdateDataPageTableFromDevice(dtPage.TableName);
					m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.PageDataTable = m_Document.GetDataPageTable(dtPage.TableName);
				}

				if (InclMode == TabInclusionMode.Opened)
				{
					bool fProgressVis = false;

					// A progress window is shown only when more than one page is open. For
					// example, three open tabs give a Maximum of 3, with one increment per page
					// read.
					if (m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList.Count > 1)
					{
						m_ProgrForm = new DDBInterface.DownloadProgressForm();

						m_ProgrForm.m_ProgressBar.Maximum = m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList.Count;

						m_ProgrForm.Text = "Чтение";
						m_ProgrForm.Show();
						m_ProgrForm.Update();

						fProgressVis = true;
					}						
					
					for (int i = 0; i < m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList.Count; i++)
					{
						DataTable dtPage = m_Document.GetDataPageTable(m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].DataPageName);
						
						m_Document.UpdateDataPageTableFromDevice(dtPage.TableName);
						m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].PageDataTable = dtPage;
					
						if (fProgressVis)
							m_ProgrForm.IncrementProgress(null, null);
					}

					if (fProgressVis)
						m_ProgrForm.Close();
				}

				if (InclMode == TabInclusionMode.All)
				{
					List<DataTable> list = m_Document.GetSettingsTablesList();

					m_ProgrForm = new DDBInterface.DownloadProgressForm();

					m_ProgrForm.m_ProgressBar.Maximum = list.Count;

					m_ProgrForm.Text = "Чтение";
					m_ProgrForm.Show();
					m_ProgrForm.Update();

                    // In the All mode the Document reports each finished table through this event.
                    // Maximum is the number of settings tables, so the bar fills once
                    // LoadFromTerminal has transferred them all.
                    m_Document.DataTableTransferFinishedHandler += m_ProgrForm.IncrementProgress;

					m_Document.LoadFromTerminal();

					// After the full read, each open tab is given its refreshed table.
					for (int i = 0; i < m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList.Count; i++)
						m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].PageDataTable = m_Document.GetDataPageTable(m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].DataPageName);

					// Unsubscribed before the form is closed, so later transfers do not call into
					// a closed progress window.
					m_Document.DataTableTransferFinishedHandler -= m_ProgrForm.IncrementProgress;

					m_ProgrForm.Close();
				}

			}
		}

		private void DownloadToTerminal(TabInclusionMode InclMode)
		{
			if (m_Document != null)
			{
				this.Cursor = Cursors.WaitCursor;
							
				if (InclMode == TabInclusionMode.Current)
				{
					string dtPageName = m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.DataPageName;

					DataTable dtPage = m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.PageDataTable;

					// Writes the table as edited in the view, then reads the same page back. The
					// tab then shows what the device holds after the write.
					m_Document.DownloadDataPageTableToDevice(dtPage);
					
					m_Document.UpdateDataPageTableFromDevice(dtPageName);
					m_mainFrameClientArea.m_TabbedWorkArea.CurrentDataPage.PageDataTable = m_Document.GetDataPageTable(dtPageName);
				}

				if (InclMode == TabInclusionMode.Opened)
				{
					for (int i = 0; i < m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList.Count; i++)
					{
						// Each page is made the Document's current table before its view table is
						// written. The view then receives the Document's table without a
						// read-back.
						m_Document.SetCurrentDataPageTable(m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].DataPageName);
						
						m_Document.DownloadDataPageTableToDevice(m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].PageDataTable);
						
						m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].PageDataTable = 
							m_Document.GetDataPageTable(m_mainFrameClientArea.m_TabbedWorkArea.OpenDataList[i].DataPageName);
					}
				}

				if (InclMode == TabInclusionMode.All)
				{
					// The All mode hands the entire settings set to the Document.
					m_Document.SendToTerminal();
				}
			}
		}



		private void UploadTabsSettingsFromDev(TabInclusionMode InclMode)
		{
			// Cancel returns before the lock is taken. OK takes the lock, checks that the device
			// firmware matches the model, and then reads. A mismatch shows an error and starts
			// OnNewDocument. A DeviceCommunicationException shows its own message, and any other
			// exception shows a generic one. The finally releases the lock only if it was
			// acquired.
			DialogResult dialRes = MessageBox.Show("Текущий файл будет изменен, вы уверены что хотите продолжить?", "подтверждение действия", 
						MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			
			if (dialRes == DialogResult.Cancel) return;

			bool fLocked = false;
			try
			{		

				fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

				if (!m_Document.CheckWareVersion())
				{
					MessageBox.Show("Версия ПО подключенного устройства не совпадает с выбранной моделью данных.\nВыберите соответствующую версию устройства, если она недоступна, обратитесь в службу техподдержки", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					OnNewDocument();
					return;
				}

				UploadFromTerminal(InclMode);
			}
			catch (DeviceCommunicationException ex)
			{
				MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception)
			{
				MessageBox.Show("неизвестная ошибка", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
			finally
			{
				if (fLocked)
					ComInUse.Release();		
			}
			
			this.Cursor = Cursors.Default;
		}

		private void DownloadTabsSettingsToDev(TabInclusionMode InclMode)
		{
			// This mirrors UploadTabsSettingsFromDev in the write direction, with the same
			// confirmation, lock, version check and error handling, before DownloadToTerminal
			// runs.
			DialogResult dialRes = MessageBox.Show("Параметры устройства будут изменены, вы уверены что хотите продолжить?", "подтверждение действия", 
						MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				
			if (dialRes == DialogResult.Cancel) return;

			bool fLocked = false;
			try
			{
				fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

				if (!m_Document.CheckWareVersion())
				{
					MessageBox.Show("Версия ПО подключенного устройства не совпадает с выбранной моделью данных.\nВыберите соответствующую версию устройства, если она недоступна, обратитесь в службу техподдержки", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					OnNewDocument();
					return;
				}

				DownloadToTerminal(InclMode);
			}
			catch (DeviceCommunicationException ex)
			{
				MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
			catch (Exception)
			{
				MessageBox.Show("неизвестная ошибка", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
			finally
			{
				if (fLocked)
					ComInUse.Release();	
			}

			this.Cursor = Cursors.Default;
		}

		/* upload setting from device */
		private void ToolStripButtonUpLoad_Click(object sender, EventArgs e)
		{
			UploadTabsSettingsFromDev(TabInclusionMode.Current);
		}

		/* download settings to device */
		private void m_ToolStripButtonDownLoad_Click(object sender, EventArgs e)
		{
			DownloadTabsSettingsToDev(TabInclusionMode.Current);
		}

		#region help menu

		/* about box */
		private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
            string sAppName = "Vector Config";
			// The About box appends a fixed suffix to the same version string that is used in the
			// window title.
			string sVersion = m_VerStrFirstPart + ".9072015";
			string sCopyright = "ООО «Вектор Системы»";
			string sEmail = "support@vector-systems.example";

			string[] sAddInfo = new string[2]
			{
				"  Окно \"О программе.\"",
				"- Поддержка .NET Framwork 3.5."
			};

			AboutBox ab = new AboutBox(sAppName, sVersion, sCopyright, sEmail, sAddInfo);
			ab.ShowDialog();
		}

        #endregion

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnSaveDocument();
		}

        /* exit confirm */
        private void m_MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // OK disposes the form and lets the close go ahead. Cancel sets e.Cancel, so the
            // window stays open.
            if (MessageBox.Show("Вы хотите выйти?", "", 
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
				Dispose();
            else
                e.Cancel = true;
        }

		private void ToolStripMenuItemCompareParameters_Click(object sender, EventArgs e)
		{
			if (m_Document != null)
			{
				bool fLocked = false;
				try
				{		
					// The same lock and version check as the transfer commands guard the
					// comparison. Only DeviceCommunicationException is caught here.
					fLocked = ComInUse.WaitOne(2000, fExitSynchDomain);

					if (!m_Document.CheckWareVersion())
					{
						MessageBox.Show("Версия ПО подключенного устройства не совпадает с выбранной моделью данных.\nВыберите соответствующую версию устройства, если она недоступна, обратитесь в службу техподдержки", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
						OnNewDocument();
						return;
					}
					// The wait cursor is set only after the version check passes. The line after
					// the try block resets it on every path except the mismatch return.
					this.Cursor = Cursors.WaitCursor;

					m_Document.BuildComparisonForm();
				}
				catch (DeviceCommunicationException ex)
				{
					MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally 
				{
					if (fLocked)
						ComInUse.Release();
				}

				this.Cursor = Cursors.Default;
			}
		}

		private void ReadOpenedTabsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UploadTabsSettingsFromDev(TabInclusionMode.Opened);
		}

		private void WriteOpenedTabsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DownloadTabsSettingsToDev(TabInclusionMode.Opened);
		}

		private void ReadCurrentTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The menu command reuses the toolbar handler, so both run UploadTabsSettingsFromDev
			// in Current mode.
			ToolStripButtonUpLoad_Click(sender, e);
		}

		private void WriteCurrentTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Likewise, this menu item runs DownloadTabsSettingsToDev in Current mode through the
			// toolbar handler.
			m_ToolStripButtonDownLoad_Click(sender, e);
		}

		private void TalvaniaMainForm_Load(object sender, EventArgs e)
		{

		}

		private void m_mainFrameClientArea_Load(object sender, EventArgs e)
		{

		}
	}
}
