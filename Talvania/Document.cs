/*
 * Loads a device description XML from a file or a stream and turns its pages into DataTables of
 * string columns, all held in one DataSet. The DataSet also holds a device identification table
 * and, when a signal database is described, a table of user signal names. The file and stream
 * constructors run Init, which reads the header attributes, and MakeDocument must follow it: its
 * recursive parse copies set-group pages with shifted addresses, fills the enum dictionary and the
 * signal database, and loads plug-in assemblies from the application folder. The page tables are
 * then the shared state: they are read from or written to the device through one BasicDDBInterface
 * whose port is opened and closed around each transfer, saved as XML with schema, or compared with
 * fresh device readings.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;


using PortTransfer;
using DDBInterface;
using ModbusCoreNS;
using Ut = DDBInterface.DataConversionUtils;




namespace Talvania
{
	/// <summary>
	/// Holds one device description and the page tables derived from it. Most public methods assume
	/// a file or stream constructor has run Init and that MakeDocument has filled the DataSet.
	/// </summary>
	public class Document
	{
		#region Public nested types
		/// <summary>
		/// Signature of PluggedToolAdded; the args carry the toolItem name of the newly registered
		/// plug-in.
		/// </summary>
		public delegate void PluggedToolAddedEventHandler(object sender, UserInterfaceEventArgs args);  
		#endregion

		/// <summary>
		/// Raised once per distinct toolItem while MakeDocument parses PluggedInTool nodes, so
		/// subscribers must be attached before MakeDocument is called.
		/// </summary>
		public event PluggedToolAddedEventHandler PluggedToolAdded;


		#region Public constants
		public const string cs_TN_UserLogSigNames = "UserLogSigNames";
		
		/// <summary>
		/// Name of the one-row table holding the device ID and version from the header.
		/// </summary>
		public const string cs_TN_DevId = "DeviceFirmware_version";
		public const string cs_DevIdT_CN_Id = "ID";
		public const string cs_DevIdT_CN_Ver = "Ver";

		public const string cs_DevId_CN_wareVer = "wareVer";
		public const string cs_DevId_CN_DdbFileFormatRevision = "DdbFileFormatRevision";
		public const string cs_DevId_CN_wFlexLogic = "wFlexLogic";
		public const string cs_DevId_CN_wSetGroups = "wSetGroups";
		public const string cs_DevId_CN_SetGrNum = "SetGrNum";
		public const string cs_DevId_CN_AddrIncrementPerSetGr = "AddrIncrementPerSetGr";


		public const string cs_EnumDic_NodeTypeName = "EnumDictionary";
		public const string cs_EnumDic_CN_intValues = "intValues";

		public const string cs_SignalDB_NodeTypeName = "SignalDB";
		public const string cs_SignalTable_NodeName = "SigTable";
		public const string cs_SigGrTable_NodeName = "SigGrTable";
		#endregion

		/// <summary>
		/// After Init this holds only the header's inner XML, and the parse renames and clones
		/// nodes inside it, so it no longer matches the loaded file.
		/// </summary>
		private XmlDocument m_DDBDocument;
		private string m_DeviceID;  
		private string m_Version;
		private string m_WareVer;
		/// <summary>
		/// Shared store of every page table, keyed by the page's final nodeID including any
		/// set-group suffix.
		/// </summary>
		private DataSet m_XDataSet;
		private BasicDDBInterface m_DDBInterface;
		private string m_DocName;

		private string m_PortName;
		private int m_BaudRate;
		private byte m_SlaveAddr;

		/// <summary>
		/// Keyed by page name; a page gets an entry only when its autoUpdate attribute is exactly
		/// "true" or "false".
		/// </summary>
		SortedList<string, bool> m_PageAutoupdatePropertyList;
		/// <summary>
		/// Keyed by toolItem, holding the PluggedInTool node; UserActivatedPlugin reloads the
		/// assembly from this node each time.
		/// </summary>
		public SortedList<string, XmlNode> m_PluginPropetryTablesList;
		/// <summary>
		/// Keyed by DicEnum_ type name; FillDataTable can use an entry only if the EnumDictionary
		/// node comes before the pages that refer to it, because the parse follows document order.
		/// </summary>
		private SortedList<string, CEnumDicItem> m_EnumDictionary;

		public LogSigDeviceInterface m_LogSigDevI;
		public FlexLogicSigDB m_LogSigDB;
		public XmlNode m_MeasuringNode;

		/// <summary>
		/// 0 when the header has three attributes or fewer; only from revision 1 are the flex-logic
		/// and set-group attributes read.
		/// </summary>
		public int m_DdbFormatRev;
		public bool m_fWithFlexLogic;
		/// <summary>
		/// Count of set groups to create for roots marked fCopyPerSetGr; 0 when the attribute is
		/// absent.
		/// </summary>
		public int m_SetGrNum;
		/// <summary>
		/// Address offset added per set group: group k (counted from 0) gets k times this value
		/// added to each item address.
		/// </summary>
		public int m_AddrIncrementPerSetGr;

		public TalvaniaMainForm m_ParentForm;

		/// <summary>
		/// Invoked with null args after UpdateDataPageTableFromDevice has read every row of a page.
		/// </summary>
		public EventHandler DataTableTransferFinishedHandler;


		
		#region Enum types dictionary Item
		/// <summary>
		/// One enum dictionary entry: Values is later written into an item's ValRng attribute and
		/// intValues into its Frmt attribute.
		/// </summary>
		private class CEnumDicItem
		{
			public string Values;
			public string intValues;

			public CEnumDicItem(string namesValues, string integerValues)
			{
				Values = namesValues;
				intValues = integerValues;
			}
		}	
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves the port settings unset and does not call Init, so the DataSet, the DDB interface
		/// and the lookup lists stay null until they are set some other way.
		/// </summary>
		public Document(TalvaniaMainForm ParentForm)
		{	
			m_DDBDocument = new XmlDocument();		
			m_LogSigDB = new FlexLogicSigDB();
			m_LogSigDevI = new LogSigDeviceInterface();
			m_ParentForm = ParentForm;
		}

		/// <summary>
		/// Slave address defaults to 1. Load throws on a missing file or malformed XML before Init
		/// runs.
		/// </summary>
		public Document(string DDBFile, string PortName, int BaudRate,
			            TalvaniaMainForm ParentForm)
		{
			m_SlaveAddr = 1;
			m_PortName = PortName;
			m_BaudRate = BaudRate;

			m_DDBDocument = new XmlDocument();
			m_LogSigDB = new FlexLogicSigDB();
			m_LogSigDevI = new LogSigDeviceInterface();
			m_ParentForm = ParentForm;
			m_DDBDocument.Load(DDBFile);
			Init();		
		}

		/// <summary>
		/// Same as the file constructor, but the XML is read from the given stream.
		/// </summary>
		public Document(Stream ddbStream, string PortName, int BaudRate,
			            TalvaniaMainForm ParentForm)
		{
			m_SlaveAddr = 1;
			m_PortName = PortName;
			m_BaudRate = BaudRate;
			m_DDBDocument = new XmlDocument();
			m_LogSigDB = new FlexLogicSigDB();
			m_LogSigDevI = new LogSigDeviceInterface();
			m_ParentForm = ParentForm;
			m_DDBDocument.Load(ddbStream);
			Init();		
		}
        #endregion


		#region Public Properities
		public XmlDocument DDBDocument
		{
			get
			{
				return m_DDBDocument;
			}
		}
		public DataSet XDocument
		{
			get
			{
				return m_XDataSet;
			}
			set
			{
				m_XDataSet = value;
			}
		}
		/// <summary>
		/// Setters only store the value; AcceptCommunucationOptions must be called before a new
		/// port or slave address reaches the DDB interface.
		/// </summary>
		public string PortName
		{
			set
			{
				m_PortName=value;
			}
		}
		public int BaudRate
		{
			set
			{
				m_BaudRate = value;
			}
		}
		public byte SlaveAddr
		{
			set
			{
				m_SlaveAddr = value;
			}
		}
		public string WareVersion
		{
			get
			{
				return m_WareVer;
			}
		}
		#endregion

		
		/// <summary>
		/// Must run before anything else because it replaces the loaded document with its inner
		/// content. The first node of the loaded document must be the header element carrying
		/// deviceID, ver and wareVer; a missing attribute fails with a NullReferenceException.
		/// </summary>
		private void Init()
		{
			m_DeviceID = m_DDBDocument.FirstChild.Attributes["deviceID"].Value;
			m_Version = m_DDBDocument.FirstChild.Attributes["ver"].Value;
			m_WareVer = m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_wareVer].Value;
			
			// More than three attributes marks a newer header, and DdbFileFormatRevision must then
			// be present and numeric, otherwise parsing throws.
			if (m_DDBDocument.FirstChild.Attributes.Count > 3)
			{
				m_DdbFormatRev = int.Parse(m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_DdbFileFormatRevision].Value);

				if (m_DdbFormatRev >= 1)
				{
					// wFlexLogic must exist from revision 1; only the exact value "+" turns flex
					// logic on.
					if (m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_wFlexLogic].Value == "+")
						m_fWithFlexLogic = true;
					else
						m_fWithFlexLogic = false;

					if (m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_SetGrNum] != null)
						m_SetGrNum = int.Parse(m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_SetGrNum].Value);
					else
						m_SetGrNum = 0;

					if (m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_AddrIncrementPerSetGr] != null)
						m_AddrIncrementPerSetGr = Ut.ParseInt32_Allow0x(m_DDBDocument.FirstChild.Attributes[cs_DevId_CN_AddrIncrementPerSetGr].Value);
					else
						m_AddrIncrementPerSetGr = 0;

				}
			}
			else
				m_DdbFormatRev = 0;


			// Drops the header element: its inner XML becomes the whole document, so FirstChild
			// afterwards is the first element inside it. MakeDocument and the terminal methods
			// start from that element, and LoadXml needs the inner XML to have a single root
			// element.
			m_DDBDocument.LoadXml(m_DDBDocument.FirstChild.InnerXml);


			m_XDataSet = new DataSet();

			// Builds the port from the fields set by the constructor; no page table is selected
			// until SetCurrentDataPageTable is called.
			InitDDBInterface(new PortTransfer.PortTransfer(m_PortName, m_BaudRate), null, m_SlaveAddr);

			m_PageAutoupdatePropertyList = new SortedList<string, bool>();
	
			m_PluginPropetryTablesList = new SortedList<string, XmlNode>();

			m_EnumDictionary = new SortedList<string, CEnumDicItem>();

			//---DeviceVersionTable------------
			DataTable DataPageTable = new DataTable(cs_TN_DevId);

			DataColumn DataId = new DataColumn(cs_DevIdT_CN_Id, Type.GetType("System.String"));
			DataColumn DataVer = new DataColumn(cs_DevIdT_CN_Ver, Type.GetType("System.String"));
					
			DataPageTable.Columns.Add(DataId);
			DataPageTable.Columns.Add(DataVer);

			DataRow DataRow = DataPageTable.NewRow();

			DataRow[cs_DevIdT_CN_Id] = m_DeviceID;
			DataRow[cs_DevIdT_CN_Ver] = m_Version;
			DataPageTable.Rows.Add(DataRow);

			//add table to data storage
			m_XDataSet.Tables.Add(DataPageTable);
		}

		/// <summary>
		/// User signals are the last m_UserSigNum names of m_SigAr. For example, 40 names with 8
		/// user signals gives start 32, and rows 0 to 7 hold names 32 to 39.
		/// </summary>
		private void AddUserSignalsTableToDataSet()
		{
			#region добавление ее в XData
			DataTable DataPageTable = new DataTable(cs_TN_UserLogSigNames);

			// An unnamed column gets the default name Column1 when added; all readers use index 0,
			// so the name does not matter.
			DataColumn DataCol = new DataColumn();
			DataPageTable.Columns.Add(DataCol);

			// add rows
			int start = m_LogSigDB.m_SigAr.Length - m_LogSigDB.m_UserSigNum;
			for (int i = 0; i < m_LogSigDB.m_UserSigNum; i++)
			{
				DataRow DataRow = DataPageTable.NewRow();
				DataRow[0] = m_LogSigDB.m_SigAr[start + i];			
				DataPageTable.Rows.Add(DataRow);
			}

			//add table to data storage
			m_XDataSet.Tables.Add(DataPageTable);
			#endregion		
		}

		/// <summary>
		/// Rewrites the existing rows in place, so the table must already exist with at least
		/// m_UserSigNum rows. Adding a second table with the same name would throw instead.
		/// </summary>
		public void UpdateUserSigTable()
		{
			int start = m_LogSigDB.m_SigAr.Length - m_LogSigDB.m_UserSigNum;
			DataTable DataPageTable = this.m_XDataSet.Tables[cs_TN_UserLogSigNames];
			for (int i = 0; i < m_LogSigDB.m_UserSigNum; i++) 
				DataPageTable.Rows[i][0] = m_LogSigDB.m_SigAr[start + i];
		}

		

		/// <summary>
		/// Reverse of UpdateUserSigTable: row i of the given DataSet's table goes into slot Length
		/// - m_UserSigNum + i of m_SigAr. The table must have at least m_UserSigNum rows.
		/// </summary>
		public void ReadUserSignalsFromDataSet(DataSet dataSet)
		{ 
			// A model without a SignalDB has no signal array and no user signals: nothing is read.
			DataTable userSigTable = dataSet.Tables[cs_TN_UserLogSigNames];
			for (int i = 0; i < m_LogSigDB.m_UserSigNum; i++) 
				m_LogSigDB.m_SigAr[m_LogSigDB.m_SigAr.Length - m_LogSigDB.m_UserSigNum + i] = (string)userSigTable.Rows[i][0];
		}
		

		/// <summary>
		/// Parses from the root left by Init, with no address offset and an empty name suffix. The
		/// flex-logic synchronizer is added only after all tables exist.
		/// </summary>
		public void MakeDocument()
		{
			XmlNode RootNode = m_DDBDocument.FirstChild;
			ParseIntoDataTable(ref RootNode, 0, new StringBuilder(""));
			if (m_fWithFlexLogic)
			{
				m_ParentForm.AddFlexLogicSynchronizer();
			}
		}

		/// <summary>
		/// Closes the current port before replacing it, so a port opened by the old settings is not
		/// left behind.
		/// </summary>
		public void AcceptCommunucationOptions()
		{
			m_DDBInterface.PortClose();
			m_DDBInterface.PCPort = new PortTransfer.PortTransfer(m_PortName, m_BaudRate);
			m_DDBInterface.SlaveAddress = m_SlaveAddr;
		}

		public void SetCurrentDataPageTable(string PageName)
		{
			// Tables returns null for an unknown name, and that null is passed on as the current
			// page.
			m_DDBInterface.PageDataTable = m_XDataSet.Tables[PageName];
		}
		

		public bool CheckIfAutoUpdateNesessery(string PageName)
		{
			// The SortedList indexer throws KeyNotFoundException for a page whose autoUpdate was
			// neither "true" nor "false".
			return m_PageAutoupdatePropertyList[PageName];
		}

		public void SaveDocument(string Filename)
		{
			// FileMode.Create overwrites an existing file. The schema is written too, so reading
			// the file back restores the columns and primary keys.
			FileStream xmlFile = new FileStream(Filename, FileMode.Create);
			try
			{
				m_XDataSet.WriteXml(xmlFile, XmlWriteMode.WriteSchema);
			}
			finally
			{
				xmlFile.Close();
			}

			
		}


		#region ParseIntoDataTable
		/// <summary>
		/// Dispatches on nodeType. A page becomes a table; a root recurses into its children; the
		/// remaining types set up handlers, plug-ins, the signal database or the enum dictionary.
		/// XMLnode is passed by ref so a copied root can hand its last clone back to the caller's
		/// sibling loop.
		/// </summary>
		private void ParseIntoDataTable(ref XmlNode XMLnode, int AddrToAdd, StringBuilder StrToAddToTableName)
		{
			//page (содержащая данные хранимые в устройстве)
			if (XMLnode.Attributes["nodeType"].Value == "page")
			{
				// The suffix is written into the XML attribute itself, so LoadFromTerminal and
				// SendToTerminal later find the table under the same name. Example: "Config" with
				// suffix " гр2" becomes "Config гр2".
				XMLnode.Attributes["nodeID"].Value = XMLnode.Attributes["nodeID"].Value + StrToAddToTableName.ToString();
				DataTable DataPageTable = DefineNewDataPageTable(XMLnode.Attributes["nodeID"].Value);
				FillDataTable(XMLnode, DataPageTable, AddrToAdd);				
				// A second page with the same final name makes this Add throw, and so does the
				// autoUpdate list Add below.
				m_XDataSet.Tables.Add(DataPageTable);

				if (XMLnode.Attributes["autoUpdate"].Value == "false")
					m_PageAutoupdatePropertyList.Add(XMLnode.Attributes["nodeID"].Value, false);
				if (XMLnode.Attributes["autoUpdate"].Value == "true")
					m_PageAutoupdatePropertyList.Add(XMLnode.Attributes["nodeID"].Value, true);
		    }

			
			// root нода в файле описания устройств, содвердит несколько дочерних page, может --
			// быть помечена как fCopyPerSetGr что значит что все page которые будут добавлены
			// после разбора ноды должны быть инкрементированы по адресу на количество групп сигнатур
			// в измерительном блоке определенное параметром AddrIncrementPerSetGr и скопированы
			// по количеству групп уставок определенных параметром SetGrNum, если fCopyPerSetGr не ставится
			// групп уставок копирует по одной штуке
			if (XMLnode.Attributes["nodeType"].Value == "root")
			{
				// Shares the caller's builder unless the root is copied per set group. Only in
				// that case is the builder changed later, and a new builder is made for it here,
				// so the caller's suffix stays intact.
				StringBuilder NewStrToAddToTableName = StrToAddToTableName;

				// генерируем таблицы для каждого набора уставок
				int SetGrNum = 1;
				bool fCopyPerSetGr = false;
				string oldpagename = "";

				if (Ut.CheckIfAttribExistAndCheckIfEqualToValue(XMLnode, "fCopyPerSetGr", "+"))
				{
					SetGrNum = m_SetGrNum;
					fCopyPerSetGr = true;
					// Remembers the root's own name, because each pass below overwrites it with
					// the name plus the group number.
					oldpagename = XMLnode.Attributes["nodeID"].Value;
					NewStrToAddToTableName = new StringBuilder(StrToAddToTableName.ToString() + " гр1");
				}

				// leave addresses of set group 1, and increment addresses for consecutive groups 
				int i = 0;
				XmlNode NodeToProcess;
				XmlNode lastProcessedNode = XMLnode;

				// Runs once per set group, walking a chain of the root followed by its clones.
				// Without fCopyPerSetGr, SetGrNum stays 1 and there is exactly one pass. With
				// SetGrNum 0 the guard below is never true, and the loop still ends after one
				// pass.
				do
				{
					XmlNode pageNode = lastProcessedNode;
					XmlNode RFChildNode = pageNode.FirstChild;

					// создаем копии для групп уставок отличающихся только адресом этих уставок
					if (i < SetGrNum - 1 && fCopyPerSetGr)
					{
						// the same as XMLnode
						XmlNode tempParentNode = pageNode.ParentNode;
						// The clone is taken from pageNode before it is parsed. XMLnode and its
						// pages are renamed once group 1 is parsed, so copying them would carry
						// the changed names into the later groups.
						XmlNode newXMLnode = pageNode.Clone();
						// Putting the clone right after pageNode makes it the NextSibling taken at
						// the end of this pass. For SetGrNum 3, the passes handle the root, its
						// clone, and that clone's clone, and the last pass makes no copy.
						tempParentNode.InsertAfter(newXMLnode, pageNode);
					}

					if (RFChildNode != null)
					{
						do
						{
							// Example: with AddrIncrementPerSetGr 100 and no outer offset, pages
							// in the third pass (i = 2) get 200 added to every item address.
							ParseIntoDataTable(ref RFChildNode, AddrToAdd + m_AddrIncrementPerSetGr * i,
								NewStrToAddToTableName);
							// The recursive call may have replaced RFChildNode through ref with
							// the last clone of a nested copied root, so NextSibling continues
							// after all of its clones instead of parsing them again.
							if (RFChildNode != null)
								RFChildNode = RFChildNode.NextSibling;
						}
						while (RFChildNode != null);
					}								

					i++;					

					// записываем в имя номер группы уставок
					if (fCopyPerSetGr == true)
					{
						// Example: a root named "Set" is renamed "Set1" after the first pass and
						// its clone "Set2" after the second. The suffix's last character moves
						// from 1 to 2 so the next group's pages get the next number.
						pageNode.Attributes["nodeID"].Value = oldpagename + i.ToString();
						NewStrToAddToTableName[NewStrToAddToTableName.Length - 1] = (i + 1).ToString()[0];
					}

					NodeToProcess = pageNode;
					pageNode = pageNode.NextSibling;
					lastProcessedNode = pageNode;
					
				} while (i < SetGrNum); 
				
				// Hands the last node of the group chain back through ref, so the caller's sibling
				// walk resumes after the clones.
				XMLnode = NodeToProcess;


				// if there was just 1 loop cycle. root node contains a number
				// of pages, say Configuration, measured values, contructors should process
				// this root node and continue ...
				// or if this root node contains more than 1 group of setup values
				// stop processing and exit
				if (SetGrNum > 1 && XMLnode == null)
					return;
			}


			// ?Устаревшая структура могущая содержать команды для пользовательского интерфейса
			if (XMLnode.Attributes["nodeType"].Value == "SpecFormatSheet")
			{		
				// Handler registration for the older format sheet; a missing assembly or failing
				// setup aborts the whole parse.
				ProcessAddSpecFormatsHandles(XMLnode);
			}

			// подключаемый инструмент
			if (XMLnode.Attributes["nodeType"].Value == "PluggedInTool")
			{		
				// Failures are handled inside ProcessPluggedInTool, except a missing assembly,
				// which throws and ends the parse.
				ProcessPluggedInTool(XMLnode);     
			}

			// описание сигналов (дискретных и других) устройства
			if (XMLnode.Attributes["nodeType"].Value == cs_SignalDB_NodeTypeName)
			{
				// FillSignalDB must run first: the user signal table takes its row count and names
				// from the database it fills.
				FillSignalDB(XMLnode);		
				AddUserSignalsTableToDataSet();
			}

			// описание перечислимых типов используемых в файле которые будут использоваться для соответствия
			// значений типа numeric значениями типа enum "пользователей" файла
			if (XMLnode.Attributes["nodeType"].Value == cs_EnumDic_NodeTypeName)
				FillEnumDictionary(XMLnode);

		}


		#endregion

		#region private/protected Methods

		



		private void InitDDBInterface(PortTransfer.PortTransfer Port, DataTable PageDataTable, byte SlaveAddress)
		{
			m_DDBInterface = new BasicDDBInterface();
			m_DDBInterface.PCPort = Port;
			m_DDBInterface.PageDataTable = PageDataTable;
			m_DDBInterface.SlaveAddress = SlaveAddress;
		}

		private void FillDataTable(XmlNode XMLNode, DataTable DataTableToFill, int AddrToAdd)
		{
			for (int i = 0; i < XMLNode.ChildNodes.Count; i++)
			{				
				// Only item and refItem children become rows; every other child of the page is
				// skipped.
				if (   XMLNode.ChildNodes[i].Attributes["nodeType"].Value == "item" 
					| XMLNode.ChildNodes[i].Attributes["nodeType"].Value == "refItem")
				{
					DataRow DataRow = DataTableToFill.NewRow();
					DataRow["Name"] = XMLNode.ChildNodes[i].Attributes["Name"].Value;
					DataRow["Type"] = XMLNode.ChildNodes[i].Attributes["Type"].Value;
					DataRow["Unit"] = XMLNode.ChildNodes[i].Attributes["Unit"].Value;
					DataRow["StpOfChg"] = XMLNode.ChildNodes[i].Attributes["StpOfChg"].Value;

					if (XMLNode.ChildNodes[i].Attributes["Type"].Value.Contains("DicEnum_"))
					{
						// A DicEnum_ type missing from the dictionary keeps its original Type
						// string and its original ValRng, Frmt and DefVal.
						if (m_EnumDictionary.ContainsKey(XMLNode.ChildNodes[i].Attributes["Type"].Value))
						{
							// устанавливаем значения для диапазона если таковое есть в словаре перечислений
							XMLNode.ChildNodes[i].Attributes["ValRng"].Value = m_EnumDictionary[XMLNode.ChildNodes[i].Attributes["Type"].Value].Values;
							XMLNode.ChildNodes[i].Attributes["Frmt"].Value = m_EnumDictionary[XMLNode.ChildNodes[i].Attributes["Type"].Value].intValues;
							DataRow["Type"] = "enum";

							string DefaultValue = XMLNode.ChildNodes[i].Attributes["DefVal"].Value;
							int DefaultIntValue = 0;
							bool fShouldContinue = false;
							// An empty default is treated as integer 0, and a default starting
							// with a digit is parsed as an integer. Both are then turned into the
							// matching enum name below. A default that is already a name is kept
							// as it is.
							if (DefaultValue == "")
							{
								fShouldContinue = true;
							}
							else if (Char.IsDigit(DefaultValue[0]))
							{
								DefaultIntValue = int.Parse(DefaultValue);
								fShouldContinue = true;
							}
							else if (DefaultValue.Contains("DevRng:"))
							{
								int t = 0;
								while (t < DefaultValue.Length)
								{
									if (Char.IsDigit(DefaultValue[t]))
										break;
									t++;
								}
								// Parses from the first digit onward. Example: "DevRng:5" stops at
								// '5', so the value is parsed from "5" and the name is looked up
								// through both ValRng and Frmt.
								int RqIntValue = Ut.ParseInt32_Allow0x(DefaultValue.Substring(t));
								XMLNode.ChildNodes[i].Attributes["DefVal"].Value = Ut.getEnumStringValueFromIntValue(XMLNode.ChildNodes[i].Attributes["ValRng"].Value,  
																												XMLNode.ChildNodes[i].Attributes["Frmt"].Value,
																												RqIntValue);

							}

							if (fShouldContinue)
							{
								XMLNode.ChildNodes[i].Attributes["DefVal"].Value = Ut.GetStrValueFromEnumStr(XMLNode.ChildNodes[i].Attributes["ValRng"].Value,
																				DefaultIntValue);
							}
						}
					}

					

					DataRow["ValRng"] = XMLNode.ChildNodes[i].Attributes["ValRng"].Value;
					DataRow["DefVal"] = XMLNode.ChildNodes[i].Attributes["DefVal"].Value;
					DataRow["ROnly"] = XMLNode.ChildNodes[i].Attributes["ROnly"].Value;
					// The stored address is the decimal string of the parsed address plus the
					// group offset. Example: "100" with an offset of 50 becomes "150".
					DataRow["Addr"] = (Ut.ParseInt32_Allow0x(XMLNode.ChildNodes[i].Attributes["Addr"].Value) + AddrToAdd).ToString();

					DataRow["Frmt"] = XMLNode.ChildNodes[i].Attributes["Frmt"].Value;
					DataRow["Fpar1"] = XMLNode.ChildNodes[i].Attributes["Fpar1"].Value;
					DataRow["Fpar2"] = XMLNode.ChildNodes[i].Attributes["Fpar2"].Value;
					DataRow["Fpar3"] = XMLNode.ChildNodes[i].Attributes["Fpar3"].Value;
					DataRow["RFnc"] = XMLNode.ChildNodes[i].Attributes["RFnc"].Value;
					DataRow["WFnc"] = XMLNode.ChildNodes[i].Attributes["WFnc"].Value;
					// Value starts as the default, which may already have been rewritten to an
					// enum name above. Status "None" marks a row as not yet transferred.
					DataRow["Value"] = XMLNode.ChildNodes[i].Attributes["DefVal"].Value;

					DataRow["legenda"] = XMLNode.ChildNodes[i].Attributes["legenda"].Value;

					DataRow["Status"] = "None";
					DataTableToFill.Rows.Add(DataRow);
					
				}				
			}			
		}

		
		/// <summary>
		/// Every entry name must contain DicEnum_. Any failure, including a duplicate name, shows a
		/// message and stops reading the rest of the entries, but the entries added before it stay
		/// in the dictionary.
		/// </summary>
		private void FillEnumDictionary(XmlNode BaseNode)
		{
			try
			{
				XmlNode CurrentNode = BaseNode;
				for (int i = 0; i < BaseNode.ChildNodes.Count; i++)
				{
					if (!CurrentNode.ChildNodes[i].Attributes["Name"].Value.Contains("DicEnum_"))
						throw new Exception("Недопустимое имя перечисления");
					
					// Without intValues the entry stores an empty string, and that empty string
					// later goes into the item's Frmt.
					if (CurrentNode.ChildNodes[i].Attributes[cs_EnumDic_CN_intValues] != null)
					{			
						m_EnumDictionary.Add(CurrentNode.ChildNodes[i].Attributes["Name"].Value, 
											 new CEnumDicItem(CurrentNode.ChildNodes[i].Attributes["Value"].Value, CurrentNode.ChildNodes[i].Attributes[cs_EnumDic_CN_intValues].Value));
					}
					else
					{
						m_EnumDictionary.Add(CurrentNode.ChildNodes[i].Attributes["Name"].Value,
											 new CEnumDicItem(CurrentNode.ChildNodes[i].Attributes["Value"].Value, ""));
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("ошибка в словаре перечислений, " + e.ToString(), "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		//signal database
		private void FillSignalDB(XmlNode BaseNode)
		{   
			// These header attributes are parsed outside the try, so a missing or malformed one
			// aborts the whole parse. Errors inside a child only show a message and move on to the
			// next child.
			m_LogSigDB.m_UserSigNum = int.Parse(BaseNode.Attributes["DevExtSigNum"].Value);
			m_LogSigDevI.IntSigNumAddr = (ushort)Ut.ParseInt32_Allow0x(BaseNode.Attributes["IntSigNumAddr"].Value);
			m_LogSigDevI.IntSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(BaseNode.Attributes["IntSigAddr0"].Value);
			m_LogSigDevI.ExtSigNum = (ushort)Ut.ParseInt32_Allow0x(BaseNode.Attributes["ExtSigNum"].Value);
			m_LogSigDevI.ExtSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(BaseNode.Attributes["ExtSigAddr0"].Value);

			for (int i = 0; i < BaseNode.ChildNodes.Count; i++)
			{
				try
				{
					XmlNode node = BaseNode.ChildNodes[i];
					// table of signal names
					if (node.Name == cs_SignalTable_NodeName)
					{
						// The names keep document order, so a signal's index in m_SigAr is its
						// position inside SigTable.
						string[] Names = new string[node.ChildNodes.Count];
						for (int j = 0; j < node.ChildNodes.Count; j++)
							Names[j] = node.ChildNodes[j].Attributes["Name"].Value;
						m_LogSigDB.m_SigAr = Names;
					}
					// table of signal groups
					if (node.Name == cs_SigGrTable_NodeName)
					{
						string[] Names = new string[node.ChildNodes.Count];
						int[] Sizes = new int[node.ChildNodes.Count];
						for (int j = 0; j < node.ChildNodes.Count; j++)
						{
							Names[j] = node.ChildNodes[j].Attributes["Name"].Value;
							Sizes[j] = int.Parse(node.ChildNodes[j].Attributes["SigNum"].Value);
						}

						m_LogSigDB.m_GrAr = Names;
						m_LogSigDB.m_SigGrSizeAr = Sizes;

						// Start offsets are running sums of the group sizes. Sizes 8, 16 and 4
						// give starts 0, 8 and 24 and a total of 28, which must not exceed the
						// number of signal names.
						int GrStart = 0;
						m_LogSigDB.m_SigGrStartAr = new int[node.ChildNodes.Count];
						for (int k = 0; k < m_LogSigDB.m_SigGrSizeAr.Length; k++)
						{
							m_LogSigDB.m_SigGrStartAr[k] = GrStart;
							GrStart += m_LogSigDB.m_SigGrSizeAr[k];
						}
						// The check uses the current m_SigAr, which holds the SigTable names only
						// if that child was read before this one.
						if (GrStart > m_LogSigDB.m_SigAr.Length)
							throw new Exception("Inconsistency in LogSigDB");
					}
				}
				catch (Exception e)
				{
					MessageBox.Show("ошибка в таблице сигналов, " + e.ToString(), "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// All 17 columns hold strings. Name is the primary key, so two items with the same name in
		/// one page make Rows.Add throw, and device reads look items up by name.
		/// </summary>
		private DataTable DefineNewDataPageTable(string TableName)
		{
			DataTable DataPageTable = new DataTable(TableName);

			DataColumn DataName = new DataColumn("Name", Type.GetType("System.String"));
			DataColumn DataType = new DataColumn("Type", Type.GetType("System.String"));
			DataColumn DataUnit = new DataColumn("Unit", Type.GetType("System.String"));
			DataColumn DataStpOfChg = new DataColumn("StpOfChg", Type.GetType("System.String"));
			DataColumn DataValRng = new DataColumn("ValRng", Type.GetType("System.String"));
			DataColumn DataDefVal = new DataColumn("DefVal", Type.GetType("System.String"));
			DataColumn DataROnly = new DataColumn("ROnly", Type.GetType("System.String"));
			DataColumn DataAddr = new DataColumn("Addr", Type.GetType("System.String"));
			DataColumn DataFrmt = new DataColumn("Frmt", Type.GetType("System.String"));
			DataColumn DataFpar1 = new DataColumn("Fpar1", Type.GetType("System.String"));
			DataColumn DataFpar2 = new DataColumn("Fpar2", Type.GetType("System.String"));
			DataColumn DataFpar3 = new DataColumn("Fpar3", Type.GetType("System.String"));
			DataColumn DataRFnc = new DataColumn("RFnc", Type.GetType("System.String"));
			DataColumn DataWFnc = new DataColumn("WFnc", Type.GetType("System.String"));
			DataColumn DataValue = new DataColumn("Value", Type.GetType("System.String"));
			DataColumn Datalegenda = new DataColumn("legenda", Type.GetType("System.String"));
			DataColumn DataStatus = new DataColumn("Status", Type.GetType("System.String"));

			DataPageTable.Columns.Add(DataName);
			DataPageTable.Columns.Add(DataType);
			DataPageTable.Columns.Add(DataUnit);
			DataPageTable.Columns.Add(DataStpOfChg);
			DataPageTable.Columns.Add(DataValRng);
			DataPageTable.Columns.Add(DataDefVal);
			DataPageTable.Columns.Add(DataROnly);
			DataPageTable.Columns.Add(DataAddr);
			DataPageTable.Columns.Add(DataFrmt);
			DataPageTable.Columns.Add(DataFpar1);
			DataPageTable.Columns.Add(DataFpar2);
			DataPageTable.Columns.Add(DataFpar3);
			DataPageTable.Columns.Add(DataRFnc);
			DataPageTable.Columns.Add(DataWFnc);
			DataPageTable.Columns.Add(DataValue);
			DataPageTable.Columns.Add(Datalegenda);
			DataPageTable.Columns.Add(DataStatus);

			//define primary key
			DataColumn[] PrimaryKeyColumns = new DataColumn[1];  
			PrimaryKeyColumns[0] = DataName;
			DataPageTable.PrimaryKey = PrimaryKeyColumns;

			return DataPageTable;
		}

		/// <summary>
		/// Returns null for an unknown page name.
		/// </summary>
		public DataTable GetDataPageTable(string DataPageName)
		{
			return m_XDataSet.Tables[DataPageName];
		}

		public void UpdateDataPageTableFromDevice(string DataPageName)
		{
			DataTable DataPageTable = m_XDataSet.Tables[DataPageName];

			// set current datapage for modbus commands
			SetCurrentDataPageTable(DataPageName);

			// The port is open only while the rows are read. The finally closes it even if a read
			// throws, but then the finished handler is not raised, and the rows read so far keep
			// their new values.
			m_DDBInterface.PortOpen();

			try
			{
				for (int i = 0; i < DataPageTable.Rows.Count; i++)
				{
					DataPageTable.Rows[i]["Value"] = m_DDBInterface.ReadInfo((string)DataPageTable.Rows[i]["Name"]);
					DataPageTable.Rows[i]["Status"] = "None";			
				}
			}
			finally
			{
				m_DDBInterface.PortClose();
			}

			if (DataTableTransferFinishedHandler != null)
				DataTableTransferFinishedHandler(this, null);

			
		}

		
		/// <summary>
		/// Compares the device against the wareVer attribute from the header, with the port open
		/// only for this call.
		/// </summary>
		public bool CheckWareVersion()
		{
			m_DDBInterface.PortOpen();
			try
			{
				return m_DDBInterface.CheckWareVersion(m_WareVer);
			}
			finally
			{
				m_DDBInterface.PortClose();
			}
		}

		private DataTable UploadDataPageTableFromDevice(string DataPageName)
		{
			// Works on a copy, so the stored table keeps the file values while the copy gets the
			// device values for comparison.
			DataTable DataPageTable = m_XDataSet.Tables[DataPageName].Copy();

			// set current datapage for modbus commands
			SetCurrentDataPageTable(DataPageName);

			m_DDBInterface.PortOpen();

			try
			{
				for (int i = 0; i < DataPageTable.Rows.Count; i++)
				{
					DataPageTable.Rows[i]["Value"] = m_DDBInterface.ReadInfo((string)DataPageTable.Rows[i]["Name"]);
					DataPageTable.Rows[i]["Status"] = "None";			
				}
			}
			finally
			{
				m_DDBInterface.PortClose();
			}

			return DataPageTable;
		}

		public void DownloadDataPageTableToDevice(DataTable DataPageTable)
		{
			// set current datapage for modbus commands
			SetCurrentDataPageTable(DataPageTable.TableName);

			// Each row's Value is sent by name. The current page is chosen by the table's name, so
			// the passed table should carry the same name as a table in the DataSet.
			m_DDBInterface.PortOpen();

			try
			{
				for (int i = 0; i < DataPageTable.Rows.Count; i++)
				{
					
					m_DDBInterface.SendInfo((string)DataPageTable.Rows[i]["Name"], (string)DataPageTable.Rows[i]["Value"]);
					DataPageTable.Rows[i]["Status"] = "None";			
				}
			}
			finally
			{
				m_DDBInterface.PortClose();
			}

		}

		
		/// <summary>
		/// The instance is created only as a check: a missing parameterless constructor or a
		/// failing one shows a message and the tool is not registered. A type that is not found is
		/// skipped silently.
		/// </summary>
		private void ProcessPluggedInTool(XmlNode XMLnode)
		{
			Assembly assembly;
			try
			{
				assembly = Assembly.LoadFile(GetPlugInAssemblyPath(XMLnode.Attributes["assemblyName"].Value));
			}
			catch (Exception)
			{
				// Any failure while building the path or loading the file, including a path
				// outside the application folder, ends up as this exception.
				throw new DeviceCommunicationException("указанной сборки не существует, сборка: " + XMLnode.Attributes["assemblyName"].Value + ", обновите установленное ПО");
			}

			Type objType = assembly.GetType(XMLnode.Attributes["object"].Value);

			if (objType!=null)
			{
				ConstructorInfo construct = objType.GetConstructor(new System.Type[0]);
				try
				{
					object[] args = new object[0];					
					object obj = construct.Invoke(args);										

					// if there is no such tool, add item to submenu bar
					if (!m_PluginPropetryTablesList.ContainsKey(XMLnode.Attributes["toolItem"].Value))
					{
						// A toolItem is registered once; later nodes with the same toolItem are
						// ignored and raise no event.
						m_PluginPropetryTablesList.Add(XMLnode.Attributes["toolItem"].Value, XMLnode);

						OnPluggedToolAdded(XMLnode.Attributes["toolItem"].Value);
					}
				}
				catch (Exception)
				{
					MessageBox.Show("не удалось подключить плагин:" + XMLnode.Attributes["assemblyName"].Value);
				}
			}
		}

		private void ProcessAddSpecFormatsHandles (XmlNode XMLnode)
		{
			for (int i = 0; i < XMLnode.ChildNodes.Count; i++)
			{
				Assembly assembly;

				try
				{
					string link = GetPlugInAssemblyPath(XMLnode.ChildNodes[i].Attributes["assemblyName"].Value);
					assembly = Assembly.LoadFile(link);
				}
				catch (Exception)
				{
					throw new DeviceCommunicationException("указанной сборки не существует, сборка: " + XMLnode.ChildNodes[i].Attributes["assemblyName"].Value + ", обновите установленное ПО");
				}

				Type objType = assembly.GetType(XMLnode.ChildNodes[i].Attributes["object"].Value);

				if (objType != null)
				{
					// Unlike plug-ins, nothing here is caught, so a missing constructor or a type
					// that does not implement the handler interface aborts the parse.
					ConstructorInfo construct = objType.GetConstructor(new System.Type[0]);

					object[] args = new object[0];
					object obj = construct.Invoke(args);

					// add new data format handler to stored format handlers
					ISpecDataFromatHandler newSpecDataFormatHandler = (ISpecDataFromatHandler)obj;
					// FormatType and the node are set before InitInstance is called, and the slave
					// address only after it.
					newSpecDataFormatHandler.FormatType = XMLnode.ChildNodes[i].Attributes["Format"].Value;
					// pass node to support format type handler configuration 
					newSpecDataFormatHandler.SpecFormatPropertiesXMLData = XMLnode.ChildNodes[i];
					newSpecDataFormatHandler.InitInstance();
					newSpecDataFormatHandler.SlaveAddress = m_SlaveAddr;


					// Handlers are kept by the DDB interface and stay there when
					// AcceptCommunucationOptions replaces the port.
					m_DDBInterface.AddSpecFormatHandler(newSpecDataFormatHandler);					
				}
			}
		}

		/// <summary>
		/// Closes the port first, then builds a new plug-in instance for every activation. An
		/// unknown name does nothing after the port is closed.
		/// </summary>
		public void UserActivatedPlugin(string PluginName)
		{
			m_DDBInterface.PortClose();

			if (m_PluginPropetryTablesList.ContainsKey(PluginName))
			{						
				XmlNode XMLnode = m_PluginPropetryTablesList[PluginName];
				
				Assembly assembly = Assembly.LoadFile(GetPlugInAssemblyPath(XMLnode.Attributes["assemblyName"].Value));
				Type objType = assembly.GetType(XMLnode.Attributes["object"].Value);
				ConstructorInfo construct = objType.GetConstructor(new System.Type[0]);
				object[] args = new object[0];
				object obj = construct.Invoke(args);

								
				IPlugInUserActivator PlugIn = (IPlugInUserActivator)obj;
				
				// The plug-in gets the Modbus core, the slave address, its own XML node and this
				// document, in that order.
				object[] parameters = {m_DDBInterface.MODBUSCore, m_SlaveAddr, XMLnode, this};
				PlugIn.StartPlugin(parameters);
			}
		}

		public void UserActivatedSignalsUpdate()
		{
			// Taken from the one row that Init wrote into the identification table.
			string devId = (string)m_XDataSet.Tables[cs_TN_DevId].Rows[0][cs_DevIdT_CN_Id];
			string devVer = (string)m_XDataSet.Tables[cs_TN_DevId].Rows[0][cs_DevIdT_CN_Ver];

			UserLogicSignalsForm UserSigForm = new UserLogicSignalsForm(m_LogSigDB, m_LogSigDevI,
							m_DDBInterface.MODBUSCore, m_SlaveAddr, devId, devVer);

			// The dialog is modal; if it reports new signals, ApplyNewFlexLogicSignals swaps the
			// database before ShowDialog returns.
			UserSigForm.FlexLogicSignalsUpdated += new UserLogicSignalsForm.FlexLogicSignalsUpdatedHandler(this.ApplyNewFlexLogicSignals);
			UserSigForm.ShowDialog();
			
		}

		/// <summary>
		/// Replaces the whole database object and then copies its user signal names into the
		/// existing table. The new database must have no more user signals than the table has rows.
		/// </summary>
		private void ApplyNewFlexLogicSignals(object sender, UserInterfaceEventArgs args)
		{
			m_LogSigDB = args.SigDB;
			UpdateUserSigTable();
		}





		private static string GetPlugInAssemblyPath(string assemblyName)
		{
			// A trailing separator is added so the prefix check cannot match a sibling folder
			// whose name starts with the same text.
			string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			// GetFullPath resolves ".." parts before the check. Example: a base folder C:\App\ and
			// the name ..\x give C:\x.dll, which is rejected.
			string path = Path.GetFullPath(baseDir + assemblyName + ".dll");
			if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("assembly path is outside the application folder: " + assemblyName);
			return path;
		}

		private void OnPluggedToolAdded(string Tool)
		{
			if (PluggedToolAdded != null)
				PluggedToolAdded(this, new UserInterfaceEventArgs(Tool));
		}


		public void BuildComparisonForm()
		{
			//form to compare
			ComparedDataViewForm ComparisonForm = new ComparedDataViewForm();
			// Reads every settings page from the device and returns one table of differences per
			// page, in the order of GetSettingsTablesList.
			DataTable[] ComparedDataTables = GetComparedDeviceData();

			// Only pages with at least one difference get a view, and they are added last page
			// first.
			for (int i = ComparedDataTables.Length - 1; (i >= 0); i--)
			{
				if (ComparedDataTables[i].Rows.Count>0)
				{
					ComparedDataViewControl ComparedDataView = new ComparedDataViewControl();
					ComparedDataView.ComparedDataTable = ComparedDataTables[i];
					ComparisonForm.AddComparedDataTableView(ComparedDataView);
				}
			}

			if (ComparisonForm.ParametersDiffer())
				ComparisonForm.ShowDialog();
			else
				MessageBox.Show("наборы уставок из файла и устройства идентичны");
			
		}

		/// <summary>
		/// Returns a List of DataTables, excluding device identification and user's signals name tables
		/// </summary>
		public List<DataTable> GetSettingsTablesList()
		{
			// The same DataTable objects as in the DataSet are returned, so changes through the
			// list change the document.
			List<DataTable> l = new List<DataTable>(m_XDataSet.Tables.Count);
			
			for (int i = 0; i < m_XDataSet.Tables.Count; i++)
			{
				if (m_XDataSet.Tables[i].TableName == cs_TN_DevId)
					continue;

				if (m_XDataSet.Tables[i].TableName == cs_TN_UserLogSigNames)
					continue;

				l.Add(m_XDataSet.Tables[i]);
			}

			return l;
		}


		private DataTable[] GetComparedDeviceData()
		{
			List<DataTable> readDTList = this.GetSettingsTablesList();

			DataTable[] resultDT = new DataTable[readDTList.Count];

			// progress bar stuff
			int totalSize = 0;
			// The progress bar counts rows: its maximum is the total row count of all settings
			// pages, and it advances by one page's row count after each read.
			for (int i = 0; i < readDTList.Count; i++)
			{
				DataTable dt = readDTList[i];
				totalSize += dt.Rows.Count;
			}

			DownloadProgressForm progressForm = new DownloadProgressForm();
			progressForm.Text = "Чтение";
			progressForm.m_ProgressBar.Maximum = totalSize;
			progressForm.Show();
			progressForm.Update();


			totalSize = 0;

			for (int i = 0; i < readDTList.Count; i++)
			{
				DataTable deviceDataTable = UploadDataPageTableFromDevice(readDTList[i].TableName);

				DataTable dt = readDTList[i];
				totalSize += dt.Rows.Count;

				progressForm.ShowProgress(totalSize);
				progressForm.Update();

				// The result array stays index-aligned with the settings list, with one entry per
				// page even when nothing differs.
				resultDT[i] = MakeComparedDataTable(dt, deviceDataTable);				
			}
			progressForm.Close();
			return resultDT;
		}

		/// <summary>
		/// Rows are matched by index, which holds because the device table is a Copy of the file
		/// table. Only writable rows, where ROnly is "false", are compared.
		/// </summary>
		private DataTable MakeComparedDataTable(DataTable FileDataTable, DataTable DeviceDataTable)
		{
			DataTable dt = DefineComparedDataTable(FileDataTable.TableName);

			for (int j = 0; j < FileDataTable.Rows.Count; j++)
			{
				if ((string)FileDataTable.Rows[j]["ROnly"] == "false")
				{
					bool differenceFlag = false;
					if ((string)FileDataTable.Rows[j]["Value"] != (string)DeviceDataTable.Rows[j]["Value"])
						differenceFlag = true;

					// numeric types are represented in .ddb file and in settings file as floating-point numbers
					// and these floats are compared
					if (differenceFlag)
					{
						// Numeric values are compared in thousandths, with "." as the decimal
						// separator whatever the current culture. "1.5" against "1.5004" gives
						// 1500 and 1500, so they count as equal; against "1.501" they give 1500
						// and 1501, so they differ.
						if ((string)FileDataTable.Rows[j]["Type"] == "numeric")
						{
							NumberFormatInfo NumFormat = new NumberFormatInfo();
							NumFormat.NumberDecimalSeparator = ".";
							Double Value1D = 1000 * Double.Parse((string)FileDataTable.Rows[j]["Value"], NumFormat);
							Double Value2D = 1000 * Double.Parse((string)DeviceDataTable.Rows[j]["Value"], NumFormat);
							long Value1 = (long)Math.Round(Value1D);
							long Value2 = (long)Math.Round(Value2D);
							if (Value1 == Value2)
								differenceFlag = false;
						}
					}

					if (differenceFlag)
					{
						DataRow DataR = dt.NewRow();
						DataR["Параметр"] = FileDataTable.Rows[j]["Name"];
						DataR["Величина"] = FileDataTable.Rows[j]["Unit"];

						// if LogicSignal type parameter its string name from DDB file is unknown, it should
						// be fetched from user signal database 

						if ((string)FileDataTable.Rows[j]["Type"] == "LogicSig")
						{
							// LogicSig values are signal indexes, shown here as names from the
							// user signal database.
							DataR["Значение из файла"] = m_LogSigDB.GetSigName(int.Parse((string)FileDataTable.Rows[j]["Value"]));
							DataR["Значение из устройства"] = m_LogSigDB.GetSigName(int.Parse((string)DeviceDataTable.Rows[j]["Value"]));
						}
						else
						{
							DataR["Значение из файла"] = FileDataTable.Rows[j]["Value"];
							DataR["Значение из устройства"] = DeviceDataTable.Rows[j]["Value"];
						}

						DataR["Легенда"] = FileDataTable.Rows[j]["legenda"];
						dt.Rows.Add(DataR);
					}
				}
			}
			return dt;
		}

		private DataTable DefineComparedDataTable(string DataPageName)
		{
			DataTable DataPageTable = new DataTable(DataPageName);

			DataColumn DataName = new DataColumn("Параметр", Type.GetType("System.String"));
			DataColumn DataUnit = new DataColumn("Величина", Type.GetType("System.String"));
			DataColumn DataFileValue = new DataColumn("Значение из файла", Type.GetType("System.String"));
			DataColumn DataDeviceValue = new DataColumn("Значение из устройства", Type.GetType("System.String"));
			DataColumn Datalegenda = new DataColumn("Легенда", Type.GetType("System.String"));
			// The column order is parameter, file value, device value, unit and legend. Parameter
			// is the key, taken from the page's unique item names.
			DataColumn[] Cols = new DataColumn[5]{DataName, DataFileValue, DataDeviceValue, DataUnit, Datalegenda};
			DataPageTable.Columns.AddRange(Cols);

			//define primary key
			DataColumn[] PrimaryKeyColumns = new DataColumn[1];  
			PrimaryKeyColumns[0] = DataName;
			DataPageTable.PrimaryKey = PrimaryKeyColumns;

			return DataPageTable;
		}


		/// <summary>
		/// Read setting values from device into the page data tables
		/// </summary>
		public void LoadFromTerminal()
		{
			// Starts at the root left by Init. Because the parse wrote the set-group suffixes and
			// clones into the XML, every copied page is visited under its table's name.
			LoadFromDeviceTerminalRoot(DDBDocument.FirstChild);
		}

		/// <summary>
		/// Send setting values from the page data tables to device
		/// </summary>
		public void SendToTerminal()
		{
			// Walks the same tree as LoadFromTerminal and writes each page to the device, opening
			// and closing the port once per page.
			SendToTerminalRoot(DDBDocument.FirstChild);
		}

		private void LoadFromDeviceTerminalRoot(XmlNode RootNode)
		{
			// Nested roots are handled depth-first, in document order, before the pages that
			// follow them.
			for (int i = 0; i < RootNode.ChildNodes.Count; i++)
			{
				if (RootNode.ChildNodes[i].Attributes["nodeType"].Value == "root")
					LoadFromDeviceTerminalRoot(RootNode.ChildNodes[i]);

				if (RootNode.ChildNodes[i].Attributes["nodeType"].Value == "page")
				{					
					UpdateDataPageTableFromDevice(RootNode.ChildNodes[i].Attributes["nodeID"].Value);					
				}
			}
		}

		private void SendToTerminalRoot(XmlNode RootNode)
		{
			for (int i = 0; i < RootNode.ChildNodes.Count; i++)
			{
				// Nested roots are sent depth-first, in the same order that LoadFromTerminal reads
				// them.
				if (RootNode.ChildNodes[i].Attributes["nodeType"].Value == "root")
					SendToTerminalRoot(RootNode.ChildNodes[i]);

				if (RootNode.ChildNodes[i].Attributes["nodeType"].Value == "page")
				{				
					DataTable DataTable = GetDataPageTable(RootNode.ChildNodes[i].Attributes["nodeID"].Value);
					DownloadDataPageTableToDevice(DataTable);							
				}
			}
		}

		public string ReadWareVersion()
		{
			// The port is opened only for this one read.
			m_DDBInterface.PortOpen();
			string ver = m_DDBInterface.ReadWareVersion();
			m_DDBInterface.PortClose();
			return ver;
		}



		#endregion

		

	}
}
