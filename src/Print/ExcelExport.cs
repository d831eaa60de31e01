/*
 * Holds an empty Excel save entry point and a helper that drops a COM object's reference.
 */
using System;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace Print
{
    public class ExcelExport
    {

       public static void saveOnExcel(string strPath)
        {

        }

        private static void releaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                MessageBox.Show("ERROR 2112: " + ex.ToString());
            }
            finally
            {
                // Runs whether the release succeeded or failed, so every call ends with a forced
                // garbage collection.
                GC.Collect();
            }
        }

	}
}
