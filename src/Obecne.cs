/*
 * Static helpers for the program: string settings kept as values under HKLM SOFTWARE\TrolleyPC, an
 * exclamation message box for errors, and a numeric check that reports failure through that box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TrolleyPC
{
    internal class Obecne
    {
        // Playvany sound
        [DllImport("coredll.dll")]
        public static extern int PlaySound(string szSound, IntPtr hModule, int flags);

				
		public static String GetRegistr (string key)
		{
			
			
			try
			{
				  Microsoft.Win32.RegistryKey obKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
		  
				  // Opened read-only; it returns null when the key was never created, which
				  // GetRegistr turns into an empty string.
				  Microsoft.Win32.RegistryKey obReg = obKey.OpenSubKey("TrolleyPC");
	  
	  
				  if (obReg == null)
				  {
						obKey.Close();
					  return String.Empty;
				  }

				  String s = (String) obReg.GetValue(key);
		
				  
				 obReg.Close();
				 
				 obKey.Close();
				  
					return s;
	  
			}
			catch (Exception e)
			{
				// Any registry failure is shown to the user and read as an empty setting.
				Chyba("GetRegistr : " + e.Message);
				return  String.Empty;
			}
	
		}
		
		
		
		public static void SetRegistr (string key,string co)
		{
			
			
			try
			{
				  Microsoft.Win32.RegistryKey obKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
		  
				  // CreateSubKey opens the key or creates it, so the first save also makes the
				  // key.
				  Microsoft.Win32.RegistryKey obReg = obKey.CreateSubKey("TrolleyPC");
	  
	  
				  if (obReg == null)
				  {
					  obKey.Close();
					  return;
				  }

				  obReg.SetValue(key,co);

			  	obReg.Close();
			  
				 obKey.Close();
				  
					return;
	  
			}
			catch (Exception e)
			{
				Obecne.Chyba("SetRegistr : " + e.Message);
				return  ;
			}
		}
		
		public static void Chyba (string Hlaska)
		{
			MessageBox.Show(Hlaska, "TrolleyPC", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}
		
		public static Boolean IsNumber (String s)
		{
			try
			{
				// Only whether parsing succeeds matters; any string double.Parse rejects,
				// including an empty one, shows a message and gives false.
				double.Parse(s);
				 return true;
			}
			catch
			{	Obecne.Chyba("Insert value is not number !!!");
				return false;
			}
		}
		
        public Obecne()
        {
			
            
        }
    }
}
