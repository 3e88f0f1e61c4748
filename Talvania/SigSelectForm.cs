/*
 * Lets the user choose a signal from a signal database, shown as a group list beside a flat signal
 * list, and returns the chosen signal's user id as a string. Choosing a group scrolls to and
 * selects that group's first signal. The group list turns gray once the signal list is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DDBInterface;

namespace Talvania
{
    public partial class SigSelectForm : ParameterSetGUIForm 
    {
        private FlexLogicSigDB m_SigDB; 
        private int[] m_SigGrSizeAr; //количество сигналов в каждой группе
        private int[] m_SigGrStartAr; //стартовый индекс каждой группы
        
        /// <summary>
        /// ValStr must parse as an int. GetSigArIndex maps it to a list position, which is both
        /// scrolled to the top and selected.
        /// </summary>
        public SigSelectForm(FlexLogicSigDB SigDB, string ValStr)
        {
            InitializeComponent();

            for(int i=0; i<SigDB.m_GrAr.Length; i++)
                m_SigGroupListBox.Items.Add(SigDB.m_GrAr[i]);
            for(int i=0; i<SigDB.m_SigAr.Length; i++)
                m_SignalListBox.Items.Add(SigDB.m_SigAr[i]);
            m_SigGrSizeAr = SigDB.m_SigGrSizeAr;
            m_SigGrStartAr = SigDB.m_SigGrStartAr;
            m_SigDB = SigDB;
            m_SignalListBox.TopIndex = SigDB.GetSigArIndex(int.Parse(ValStr));
            m_SignalListBox.SelectedIndex = SigDB.GetSigArIndex(int.Parse(ValStr));
        }

        private void m_SigGroupListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_SignalListBox.TopIndex = m_SigGrStartAr[m_SigGroupListBox.SelectedIndex];
            m_SignalListBox.SelectedIndex = m_SigGrStartAr[m_SigGroupListBox.SelectedIndex];
            m_SigGroupListBox_Click(sender, e);
        }

        private void m_SigGroupListBox_Click(object sender, EventArgs e)
        {
            m_SigGroupListBox.ForeColor = System.Drawing.Color.Black;
        }

        private void m_SignalListBox_Click(object sender, EventArgs e)
        {
            m_SigGroupListBox.ForeColor = Color.Gray; 
        }

        /// <summary>
        /// The selected list position is turned back into a user id. OnParameterSet runs only when
        /// that id differs from the current value, and the form closes either way.
        /// </summary>
        protected override void m_ButtonOk_Click(object sender, EventArgs e)
        {
            base.m_ButtonOk_Click(sender, e);
            m_NewValue = m_SigDB.GetSigUserId(m_SignalListBox.SelectedIndex).ToString();
            if (m_NewValue != m_CurrentValue)
            {
                OnParameterSet();
                this.Close();
            }
            else
                this.Close();
            
        }
    }
}
