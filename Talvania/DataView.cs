/*
 * Wraps one DataGridView that fills the control: read-only, without row headers and with whole-row
 * single selection. A double-click on a data row raises DataGridCellDoubleClicked with the text of
 * the row's Name cell. Nothing is raised when no handler is attached.
 */
namespace Talvania
{
using System.Windows.Forms;

// Таблица страницы уставок: статус, название, значение, единица измерения, пояснение.
// Двойной щелчок по строке сообщает название параметра этой строки.

    public class DataView : UserControl
    {
        public delegate void DataGridCellDoubleClickEventHandler(object sender, UserInterfaceEventArgs args);
        public event DataGridCellDoubleClickEventHandler DataGridCellDoubleClicked;

        /// <summary>
        /// Public so that callers can fill and read the rows directly. Column 0 is the unnamed
        /// image column, so the named columns start at index 1.
        /// </summary>
        public DataGridView m_DataGridView;

        public DataView()
        {
            m_DataGridView = new DataGridView();
            m_DataGridView.Columns.Add(new DataGridViewImageColumn());
            m_DataGridView.Columns.Add("Name", "Параметр");
            m_DataGridView.Columns.Add("Value", "Значение");
            m_DataGridView.Columns.Add("Unit", "Ед. изм.");
            m_DataGridView.Columns.Add("legenda", "Примечание");
            // Widths are 25 for the image, 300 for the name and 150 for the value. The unit column
            // keeps its default width, and the legend column takes whatever width is left.
            m_DataGridView.Columns[0].Width = 25;
            m_DataGridView.Columns[1].Width = 300;
            m_DataGridView.Columns[2].Width = 150;
            m_DataGridView.Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            m_DataGridView.AllowUserToAddRows = false;
            m_DataGridView.AllowUserToDeleteRows = false;
            m_DataGridView.MultiSelect = false;
            m_DataGridView.ReadOnly = true;
            m_DataGridView.RowHeadersVisible = false;
            m_DataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_DataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            m_DataGridView.Dock = DockStyle.Fill;
            m_DataGridView.CellDoubleClick += new DataGridViewCellEventHandler(m_DataGridView_CellDoubleClick);
            Controls.Add(m_DataGridView);
        }

        private void m_DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Щелчок по заголовку столбца строки не выбирает.
            if ((e.RowIndex < 0) || (DataGridCellDoubleClicked == null)) return;
            // Cells[1] is the Name column. An empty cell casts to a null name.
            DataGridCellDoubleClicked(this, new UserInterfaceEventArgs((string)m_DataGridView.Rows[e.RowIndex].Cells[1].Value));
        }
    }
}
