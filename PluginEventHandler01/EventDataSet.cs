using System.Data;

namespace PluginEventHandler01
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
            foreach (string column in new string[] { "Дата и время", "Причина", "Ток к.з." })
                EventDataTable.Columns.Add(column);
        }
    }
}
