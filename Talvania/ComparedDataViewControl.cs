/*
 * Shows one page of compared parameters as a header button over a read-only grid whose height is
 * fitted to its rows. The control's own height grows or shrinks as the grid is expanded or
 * collapsed. Assigning ComparedDataTable sets the header text, the count and the grid in one step
 * and leaves the control expanded.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Talvania
{
    public partial class ComparedDataViewControl : UserControl
    {
        private int m_DifferentPerametersCount;
        private string m_DataPageName;

        public ComparedDataViewControl()
        {
            InitializeComponent();
        }

        private void InitComparedDataView()
        {
            m_dataGridView.Visible = false;
            this.Height = m_headerButton.Height;
        }

        /// <summary>
        /// Collapses the control to the button's height. It expands only when there is at least one
        /// differing parameter, so with a count of zero the click does nothing.
        /// </summary>
        private void headerButton_Click(object sender, EventArgs e)
        {
            if (m_dataGridView.Visible == true)
            {
                m_dataGridView.Visible = false;
                this.Height = m_headerButton.Height;
            }
            else
            {
                if (m_DifferentPerametersCount > 0)
                {
                    m_dataGridView.Visible = true;
                    this.Height = m_headerButton.Height + m_dataGridView.Height + 5;
                }
            }
        }

        public string PageName
        {
            set
            {
                m_DataPageName = value;
                m_headerButton.Text = value;
            }
        }

        /// <summary>
        /// Appends to the header text instead of replacing it, so PageName must be set first. Each
        /// further assignment adds another suffix.
        /// </summary>
        public int DifferentParametersCount
        {
            set
            {
                m_DifferentPerametersCount = value;
                m_headerButton.Text += ", отличных параметров - " + value.ToString();
            }
        }
        public DataTable ComparedDataTable
        {
            set
            {
                m_DataPageName = value.TableName;
                m_DifferentPerametersCount = value.Rows.Count;
                m_headerButton.Text = m_DataPageName + ", отличных параметров - " + m_DifferentPerametersCount.ToString();
                InitDataGridView(value);
                this.Height = m_headerButton.Height + m_dataGridView.Height + 5;
            }
        }

        /// <summary>
        /// The table needs at least five columns, since widths are set for indexes 0 to 4. Height
        /// is 31 plus every row's height plus 4, so three 22-pixel rows give 31 + 66 + 4 = 101.
        /// </summary>
        private void InitDataGridView(DataTable ComparedDataTable)
        {
            int DataGridViewHeight = 31;
            m_dataGridView.DataSource = ComparedDataTable;
            m_dataGridView.Columns[0].Width = 250;
            m_dataGridView.Columns[1].Width = 100;
            m_dataGridView.Columns[2].Width = 100;
            m_dataGridView.Columns[3].Width = 100;
            m_dataGridView.Columns[4].Width = 400;

            for (int i = 0; i < ComparedDataTable.Rows.Count; i++)
            {
                DataGridViewHeight += m_dataGridView.Rows[i].Height;
            }
            m_dataGridView.Height = DataGridViewHeight + 4;
        }
    }
}
