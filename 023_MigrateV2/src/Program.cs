using System;
using System.Windows.Forms;

namespace MigrateV2
{
    static class Program
    {
        /// <summary>
        /// Shows the migration window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MigrateV2());
        }
    }
}
