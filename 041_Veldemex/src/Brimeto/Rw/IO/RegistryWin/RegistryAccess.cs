/*
 * Empties a registry key by deleting every subkey tree below it, and reports success as a boolean
 * instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace Brimeto.Rw.IO.RegistryWin
{	
	public static partial class RegistryAccess
	{				
		/// <summary>
		/// Values stored directly on the opened key are kept. A missing key makes OpenSubKey return
		/// null, and that exception, like any other, yields false. A failure partway leaves earlier
		/// subtrees deleted, and a key without subkeys yields true.
		/// </summary>
		public static bool DeleteAllSubKeys(RegistryKey mainKey, string regSubkey)
		{
			bool toBeReturned;			
			try 
			{	
				using(RegistryKey rkey = mainKey.OpenSubKey(regSubkey, true))			
				{
					String[] strNames = rkey.GetSubKeyNames();				
					foreach(String strName in strNames)
					{						
						rkey.DeleteSubKeyTree(strName);												
					}
					toBeReturned = true;
				}
			} 						
			catch (Exception) 
			{				
				toBeReturned = false;
			}			

			return toBeReturned;
		}

		/// <summary>
		/// Same steps as DeleteAllSubKeys, with the root fixed to HKEY_LOCAL_MACHINE.
		/// </summary>
		public static bool HKLM_DeleteAllSubKeys(string regSubkey)
		{
			bool toBeReturned;
			try
			{
				using(RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regSubkey, true))			
				{
					String[] strNames = rkey.GetSubKeyNames();				
					foreach(String strName in strNames)
					{						
						rkey.DeleteSubKeyTree(strName);												
					}
					toBeReturned = true;
				}
			}
			catch(Exception)
			{
				toBeReturned = false;
			}

			return toBeReturned;
		}
	}
}
