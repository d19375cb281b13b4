/*
 * Holds back an installer step while any process whose name contains the checked text is running.
 * It keeps asking the user to close that process, and Cancel aborts.
 */
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System;

namespace Norviren.RhinoDllManager.Helpers
{
    static class RhinoHelper
    {
        public static void CheckRhinoOpen()
        {
            // Re-checks after each OK, so the prompt repeats until no matching process remains;
            // Cancel throws instead.
            while (CheckRhinoProcess())
            {
                if (MessageBox.Show("Please, close all Rhinoceros instance before to continue.", "Norviren.net", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                {
                    throw new Exception("Installation aborted");
                }
            }
        }

        private static bool CheckRhinoProcess()
        {
            foreach (var pr in Process.GetProcesses())
            {
                if (pr.ProcessName.Contains("Rhino"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
