/*
 * Starts the application with visual styles and with compatible text rendering turned off. Any
 * unhandled UI-thread exception is shown as an error message box instead of ending the program,
 * then the main form's message loop runs.
 */
using System;
using System.Windows.Forms;

namespace Talvania
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                MessageBox.Show(e.Exception.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            Application.Run(new TalvaniaMainForm());
        }
    }
}
