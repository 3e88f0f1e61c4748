/*
 * Edits an enumerated parameter. When the form is shown, it fills the read-only box and the
 * drop-down from CurrentValue and ItemList. On OK it raises ParameterSet only if the chosen text
 * differs from the current value, and the form closes either way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Talvania
{
    #region class SetEnumForm
    public partial class SetEnumForm : ParameterSetGUIForm
    {
        public SetEnumForm()
        {
            InitializeComponent();
        }

        protected override void InitValuesViews()
        {
            base.InitValuesViews();
            m_TextBoxCurValue.Text = m_CurrentValue;
            m_ComboBox.Items.AddRange(m_ItemList);
            m_ComboBox.Text = m_CurrentValue;
        }

        protected override void m_ButtonOk_Click(object sender, EventArgs e)
        {
            base.m_ButtonOk_Click(sender, e);
            m_NewValue = m_ComboBox.Text;
            // вызов внешнего события с новым значением
            if (m_NewValue != m_CurrentValue)
            {
                OnParameterSet(); 
                Close();
            }
            else
                Close();

        }
    }
    #endregion
}
