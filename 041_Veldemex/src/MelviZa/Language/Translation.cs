using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Veldemex.Hash;
using MelviZa.WinHelp;

namespace MelviZa.Language
{
	/// <summary>
	///     singleton class for the translation of the client
	/// </summary>
	public sealed class Translation
	{
		/// <summary>
		///     the singleton instance
		/// </summary>
		private static readonly Translation instance = new Translation();

		/// <summary>
		///     the current lang
		/// </summary>
		private string m_CurrentLang;

		/// <summary>
		///     the xml to parse the translations
		/// </summary>
		private XmlDocument m_LangDoc;

		/// <summary>
		///     the path to the languages / translations
		/// </summary>
		private readonly string m_CurrentPath;

		/// <summary>
		///     is language loaded?
		/// </summary>
		private bool m_LanguageLoaded;

		/// <summary>
		///     does the language document need a signature
		/// </summary>
		private bool m_LangSignActive;

		/// <summary>
		///     the sign info to check
		/// </summary>
		private XmlSignInfo m_SignInfo;

		/// <summary>
		///     The checker for the gxl file
		/// </summary>
        private TranslationFileChecker _TranslationFileChecker;

        /// <summary>
        ///     the default constructor
        /// </summary>
        private Translation()
		{
			m_CurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Languages\";
			m_LangDoc = null;
			m_LanguageLoaded = false;
			m_LangSignActive = true;
			m_SignInfo = new XmlSignInfo("DataSet", "DataSet/@Signature", "<SIGNATURE_EXTRA>");
			m_CurrentLang = "";
			AppName = "";
		}

		/// <summary>
		///     the event handler for the language update
		/// </summary>
		public LanguageUpdatedHandler LanguageUpdated { get; set; }

		/// <summary>
		///     returns the singleton
		/// </summary>
		public static Translation Instance
		{
			get { return instance; }
		}

		/// <summary>
		///     returns/sets the application name
		/// </summary>
		public string AppName { get; set; }

		/// <summary>
		///     return the translated string
		/// </summary>
		/// <param name="xPath">the path to the element</param>
		/// <param name="defaultString">an empty string when the translation could not found</param>
		/// <returns>the translation value</returns>
		/// <example>
		///  Translation.Instance.Tranlate("/itemset/items/item[@name=\"hello\"]/@value"; "Hello");
		/// </example>
		public string Translate(string xPath, string defaultString)
		{
			string result;
			if (m_LangDoc != null)
			{
				try
				{
					result = m_LangDoc.SelectSingleNode(xPath).InnerText;
				}
				catch (Exception)
				{
					result = defaultString;
				}
			}
			else
			{
				return defaultString;
			}

			return result;
		}

		/// <summary>
		/// </summary>
		/// <param name="xPath"></param>
		/// <param name="transString"></param>
		/// <returns></returns>
		public bool Translate(string xPath, ref string transString)
		{
			var res = true;
			try
			{
				if (m_LangDoc != null)
				{
					transString = m_LangDoc.SelectSingleNode(xPath).InnerText;
				}
				else
				{
					transString = "";
				}
			}
			catch (Exception)
			{
				res = false;
			}

			return res;
		}

		/// <summary>
		///     returns a translation from the root path
		/// </summary>
		/// <param name="mainNode">the element with the content</param>
		/// <param name="subNode">a sub element</param>
		/// <param name="defaultString">default string when the entry is not there</param>
		/// <returns>the translated string</returns>
		public string TranslateDataSet(string mainNode, string subNode, string defaultString)
		{
			try
			{
				if (m_LangDoc != null)
				{
					var xPath = CreateXPath("DataSet", mainNode, subNode);
					return m_LangDoc.SelectSingleNode(xPath)?.InnerText ?? defaultString;
				}
			}
			catch (Exception)
			{
				return defaultString;
			}

			return defaultString;
		}

		/// <summary>
		///     create a xpath full qualified statement for easy use
		/// </summary>
		/// <param name="args">takes multiple string values to create a string</param>
		/// <returns>a xpath full qualified string</returns>
		private string CreateXPath(params string[] args)
		{
			return string.Join("/", args);
		}

		/// <summary>
		///     return the given node defined by xPath
		/// </summary>
		/// <param name="xPath">the path to the element</param>
		/// <returns></returns>
		public XmlNode GetNode(string xPath)
		{
			if (m_LangDoc != null && !string.IsNullOrEmpty(xPath))
			{
				return m_LangDoc.SelectSingleNode(xPath);
			}

			return null;
		}

		/// <summary>
		///     return the the document
		/// </summary>
		public XmlDocument Doc => m_LangDoc;

		/// <summary>
		///     get or set the language
		///     language should be the exact file name
		/// </summary>
		public string Language
		{
			get { return m_CurrentLang; }
			set
			{
				//check for the same value first
				if (m_CurrentLang != value || !m_LanguageLoaded)
				{
					m_CurrentLang = value;
					//try to load the language file
					m_LanguageLoaded = Load();

					//when it fails, try to load the default language English						
					if (!m_LanguageLoaded)
					{
						SetDefaultLang();
						m_LanguageLoaded = Load(); //language english should be in any one case
					}

					if (LanguageUpdated != null)
					{
						if (m_LanguageLoaded)
						{
							LanguageUpdated(m_CurrentLang);
						}
					}
				}
			}
		}

		/// <summary>
		/// </summary>
		public bool LanguageLoaded => m_LanguageLoaded && IsAppNameOk;

		/// <summary>
		///     search for the gxl files and returns the list
		/// </summary>
		public string[] Languages
		{
			get
			{
				try
				{
					//build the list
					var list = LanguageFiles;
					for (var i = 0; i < list.Length; i++)
					{
						list[i] = Path.GetFileNameWithoutExtension(list[i]);
					}

					//return the filenames of the files
					return list;
				}
				catch (Exception)
				{
					return new string[0];
				}
			}
		}

		/// <summary>
		///     the gxl files with the full qualified path
		/// </summary>
		public string[] LanguageFiles
		{
			get
			{
				try
				{
					//return the filenames of the files
					return Directory.GetFiles(m_CurrentPath, "*.gxl");
				}
				catch (Exception)
				{
					return new string[0];
				}
			}
		}

		/// <summary>
		///     method for loading the gxl file
		/// </summary>
		private bool Load()
		{
			m_LangDoc = null;
			//prepare the filename
			var filename = m_CurrentPath + m_CurrentLang + ".gxl";
			//be sure to work with the filename
			if (!File.Exists(filename))
			{
				filename = m_CurrentPath + m_CurrentLang;
			}
			try
			{
				//check wether it exists
				if (!File.Exists(filename))
				{
					return false;
				}

				//load it
				m_LangDoc = new XmlDocument();
				m_LangDoc.Load(filename);

				if (m_LangSignActive)
				{
					var sign = new XmlSign(m_LangDoc);
					//security check
					var ok = sign.CheckSignature(m_SignInfo);
					if (!ok)
					{
						m_LangDoc = null;
					}
				}
				CheckTranslationFile();
				return m_LangDoc != null;
			}
			catch (Exception)
			{
				m_LangDoc = null;
				return false;
			}
		}

		/// <summary>
		///     sets the language parameter to default
		/// </summary>
		private void SetDefaultLang()
		{
			m_CurrentLang = "English";
		}

		/// <summary>
		///     the sign info class
		/// </summary>
		public XmlSignInfo SignInfo
		{
			set
			{
				m_SignInfo = value;
				if (m_SignInfo != null && m_SignInfo.Extra == "FreeWilly")
				{
					m_LangSignActive = false;
				}
			}
		}

		/// <summary>
		///     Returns if the Appname is ok
		///     if not, language cannot load
		/// </summary>
		public bool IsAppNameOk => _TranslationFileChecker == null || _TranslationFileChecker.IsAppNameOK;

        /// <summary>
        /// if the gxl has a scope associated
        /// the appname is going to be checked
        /// the document is invalidating if not correct
        /// </summary>
        /// <returns></returns>
        private void CheckTranslationFile()
		{
			if(m_LangDoc != null)
			{
				try
				{
					_TranslationFileChecker = new TranslationFileChecker(m_LangDoc);
					if (!_TranslationFileChecker.CheckApp(AppName, m_SignInfo.SignaturePath))
					{
						m_LangDoc = null;
					}
				}
				catch
				{ 
				}
			}
		}
	}
}
