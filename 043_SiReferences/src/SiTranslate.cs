/*
 * Looks up interface texts by key among the child elements of an XML node, where each element name
 * is a key and its inner text is the translation. Translater receives that node once and then
 * replaces the Text of controls, tool strip items or plain strings. It keeps the old text when the
 * node is null or no child matches. TxtTable holds its own key/value list and overwrites each
 * value from the matching child of a node passed in.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace SiReferences
{
	/// <summary>
	/// Summary description for SiTranslate.
	/// </summary>
	public class SiTranslate
	{
		public class StringPair {
			private string key = string.Empty;
			private string value = string.Empty;
			public string Key {
				set {
					key = value;
				}
				get {
					return key;
				}
			}
			public string Value {
				set {
					this.value = value;
				}
				get {
					return value;
				}
			}
			public StringPair() {
			}
			public StringPair(string ky,string val) {
				key = ky;
				value = val;
			}
		}
		/// <summary>
		/// FoundAt and GetValue search linearly with ordinal, case-sensitive equality and return
		/// the first match; GetValue gives an empty string for a missing key.
		/// </summary>
		public class StringPairList: List<StringPair> {
			/// <summary>
			/// Adds without checking for an existing key, so duplicates are kept and only the first
			/// one is found.
			/// </summary>
			public virtual void Add(string key,string val) {
				base.Add(new StringPair(key,val));
			}
			public int FoundAt(string key) {
				for(int i=0;i < Count;i++) {
					if(key == this[i].Key)
						return i;
				}
				return -1; // not found
			}
			public string GetValue(string key) {
				int p = FoundAt(key);
				if(p >= 0)
					return this[p].Value;
				else
					return ""; // not found
			}
		}

		public class TxtTable: StringPairList {
			protected XmlDocument doc;
			public override void Add(string ky,string val) {
				base.Add(new StringPair(ky,val));
			}
			public void Translate(XmlNode node) {
				if(node == null)
					return;
				// For each entry, the first child whose element name equals the key supplies the
				// new value; entries with no match keep their value, and children with no matching
				// entry are ignored.
				for(int i = 0;i < Count;i++) {
					foreach(XmlNode n in node.ChildNodes) {
						if(this[i].Key == n.Name) {
							this[i].Value = n.InnerText;
							break;
						}
					}
				}
			}
		}
		public SiTranslate()
		{
		}

	}
	/// <summary>
	/// Summary description for Translater.
	/// </summary>
	public class Translater {
		private readonly XmlNode _node;

		public Translater(XmlNode n) {
			_node = n;
		}
		public void Translate(Control c,string key) {
			Translate(c,key,"");
		}
		/// <summary>
		/// sadd is appended only to a found translation, not to text that is kept, so key "Open"
		/// with sadd "..." gives the translated text followed by "...".
		/// </summary>
		public void Translate(Control c,string key,string sadd) {
			c.Text = TranslateString(c.Text,key,sadd);
		}
		public void Translate(ToolStripItem t,string key) {
			Translate(t,key,"");
		}
		public void Translate(ToolStripItem t,string key,string sadd) {
			t.Text = TranslateString(t.Text,key,sadd);
		}
		public void Translate(ref string s,string key) {
			s = TranslateString(s,key,"");
		}
		public void Translate(ref string s,string key,string sadd) {
			s = TranslateString(s,key,sadd);
		}
		public string TranslateString(string sdefault,string key) {
			return TranslateString(sdefault,key,"");
		}
		/// <summary>
		/// The first child element whose name is exactly the key wins, and InnerText includes the
		/// text of any nested elements.
		/// </summary>
		public string TranslateString(string sdefault,string key,string sadd) {
			if(_node == null)
				return sdefault;
			foreach(XmlNode akt in _node.ChildNodes) {
				if(akt.Name == key)
					return akt.InnerText + sadd;
			}
			return sdefault;
		}

	}
}
