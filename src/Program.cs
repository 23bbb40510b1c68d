/*
 * Starts the Windows Forms application with visual styles on and runs MainForm as its main window.
 */
using System;
using System.Windows.Forms;

namespace DocabLogCollector
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
