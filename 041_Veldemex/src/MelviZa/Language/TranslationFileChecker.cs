/*
 * Checks whether an XML translation document belongs to a given application. CheckApp stores the
 * expected name and turns the supplied attribute XPath into the path of the App attribute on the
 * same element. It then reads that attribute's text and compares it with the name, ignoring case
 * and surrounding spaces. The outcome is kept in a field that IsAppNameOK exposes; it stays true
 * whenever there is no name, no document or no App attribute to compare against.
 */
using System;
using System.Xml;

namespace MelviZa.Language
{
    internal class TranslationFileChecker
    {
        private const string AppNameEntryName = "App";
        protected const string DateFormat = "yyyy-MM-dd HH-mm";

        protected XmlDocument _XmlDoc;
        private string _AppName = "";
        /// <summary>
        /// Starts true, so IsAppNameOK reports success before any check has run.
        /// </summary>
        private bool _IsAppNameOK = true;


        #region main functions

        public TranslationFileChecker(XmlDocument doc)
        {
            _XmlDoc = doc;
        }

        public bool CheckApp(string appName, string xPath)
        {
            _AppName = appName;
            return CheckApp(xPath);
        }

        public bool IsAppNameOK
        {
            get { return _IsAppNameOK; }
        }

        #endregion

        #region XML functions

        private bool CheckApp(string xPath)
        {
            // Reset first so a failure from an earlier call does not carry over.
            _IsAppNameOK = true;
            var searchString = _AppName.ToLower().Trim();
            if (!string.IsNullOrEmpty(searchString) && _XmlDoc != null)
            {
                // For example "/Texts/Item/@Value" becomes "/Texts/Item/@App".
                var parentXPath = GetAppNamePath(xPath);
                var entry = ReadEntry(parentXPath);
                if (!string.IsNullOrEmpty(entry))
                {
                    // Only reached when the attribute has text; for example the name " Rail " and
                    // the attribute "RAIL" both reduce to "rail" and match.
                    _IsAppNameOK = searchString.Equals(entry.ToLower().Trim());
                }
            }
            return _IsAppNameOK;
        }

        /// <summary>
        /// Get the path to the application name or an empty string
        /// </summary>
        protected string GetAppNamePath(string appPathXPath)
        {
            var parentXPath = GetAttributeParent(appPathXPath);
            if (!string.IsNullOrEmpty(parentXPath))
            {
                return parentXPath + "/@" + AppNameEntryName;
            }
            return "";
        }

        private string ReadEntry(string xPath)
        {
            var result = "";
            if (!string.IsNullOrEmpty(xPath))
            {
                var node = GetNode(xPath);
                if (node != null)
                {
                    result = node.InnerText;
                }
            }
            return result;
        }

        /// <returns>
        /// Full XPath to the parent of attribute or an empty string if no attribute or not parent
        /// </returns>
        protected string GetAttributeParent(string xPath)
        {
            // Cuts at the last "/@", so only the final attribute step is removed; xPath must not
            // be null.
            var lastSlash = xPath.LastIndexOf(@"/@");
            if (lastSlash >= 0)
            {
                return xPath.Substring(0, lastSlash);
            }
            return "";
        }

        /// <summary>
        /// Return a single node or null if not found
        /// </summary>
        protected System.Xml.XmlNode GetNode(string xPath)
        {
            if (_XmlDoc != null && !string.IsNullOrEmpty(xPath))
            {
                return _XmlDoc.SelectSingleNode(xPath);
            }
            return null;
        }

        #endregion
    }
}
