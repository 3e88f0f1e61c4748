/*
 * Holds a page name and a data table; the table is set through a write-only property.
 */
using System.Data;

namespace Talvania
{
    class DataPage
    {
        private string m_PageName;
        private DataTable m_PageXMLDocumentTable;

        public DataPage()
        {}
        public DataTable PageDocumentTable
        {
            set
            {
                m_PageXMLDocumentTable = value;
            }
        }
    }
}
