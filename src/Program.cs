using System;
using System.Threading;
using System.Windows.Forms;

namespace ZaldeRix
{
    static class Program
    {
        /// <summary>
        /// Entry point; an exception from an event handler is shown and the window stays open.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
            {
                MessageBox.Show(e.Exception.Message, "DatabaseBrowser", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            Application.Run(new DatabaseBrowser());
        }
    }
}
