/*
 * Lets the user pick a new numeric parameter value within a minimum, maximum and step that the
 * base form holds as strings. InitValuesViews copies them into disabled text boxes and the
 * spinner. The OK handler accepts only values a whole number of steps above the minimum, and it
 * reports a changed value through OnParameterSet.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Talvania
{
    public partial class SetNumericForm : ParameterSetGUIForm
    {
        public SetNumericForm()
        {
            InitializeComponent();
        }

        protected override void InitValuesViews()
        {
            base.InitValuesViews();
            m_TextBoxCurValue.Text = m_CurrentValue;
            m_TextBoxMaxValue.Text = m_MaxValue;
            m_TextBoxMinValue.Text = m_MinValue;
            m_TextBoxStepValue.Text = m_StepOfChange; 
            // Strings are parsed with '.' as the decimal separator whatever the current culture
            // is. Minimum and Maximum are set before Value so that the spinner accepts the current
            // value.
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            m_NumericUpDown.Minimum = decimal.Parse(m_MinValue, provider);
            m_NumericUpDown.Maximum = decimal.Parse(m_MaxValue, provider);
            m_NumericUpDown.Value = decimal.Parse(m_CurrentValue, provider);
            m_NumericUpDown.Increment = decimal.Parse(StepOfChange, provider);
            m_NumericUpDown.DecimalPlaces = 0;
            // Decimal places equal the digits after '.' in the step: "0.25" gives 4 - (1 + 1) = 2.
            if (m_StepOfChange.Contains("."))
                m_NumericUpDown.DecimalPlaces = m_StepOfChange.Length - (m_StepOfChange.IndexOf(".") + 1);
        }

        
        protected override void m_ButtonOk_Click(object sender, EventArgs e)
        {
            base.m_ButtonOk_Click(sender, e);
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            string ValFormattingString = "F" + m_NumericUpDown.DecimalPlaces.ToString();
            // With minimum 0 and step 0.5, a value of 1.5 gives 3 steps and passes. A value of 1.3
            // gives (int)2.6 = 2, and 2 × 0.5 ≠ 1.3, so an error is shown and the form stays open.
            decimal DiffValue = m_NumericUpDown.Value - m_NumericUpDown.Minimum;
            int DividendsNumber = ((int)(DiffValue / m_NumericUpDown.Increment));
            if (DividendsNumber * m_NumericUpDown.Increment == DiffValue)
            {
                m_NewValue = m_NumericUpDown.Value.ToString(ValFormattingString, provider);
                if (m_NewValue != m_CurrentValue)
                {
                    OnParameterSet();
                    this.Close();
                }
                else
                    this.Close();
            }
            else
                MessageBox.Show("недопустимое значение при заданном шаге изменения", "ошибка", MessageBoxButtons.OK);
        }

    }
}
