/*
 * Reads and writes string and DWORD values under a registry subkey, falling back to a
 * caller-supplied default whenever the key or value is absent or a registry call fails. The public
 * Read methods pick a creating or a non-creating variant from forceCreate. The creating variant
 * also stores the default on first read, so later reads find it. The short overloads at the end
 * fix the root to HKEY_CURRENT_USER.
 */
using System;
using Microsoft.Win32;

namespace Brimeto.Rw.IO.RegistryWin
{
    public static partial class RegistryAccess
    { 		
		public static string ReadKeyString(RegistryKey mainKey, 
			                               string     regSubkey, 
										   string     keyName, 
										   string     defValue,
			                               bool       forceCreate)
		{
			string toBeRead;
			if(forceCreate)
			{
				toBeRead = ReadKeyStringCreate(mainKey, regSubkey, keyName, defValue);
			}
			else
			{
				toBeRead = ReadKeyStringNoCreation(mainKey, regSubkey, keyName, defValue);
			}
			return toBeRead;
		}

		/// <summary>
		/// CreateSubKey opens the subkey or creates it, which needs write access, so a missing path
		/// is created by the first read.
		/// </summary>
		internal static string ReadKeyStringCreate(RegistryKey mainKey, 
			                                       string     regSubkey, 
												   string     keyName, 
												   string     defValue)
		{		
			string toBeRead = defValue;

			try
			{
				using (RegistryKey skey = mainKey.CreateSubKey(regSubkey))
				{
					if (skey != null)
					{
						Object o = skey.GetValue(keyName);
						if (o != null)
						{
							toBeRead = o.ToString();
						}
						else
						{
							// The default is written only when the value is absent; an existing
							// value of any kind is returned through ToString.
							skey.SetValue(keyName, defValue);
						}
					}
				}
			}
			catch
			{
				// Any failure, including missing write access, yields defValue.
				toBeRead = defValue;
			}			
			return toBeRead;
		}

		/// <summary>
		/// Opens the subkey read-only and never writes; a missing subkey leaves skey null, and the
		/// default is returned.
		/// </summary>
		internal static string ReadKeyStringNoCreation(RegistryKey mainKey, 
			                                           string     regSubkey, 
													   string     keyName, 
													   string     defValue)
		{		
			string toBeRead = defValue;

			try 
			{ 
				using (RegistryKey skey = mainKey.OpenSubKey(regSubkey))
				{
					if (skey != null)
					{
						Object o = skey.GetValue(keyName);
						if (o != null)
						{
							toBeRead = o.ToString();
						}
					}
				}
			}
			catch 
			{	
				toBeRead = defValue;
			}

			return toBeRead;
		}

		public static int ReadKeyDword(RegistryKey mainKey, 
			                           string     regSubkey, 
									   string     keyName, 
									   int        defValue,
			                           bool       forceCreate)
		{
			int toBeRead;
			if(forceCreate)
			{
				toBeRead = ReadKeyDwordCreate(mainKey, regSubkey, keyName, defValue);
			}
			else
			{
				toBeRead = ReadKeyDwordNoCreation(mainKey, regSubkey, keyName, defValue);
			}
			return toBeRead;
		}

		internal static int ReadKeyDwordCreate(RegistryKey mainKey,
			                                   string     regSubkey,
											   string     keyName,
											   int        defValue)
		{
			int toBeRead = defValue;

			try 
			{
				using (RegistryKey skey = mainKey.CreateSubKey(regSubkey))
				{
					if (skey != null)
					{
						Object o = skey.GetValue(keyName);
						if (o != null)
						{
							// The cast succeeds only for a value stored as a DWORD; a string value
							// throws InvalidCastException, and the catch returns defValue.
							toBeRead = (int)o;
						}
						else
						{
							// SetValue with an int stores a DWORD, so the next read can cast it
							// back.
							skey.SetValue(keyName, defValue);
						}
					}
				}
			}
			catch
			{
				toBeRead = defValue;
			}
			
			return toBeRead;
		}

		internal static int ReadKeyDwordNoCreation(RegistryKey mainKey, 
			                                       string     regSubkey, 
												   string     keyName,
												   int        defValue)
		{
			int toBeRead = defValue;
			
			try
			{
				using (RegistryKey skey = mainKey.OpenSubKey(regSubkey))
				{
					if (skey != null)
					{
						Object o = skey.GetValue(keyName);
						if (o != null)
						{
							// Same cast rule as the creating variant: non-DWORD data yields
							// defValue.
							toBeRead = (int)o;
						}
					}
				}
			}
			catch
			{
				toBeRead = defValue;
			}

			return toBeRead;
		}

        /// <summary>
        /// Returns true only when the subkey could be opened or created and the value was written;
        /// the value is stored as a registry string.
        /// </summary>
        public static bool WriteKeyString(RegistryKey mainKey, 
			                              string     regSubkey, 
										  string     keyName, 
										  string     value)
        {
			bool toBeReturned = false;
            try
            {
                using (RegistryKey skey = mainKey.CreateSubKey(regSubkey))
                {
                    if (skey != null) 
					{ 
						skey.SetValue(keyName, value); 
						toBeReturned = true; 
					}
                }
            }
            catch
            {
				toBeReturned = false;                
            }
            return toBeReturned;
        }

		public static bool WriteKeyDword(RegistryKey mainKey, 
			                             string     regSubkey, 
										 string     keyName, 
										 int        value)
		{
			bool toBeReturned = false;
			try
			{
				using (RegistryKey skey = mainKey.CreateSubKey(regSubkey))
				{
					if (skey != null)
					{
						// The kind is given explicitly, so the value is always a DWORD that
						// ReadKeyDword can cast back.
						skey.SetValue(keyName, value, RegistryValueKind.DWord);
						toBeReturned = true;
					}
				}
			}
			catch
			{
				toBeReturned = false;
			}
			return toBeReturned;
		}	

		public static string ReadKeyString(string regSubkey, string keyName, string defValue, bool forceCreate)
		{
			return ReadKeyString(Registry.CurrentUser, regSubkey, keyName, defValue, forceCreate);
		}

		public static bool WriteKeyDword(string regSubkey, string keyName, int value)
		{
			return WriteKeyDword(Registry.CurrentUser, regSubkey, keyName, value); 
		}

		public static bool WriteKeyString(string regSubkey, string keyName, string value)
		{
            return WriteKeyString(Registry.CurrentUser, regSubkey, keyName, value);             
        }

		public static int ReadKeyDword(string regSubkey, string keyName, int defValue, bool forceCreate)
		{
			return ReadKeyDword(Registry.CurrentUser, regSubkey, keyName, defValue, forceCreate);
		}
    }
}
