/*
 * Scopes registry reads and writes under HKEY_CURRENT_USER to one per-application base path,
 * Software\company\software. Every overload narrows to the four-argument read or the
 * three-argument write. Those prefix the base path and call RegistryAccess. Reads create missing
 * keys and values unless forceCreate is passed as false.
 */
using System;

namespace Brimeto.Rw.IO.RegistryWin
{
    public class RegistrySoftware : object
    {
        private readonly string _SoftwareKey;

        /// <summary>
        /// An empty software name adds no level, and an empty company is replaced by a fixed
        /// default name; company A and software B give Software\A\B.
        /// </summary>
        public RegistrySoftware(string company, string software)
        {
            string software2 = "";
            if (!String.IsNullOrEmpty(software))
            {
                software2 = @"\" + software;
            }

            if(String.IsNullOrEmpty(company))
            {
                company = "Brimeto";
            }

            _SoftwareKey = @"Software\" + company + software2;
        }

        /// <summary>
        /// Resolves to the three-argument overload with an empty subkey, so it reads with
        /// forceCreate true.
        /// </summary>
        public string ReadKeyString (string keyName, string defValue)
        {
            return ReadKeyString("", keyName, defValue);
        }

		public string ReadKeyString(string keyName, string defValue, bool forceCreate)
		{
			return ReadKeyString("", keyName, defValue, forceCreate);
		}

		public string ReadKeyString(string regSubkey, string keyName, string defValue)
		{
			return ReadKeyString(regSubkey, keyName, defValue, true);
		}

		public string ReadKeyString(string regSubkey, string keyName, string defValue, bool forceCreate)
        {        
            return RegistryAccess.ReadKeyString(GetSubKeyName(regSubkey), keyName, defValue, forceCreate);
        }

        public int ReadKeyDword(string keyName, int defValue)
        {
            return ReadKeyDword(keyName, defValue, true);
        }

        public int ReadKeyDword(string keyName, int defValue, bool forceCreate)
        {
            return ReadKeyDword("", keyName, defValue, forceCreate);
        }

		public int ReadKeyDword(string regSubkey, string keyName, int defValue)
		{
			return ReadKeyDword(regSubkey, keyName, defValue, true);
		}

		public int ReadKeyDword(string regSubkey, string keyName, int defValue, bool forceCreate)
        {        
            return RegistryAccess.ReadKeyDword(GetSubKeyName(regSubkey), keyName, defValue, forceCreate);
        }

		public bool WriteKeyString(string keyName, string value)
		{
			return WriteKeyString("", keyName, value);
		}

		public bool WriteKeyString(string regSubkey, string keyName, string value)
		{
			return RegistryAccess.WriteKeyString(GetSubKeyName(regSubkey), keyName, value);
		}

		public bool WriteKeyDword(string keyName, int value)
		{
			return WriteKeyDword ("", keyName, value);
		}

		public bool WriteKeyDword(string regSubkey, string keyName, int value)
		{
			return RegistryAccess.WriteKeyDword(GetSubKeyName(regSubkey), keyName, value);
		}

        /// <summary>
        /// Appends regSubkey with no separator, so callers pass it with a leading backslash: \Opt
        /// gives Software\A\B\Opt, while an empty value targets the base key itself.
        /// </summary>
        private string GetSubKeyName(string regSubkey) 
        { 
            return _SoftwareKey + regSubkey; 
        }       
    }
}
