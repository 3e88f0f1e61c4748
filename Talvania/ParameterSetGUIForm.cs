using System;
using System.Windows.Forms;


namespace Talvania
{
    #region class ParameterSetGUIForm
    public partial class ParameterSetGUIForm : Form
    {
        /// <summary>
        /// This is the base dialog for setting one parameter. Subclasses fill their controls in
        /// InitValuesViews and handle OK by overriding m_ButtonOk_Click.
        /// </summary>
        public delegate void SettingSetEventHandler(object sender, UserInterfaceEventArgs args);
        public event SettingSetEventHandler ParameterSet;
        
        protected string m_CurrentValue;    // текущее значение скалляра
        protected string m_MinValue;
        protected string m_MaxValue;
        protected string m_StepOfChange;
        protected string m_NewValue;    // новое значение скалляра
        protected string m_ValueRange;  // представление диапазона возможных значений скалляра для диалога
        protected string[] m_ItemList;    // значения параметра перечислимого типа

        /// <summary>
        /// The caller sets these properties before Show. They are read only when the form is shown.
        /// </summary>
        public string CurrentValue
        {
            get { return m_CurrentValue; }
            set { m_CurrentValue = value; }
        }

        public string[] ItemList
        {
            get { return m_ItemList; }
            set { m_ItemList = value; }
        }

        public string MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        public string MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        public string StepOfChange
        {
            get { return m_StepOfChange; }
            set { m_StepOfChange = value; }
        }

        public string ValueRange
        {
            get { return m_ValueRange; }
            set { m_ValueRange = value; }
        }

        /// <summary>
        /// Вызов события окончательно сформированной установки для основной формы
        /// </summary>
        protected void OnParameterSet()
        {
            // The payload is m_NewValue, so a subclass must set it before calling this.
            if (ParameterSet != null)
                ParameterSet(this, new UserInterfaceEventArgs(m_NewValue));
        }

        /// <summary>
        /// Инициализация полей формы
        /// </summary>
        protected virtual void InitValuesViews() { }

        public ParameterSetGUIForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Views are filled on Shown rather than in the constructor, so properties assigned after
        /// construction are picked up.
        /// </summary>
        private void ParameterSetGUIForm_Shown(object sender, EventArgs e)
        {
            // Инициализация диалогов
            InitValuesViews();
        }

        /// <summary>
        /// Действия при согласии с новыми значениями параметра ( подлежит перекрытию )
        /// </summary>
        protected virtual void m_ButtonOk_Click(object sender, EventArgs e) {}

        /// <summary>
        /// Отказ от задания значений параметра
        /// </summary>
        private void m_ButtonCancel_Click(object sender, EventArgs e)
        {
            // Cancel closes without raising ParameterSet.
            Close();
        }
    }
    #endregion
}
