/*
 * Shows signals as rows in a read-only grid, each with a name cell and a status cell holding an
 * LED picture. Rows are appended in call order, and a status is later set by row index, so callers
 * must track which index each added name received. A new row starts with the indefinite picture,
 * and all rows can be returned to it at once.
 */
using System.Windows.Forms;
using DDBInterface;
using TerminalMonitorTool.Properties;


namespace TerminalMonitorTool_v_05
{
    public partial class SignalGrid : UserControl
    {
       
        public SignalGrid()
        {
            InitializeComponent();
        }

        private string m_SigTableName;
        public string SignalTableName
        {
            get
            {
                return m_SigTableName;
            }
            set
            {
                m_SigTableName = value;
            }
        }
        /// <summary>
        /// Добавляет строку в таблицу
        /// </summary>
        /// <param name="SignalName">Наименование сигнала</param>
        public void AddSignalGridRow(string SignalName)
        {
            // Names equal to "empty_bit" get no row, so they take no index; adding A, empty_bit, B
            // gives B index 1.
            if (SignalName != "empty_bit")
            {
                // The count before adding equals the new row's index because user-added rows are
                // disabled, leaving no placeholder row at the end.
                int n = m_DataGridView.Rows.Count;
                m_DataGridView.Rows.Add();
                //добавление значений в ячейки:
                m_DataGridView.Rows[n].Cells["SignalDefinition"].Value = SignalName;
                m_DataGridView.Rows[n].Cells["SignalStatus"].Value = Resources.LED_indef;
            }
        }
        /// <summary>
        /// Устанавливает для всех светодиодов состояние "неопределенность"
        /// </summary>
        public void SetAllSignalsToUnknownState()
        {
            for (int n = 0; n < m_DataGridView.Rows.Count; n++)
            {
                m_DataGridView.Rows[n].Cells["SignalStatus"].Value = Resources.LED_indef;
            }            
        }
        /// <summary>
        /// Выводит переданное состояние
        /// </summary>
        /// <param name="SignalIndex">Индекс выводимого сигнала</param>
        /// <param name="IsActive">Истинно - активен, ложно - не активен</param>
        public void SetSignalStatus(int SignalIndex, bool IsActive)
        {
            // SignalIndex must be an existing row index, or the rows collection throws.
            if (IsActive)
                m_DataGridView.Rows[SignalIndex].Cells["SignalStatus"].Value = Resources.LED_on;
            else
                m_DataGridView.Rows[SignalIndex].Cells["SignalStatus"].Value = Resources.LED_off;
        }    

    }

}
