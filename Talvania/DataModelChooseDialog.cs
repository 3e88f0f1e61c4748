/*
 * Lists device data-model files that parse as XML with deviceID and ver attributes on the first
 * node, and reports the chosen file to subscribers. A caller sets DDBFileList, then calls
 * UpdateDDBListView, which adds one row per parsed file and appends that file to m_DDBValidList in
 * the same order. OK maps the selected row back through that list and raises DDB_Selected; Cancel
 * raises DDB_Canceled with empty arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace Talvania
{
    /// <summary>
    /// Класс формы выбора модели данных
    /// </summary>
    public partial class DataModelChooseDialog : Form
    {
        public delegate void DDBSelectedEventHandler(object sender, UserInterfaceEventArgs args);
        public delegate void DDBDialogCanceled(object sender, UserInterfaceEventArgs args);
        public event DDBSelectedEventHandler DDB_Selected;
        public event DDBDialogCanceled DDB_Canceled;

        /// <summary>
        /// Holds one 48x48 icon at index 0, which every row added by UpdateDDBListView uses.
        /// </summary>
        ImageList m_ImageList;

        string[] m_DDBFilesList;
        /// <summary>
        /// Holds the entries of m_DDBFilesList that parsed, in the same order as the list view
        /// rows, so a row index is also an index here.
        /// </summary>
        List<string> m_DDBValidList;

        public DataModelChooseDialog()
        {
            InitializeComponent();

            m_ImageList = new ImageList();
            m_ImageList.ImageSize = new Size(new Point(48, 48));
            m_ImageList.Images.Add(Talvania.Properties.Resources.IconDeviceLarge);
            m_DataModelsListView.LargeImageList = m_ImageList;

            m_DDBValidList = new List<string>();
        }

        public string[] DDBFileList
        {
            set { m_DDBFilesList = value; }
        }
        
        // Заполняет список доступных устройств
        public void UpdateDDBListView()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With the resolver cleared, loading does not fetch external resources the XML refers
            // to.
            xmlDoc.XmlResolver = null;

            for (int i = 0; i < m_DDBFilesList.Length; i++)
            {
                try
                {
                    xmlDoc.Load(CryptHandler.Discrypt(m_DDBFilesList[i], 21));
                    // A missing attribute throws here, before the row and the valid-list entry are
                    // added, so a failing file leaves the two lists aligned.
                    string str = xmlDoc.FirstChild.Attributes["deviceID"].Value + " версия " + xmlDoc.FirstChild.Attributes["ver"].Value;
                    m_DataModelsListView.Items.Add(str, 0);
                    m_DDBValidList.Add(m_DDBFilesList[i]);
                }
                catch (Exception e)
                {
                    // Failures are silent, except for file names containing LX 140, whose
                    // exception message is shown.
                    if (m_DDBFilesList[i].Contains("LX 140"))
                        MessageBox.Show(e.Message);
                }
            }

            if (m_DDBValidList.Count == 0)
                MessageBox.Show("модели данных устройств не найдены", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (m_DataModelsListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("модель данных устройства не выбрана", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                if (DDB_Selected != null)
                {
                    // If row 2 is selected, m_DDBValidList[2] is sent, which is the file that
                    // produced that row.
                    DDB_Selected(this, new UserInterfaceEventArgs(m_DDBValidList[m_DataModelsListView.Items.IndexOf(m_DataModelsListView.SelectedItems[0])]));
                    return;
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (DDB_Canceled != null)
            {
                DDB_Canceled(this, new UserInterfaceEventArgs());
            }
        }
    }
}
