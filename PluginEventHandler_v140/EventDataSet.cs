/*
 * Builds a DataSet that holds an event table and a fail table under fixed table names. Both tables
 * get the same twelve columns, named by constants of EventHandleFormUnixTime, and only the event
 * table then gets a duration column.
 */
using System.Data;

namespace PluginEventHandler_v140
{
    /// <summary>
    /// Таблицы событий и аварий, которые окно событий заполняет из устройства или из файла и показывает.
    /// У аварий нет длительности.
    /// </summary>
    public class EventDataSet : DataSet
    {
        public DataTable EventDataTable;
        public DataTable FailDataTable;

        public EventDataSet()
        {
            DataSetName = "EventDataSet";
            EventDataTable = Tables.Add("EventDataTable");
            FailDataTable = Tables.Add("FailDataTable");
            // Each name is added to both tables in this order, so columns 0 to 11 match by index
            // in the two tables.
            string[] columns = {
                EventHandleFormUnixTime.cs_EvAt_DateTime, EventHandleFormUnixTime.cs_EvAt_Cause,
                EventHandleFormUnixTime.cs_EvAt_Ia, EventHandleFormUnixTime.cs_EvAt_Ib, EventHandleFormUnixTime.cs_EvAt_Ic, EventHandleFormUnixTime.cs_EvAt_3I0,
                EventHandleFormUnixTime.cs_EvAt_Ua, EventHandleFormUnixTime.cs_EvAt_Ub, EventHandleFormUnixTime.cs_EvAt_Uc, EventHandleFormUnixTime.cs_EvAt_3U0,
                EventHandleFormUnixTime.cs_EvAt_DiBF, EventHandleFormUnixTime.cs_EvAt_DoBF };
            foreach (string column in columns)
            {
                EventDataTable.Columns.Add(column);
                FailDataTable.Columns.Add(column);
            }
            // Added after the loop, the duration is the event table's last column, index 12, and
            // the fail table never has it.
            EventDataTable.Columns.Add(EventHandleFormUnixTime.cs_EvAt_Dur);
        }
    }
}
