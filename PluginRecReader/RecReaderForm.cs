namespace PluginRecReader
{
    /// <summary>
    /// Окно списка осциллограмм (PluginRecReader14x.RecReaderForm) без столбца
    /// "Дата и время активации записи": столбцы №, начало, окончание и причина.
    /// </summary>
    public class RecReaderForm : PluginRecReader14x.RecReaderForm
    {
        public RecReaderForm()
        {
            m_dataGridView.Columns.Remove("col_TrigTimeColumn");
        }
    }
}
