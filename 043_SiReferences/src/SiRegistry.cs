/*
 * Stores string, DWORD and integer-list settings under HKEY_CURRENT_USER\Software, then the
 * company name, the application name and an optional subkey. Each public read or write opens keys
 * through RegRead or RegWrite into the two fields, uses them and releases them with RegClose, so
 * those fields are shared by every call on one instance. The static Folder methods instead read
 * per-user folders from the Volatile Environment key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SiReferences {
	/// <summary>
	/// Summary description for SiRegistry.
	/// </summary>
	public class SiRegistry
	{
		/// <summary>
		/// The first field holds the company key and the second holds the application key, or the
		/// subkey below it, for the duration of one call.
		/// </summary>
		private RegistryKey RegKeyVeldemex;
		private RegistryKey RegKeyAppBase;
		/// <summary>
		/// The default company segment of the path, replaced by the two-argument constructor or by
		/// the CompanyName setter.
		/// </summary>
		private string companyName = "Veldemex";
		private string applicationName = string.Empty;
		public SiRegistry(string applicationN) {
			this.applicationName = applicationN;
		}
		public SiRegistry(string companyN,string applicationN) {
			this.companyName = companyN;
			this.applicationName = applicationN;
		}
		public string CompanyName {
			set {
				companyName  = value;
			}
			get {
				return companyName;
			}
		}
		public string ApplicationName {
			set {
				applicationName  = value;
			}
			get {
				return applicationName;
			}
		}
		/// <summary>
		/// Opens read-only and returns false when the company or the application key is missing,
		/// which the readers turn into the default value; a subkey "Win" opens the application
		/// key's child Win.
		/// </summary>
		private bool RegRead(string subkey) {
			RegKeyVeldemex = Registry.CurrentUser.OpenSubKey("Software\\" + companyName);
			if( RegKeyVeldemex == null ) 	return false;
			string appkey = ApplicationName;
			if(subkey.Length > 0) appkey = ApplicationName + "\\" + subkey;
			RegKeyAppBase = RegKeyVeldemex.OpenSubKey(appkey);
			if(RegKeyAppBase == null) { RegClose(); return false; }
			return true;
		}
		/// <summary>
		/// CreateSubKey opens with write access and creates any missing level, so writes also
		/// succeed on a first run.
		/// </summary>
		private bool RegWrite(string subkey) {
			RegKeyVeldemex = Registry.CurrentUser.CreateSubKey("Software\\" + companyName);
			if( RegKeyVeldemex == null ) 	return false;
			string appkey = ApplicationName;
			if(subkey.Length > 0) appkey = ApplicationName + "\\" + subkey;
			RegKeyAppBase = RegKeyVeldemex.CreateSubKey(appkey);
			if(RegKeyAppBase == null) return false;
			return true;
		}
		private void RegClose() {
			if(RegKeyAppBase  != null)  RegKeyAppBase.Close();
			RegKeyAppBase = null;
			if(RegKeyVeldemex  != null)   RegKeyVeldemex.Close();
			RegKeyVeldemex = null;
		}
		public string ReadKeyString(string key,string defValue) {
			return ReadKeyString("",key,defValue);
		}
		public string ReadKeyString(string subkey,string key,string defValue) {
			string str;
			if(!RegRead(subkey)) return defValue;
			// GetValue returns defValue when the value name is missing; the cast expects a string
			// value and throws on another kind, such as a DWORD.
			str = (string)RegKeyAppBase.GetValue(key,defValue);
			RegClose();
			return str;
		}
		public int ReadKeyDWord(string key,int defValue) {
			return ReadKeyDWord("",key,defValue);
		}
		public int ReadKeyDWord(string subkey,string key,int defValue) {
			int l;
			if(!RegRead(subkey)) return defValue;
			// The same holds for DWORD values: a stored string makes the int cast throw.
			l = (int)RegKeyAppBase.GetValue(key,defValue);
			RegClose();
			return l;
		}
		public List<int> ReadKeyListInt(string subkey,string key,List<int> ilist) {
			string str = ReadKeyString(subkey,key,"");
			if(str.Length == 0) return ilist;
			string [] strs = str.Split(',');
			// A list needs at least two items, so a single "5" returns ilist unchanged. Otherwise
			// a new list replaces ilist entirely, with 0 for each item that fails to parse, so
			// "3,x,7" gives [3,0,7].
			if(strs.Length < 2) return ilist;
			List<int> li = new List<int>();
			foreach(string s in strs) {
				int nl = 0;
				try {
					nl = Convert.ToInt32(s);
				} catch(Exception) {
					nl = 0;
				}
				li.Add(nl);
			}
			return li;
		}
		public bool WriteKeyString(string key,string value) {
			return WriteKeyString("",key,value);
		}
		public bool WriteKeyString(string subkey,string key,string value) {
			if(!RegWrite(subkey)) return false;
			RegKeyAppBase.SetValue(key,value,RegistryValueKind.String);
			RegClose();
			return true;
		}
		public bool WriteKeyDWord(string key,int value) {
			return WriteKeyDWord("",key,value);
		}
		public bool WriteKeyDWord(string subkey,string key,int value) {
			if(!RegWrite(subkey)) return false;
			RegKeyAppBase.SetValue(key,value,RegistryValueKind.DWord);
			RegClose();
			return true;
		}
		public void WriteKeyListInt(string subkey,string key,List<int> ilist) {
			string str = "";
			// Values are joined with commas and no trailing comma; an empty list stores an empty
			// string, which ReadKeyListInt treats as absent.
			foreach(int n in ilist) str += n.ToString() + ",";
			if(str.Length > 0)
				str = str.Substring(0,str.Length-1);
			WriteKeyString(subkey,key,str);
		}
		public static  string FolderAppDataRoaming() {
			// Volatile Environment holds the logon session's variables; a missing key gives an
			// empty string, and a missing value gives null.
			RegistryKey rk = Registry.CurrentUser.OpenSubKey("Volatile Environment");
			if(rk == null)
				return "";
			string addat = (string)rk.GetValue("APPDATA");
			rk.Close();
			return addat;
		}
		public static string FolderAppDataLocal() {
			RegistryKey rk = Registry.CurrentUser.OpenSubKey("Volatile Environment");
			if(rk == null)
				return "";
			string addat = (string)rk.GetValue("LOCALAPPDATA");
			rk.Close();
			return addat;
		}
		public static string FolderHome() {
			RegistryKey rk = Registry.CurrentUser.OpenSubKey("Volatile Environment");
			if(rk == null)
				return "";
			string homedrive = (string)rk.GetValue("HOMEDRIVE");
			string homepath = (string)rk.GetValue("HOMEPATH");
			rk.Close();
			// Drive and path are simply joined, so "C:" and "\Users\x" give "C:\Users\x".
			return homedrive + homepath;
		}
	}
}
