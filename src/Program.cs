/*
 * Starts the main window unless another process named TrolleyPC is already running.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace TrolleyPC
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            if (IsStarted())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
		
		 private static Boolean IsStarted ()
		  {
			Process[] myProc = Process.GetProcesses();
			int count = 0;
			for (int i = 0; i < myProc.Length; i++)
			  {
				    if (myProc[i].ProcessName == "TrolleyPC")
				      {
					    count ++;
				      }
		      }
			
				// The count includes this process itself, so a value above one means a second
				// instance, and Main then exits without a window.
				if (count > 1) // wschodzi tylko jeden proces
				{
					return false;
				}
				
				return true;
		}
		
    }
}
