using System.Data;

namespace PluginEventHandler_v_123_124
{
    /// <summary>
    /// Таблица событий, которую окно событий заполняет из устройства или из файла и показывает.
    /// </summary>
    public class EventDataSet : DataSet
    {
        public DataTable EventDataTable;

        public EventDataSet()
        {
            DataSetName = "EventDataSet";
            EventDataTable = Tables.Add("EventDataTable");
            foreach (string column in new string[] { "Дата и время", "Причина", "Авар. парам.", "Маска дискр. входов" })
                EventDataTable.Columns.Add(column);
        }
    }
}
