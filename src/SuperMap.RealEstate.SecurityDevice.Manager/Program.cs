/*
 * Starts the Windows Forms app with frmMain, picking its constructor by whether command-line
 * arguments exist, and shows any thrown exception's message.
 */
using System;
using System.Windows.Forms;

namespace SuperMap.RealEstate.SecurityDevice.Manager
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Both frmMain constructors get this same fixed export id.
            string strExportId = "459a1f17-c446-41c7-a52b-5cb63c6ca39f";
            string strImportId = string.Empty;
            string strRelationId = string.Empty;
            try
            {
                // With arguments, the raw args array replaces the empty import and relation ids.
                if (args.Length > 0)
                {
                    Application.Run(new frmMain(strExportId, args));
                }
                else
                { 
                    Application.Run(new frmMain(strExportId, strImportId, strRelationId));
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
