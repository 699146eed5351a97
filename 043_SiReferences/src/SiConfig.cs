/*
 * Reads and writes key=value settings grouped under [section] headers in a text file named after
 * the application. Every read rescans the whole file through ReadMainPairList, and every write
 * reads all lines, edits them in memory and writes the whole file back, so nothing is cached
 * between calls. Section headers match without regard to case, while keys must match exactly. The
 * typed Ini methods are wrappers: reads fall back to the given default and clamp numbers into a
 * range, and writes turn values into text with SiBase before WriteKeyString.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SiReferences {
	/// <summary>
	/// Summary description for SiConfig.
	/// </summary>
	public class SiConfig {
		[System.Diagnostics.DebuggerStepThrough]
		public SiConfig(string applicationName) {
			// No folder is added, so the name resolves against the current working directory. The
			// empty file is created up front because WriteKeyString returns without writing when
			// the file is missing; any error from the create is swallowed.
			fileName =  applicationName + ".ini";
			if(!File.Exists(fileName)) {
				try {
					File.Create(fileName).Close();
				} catch(Exception) {
				}
			}
		}
		private class StringPair {
			public string key = string.Empty;
			public string val = string.Empty;
			public StringPair() {
			}
			public StringPair(string k,string v) {
				this.key = k;
				this.val = v;
			}
		};
		/// <summary>
		/// Searches linearly for an exact, case-sensitive key and returns the first match, so a
		/// repeated key later in the same section is not seen.
		/// </summary>
		private class StringPairList: List<StringPair> {
			public int FindKey(string ky) {
				for(int i=0;i < this.Count;i++) {
					if(string.Compare(base[i].key,ky) == 0)
						return i;
				}
				return -1;
			}
		}
		private string fileName;

		public string FileName {
			get {
				return fileName;
			}
			set{
				fileName = value;
			}
		}
		/// <summary>
		/// A missing key yields an empty pair, and the readers treat its empty val as absent.
		/// </summary>
		private StringPair ReadKey(string mainkey,string key) {
			StringPairList pl = ReadMainPairList(mainkey);
			int idx = pl.FindKey(key);
			if(idx >= 0)
				return pl[idx];
			return new StringPair();
		}
		private StringPairList ReadMainPairList(string mainkey) {
			StringPairList pl = new StringPairList();
			if(!File.Exists(fileName))
				return pl;

			string[] lines = null;
			try {
				lines = File.ReadAllLines(fileName);
			} catch(Exception e) {
				MessageBox.Show(e.Message);
				return pl;
			}
			// The header is compared only against the start of each line, without regard to case,
			// so text after the closing ] is allowed.
			mainkey = "[" + mainkey + "]";
			for(int i=0;i < lines.Length;i++) {
				string str =lines[i];
				if(string.IsNullOrEmpty(str))
					continue;
				if(str.Length < mainkey.Length)
					continue;
				// compare string upto length of mainkey
				str = str.Substring(0,mainkey.Length);
				// Inside the section, empty lines are skipped and the first line starting with [
				// ends it. Each other line is split at =, and only the trimmed text between the
				// first and second = becomes the value; a line with no = gives a key with an empty
				// value.
				if(string.Compare(str,mainkey,true) == 0) {
					i++;	// next line
					while(i < lines.Length) {
						str = lines[i];
						if(string.IsNullOrEmpty(str)) {	// skip empty lines
							i++;
							continue;
						}
						if(string.Compare(str.Substring(0,1),"[") == 0) {
							return pl;						// return on new mainkey
						}
						string [] eqStr = lines[i].Split('=');
						StringPair sp = new StringPair();
						sp.key = eqStr[0].Trim();
						if(eqStr.Length > 1)
							sp.val = eqStr[1].Trim();
						pl.Add(sp);
						i++;
					}
					// Only the first section with a matching header is read.
					break;
				}
			}
			return pl;
		}
		public void WriteKeyString(string mainkey,string key,string val) {
			if(!File.Exists(fileName))
				return;
			string[] lines = null;
			try {
				lines = File.ReadAllLines(fileName);
			} catch(Exception e) {
				MessageBox.Show(e.Message);
				return;
			}
			// minf is the index of the header line and mint the index just after the last key line
			// read, where a new key is inserted; both stay -1 when the section is missing.
			int minf = -1;
			int mint = -1;
			StringPairList pl = new StringPairList();
			List<int> plLines = new List<int>();
			mainkey = "[" + mainkey + "]";
			for(int i=0;i < lines.Length;i++) {
				string str =lines[i];
				if(string.IsNullOrEmpty(str))
					continue;
				if(str.Length < mainkey.Length)
					continue;
				// compare string upto length of mainkey
				str = str.Substring(0,mainkey.Length);
				if(string.Compare(str,mainkey,true) == 0) {
					minf = i;
					i++;	// next line
					mint = i;
					while(i < lines.Length) {
						str = lines[i];
						if(string.IsNullOrEmpty(str)) {	// skip empty lines
							i++;
							continue;
						}
						if(string.Compare(str.Substring(0,1),"[") == 0) {
							break;						// stop on new mainkey
						}
						string [] eqStr = lines[i].Split('=');
						StringPair sp = new StringPair();
						sp.key = eqStr[0].Trim();
						if(eqStr.Length > 1)
							sp.val = eqStr[1].Trim();
						pl.Add(sp);
						plLines.Add(i);
						i++;
						mint = i;
					}
					break;
				}
			}
			// An existing key is overwritten at the line it was read from, recorded in plLines at
			// the key's place in pl. A missing key is inserted at mint, or a new section is appended
			// when the header was not found.
			string stoadd = key + "=" + val;
			int idx = pl.FindKey(key);
			if(idx >= 0) { // key was found
				lines[plLines[idx]] = stoadd;
				File.WriteAllLines(fileName, lines);
			} else {
				List<string> lstr = new List<string>();
				for(int i=0; i < lines.Length; i++)
					lstr.Add(lines[i]);
				if(minf >= 0)			// main key was found
					lstr.Insert(mint,stoadd);
				else {
					// The blank line separates the new section from existing content, so an empty
					// file starts directly with the header.
					if(lines.Length > 0)
						lstr.Add("");
					lstr.Add(mainkey);
					lstr.Add(stoadd);
				}
				string[] strs = new string[lstr.Count];
				for(int i=0;i<lstr.Count;i++)
					strs[i] = lstr[i];
				File.WriteAllLines(fileName, strs);
			}
		}
		/// <summary>
		/// li serves as both the default and the size: only as many entries as li already holds are
		/// overwritten, so "4,5" read into [0,0,0] gives [4,5,0]. Extra values are dropped, and
		/// text that is not a number makes Convert.ToInt32 throw out of this method.
		/// </summary>
		public List<int> IniReadIntList(string mainkey,string key,List<int> li) {
			string valstr;
			string defstr = string.Empty;
			valstr = IniReadString(mainkey,key,defstr);
			if(valstr.Length == 0)
				return li;
			string [] strs = valstr.Split(',');
			for(int i=0; i<strs.Length;i++) {
				if(i >= li.Count)
					break;
				li[i] = SiBase.StringToInt(strs[i]);
			}
			return li;
		}		
		/// <summary>
		/// Text that fails to parse gives defval without clamping, while a parsed value is clamped,
		/// so with the range 0..1 a stored 7 reads as 1.
		/// </summary>
		public int IniReadInt(string mainkey,string key,int defval,int minval,int maxval) {
			StringPair dl = ReadKey(mainkey,key);
			int v;
			if(dl.val.Length > 0) {
				try {
					v = Math.Max(Math.Min(Convert.ToInt32(dl.val),maxval),minval);
				} catch(Exception) {
					v = defval;
				}
			} else
				return defval;
			return v;
		}
		public double IniReadDouble(string mainkey,string key,double defval,double minval,double maxval) {
			StringPair dl = ReadKey(mainkey,key);
			if(dl.val.Length > 0) {
				// There is no catch here, so text that does not parse throws; a stored "NaN"
				// passes through Math.Min and Math.Max as NaN.
				return Math.Max(Math.Min(SiBase.StringToDouble(dl.val),maxval),minval);
			} else
				return defval;
		}
		public bool IniReadBool(string mainkey,string key,bool defval) {
			int def = 0;
			if(defval)
				def = 1;
			// Any nonzero number clamps to 1 and reads as true, and a negative number clamps to 0
			// and reads as false.
			if(IniReadInt(mainkey,key,def,0,1) > 0)
				return true;
			return false;
		}
		public string IniReadString(string mainkey,string key,string defstr) {
			StringPair dl = ReadKey(mainkey,key);
			// An empty stored value counts as missing and yields defstr.
			if(!string.IsNullOrEmpty(dl.val))
				return dl.val;
			return defstr;
		}
		public void IniWriteInt(string mainkey,string key,int val) {
			WriteKeyString(mainkey,key,val.ToString());
		}
		/// <summary>
		/// Values are joined with commas and no trailing comma; an empty list writes key= with
		/// nothing after it, which reads back as missing.
		/// </summary>
		public void IniWriteIntList(string mainkey,string key,List<int> li) {
			string valstr = string.Empty;
			for(int i=0;i<li.Count;i++)
				valstr += li[i].ToString() + ",";
			if(valstr.Length > 0)
				valstr = valstr.Substring(0,valstr.Length-1);
			WriteKeyString(mainkey,key,valstr);
		}		
		/// <summary>
		/// decsp sets the number of decimal places, and the point in the text reads back through
		/// StringToDouble in any culture.
		/// </summary>
		public void IniWriteDouble(string mainkey,string key,double val,int decsp) {
			WriteKeyString(mainkey,key,SiBase.DoubleToString(val,decsp));
		}
		public void IniWriteString(string mainkey,string key,string str) {
			WriteKeyString(mainkey,key,str);
		}
		public void IniWriteBool(string mainkey,string key,bool val) {
			if(val)
				IniWriteInt(mainkey,key,1);
			else
				IniWriteInt(mainkey,key,0);
		}
	}
}
