using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Veldemex.Hash
{
	/// <summary>
	///     a easy class to control signed XML - Data
	/// </summary>
	public class XmlSign
	{
		/// <summary>
		///     the valid Attribute
		/// </summary>
		private const string ValidFrom = "from";

		/// <summary>
		///     the valid until Attribute
		/// </summary>
		private const string ValidTo = "to";

		/// <summary>
		///     the format for to parse the date
		/// </summary>
		protected const string DateFormat = @"yyyy-MM-dd HH-mm";

		/// <summary>
		///     current xml document
		/// </summary>
		protected XmlDocument m_Doc;

		/// <summary>
		///     the class constructor
		/// </summary>
		/// <param name="doc">the document to work with</param>
		public XmlSign(XmlDocument doc)
		{
			m_Doc = doc;
		}

		/// <summary>
		///     check the siganture with the given SignInfo
		/// </summary>
		/// <param name="signInfo"></param>
		public bool CheckSignature(XmlSignInfo signInfo)
		{
			return signInfo != null && CheckSignature(signInfo.CheckPath, signInfo.SignaturePath, signInfo.Extra);
		}

		/// <summary>
		///     check hash value of the given xmlpath
		///     with the other given xmlpath
		///     signature path can imply valid and until date
		/// </summary>
		/// <param name="xPathToCheck">the path to the element to check</param>
		/// <param name="xPathToSignature">path to the signature</param>
		/// <param name="extra">the extra string is going to add in front of the checked element</param>
		/// <returns>true when the signature is ok</returns>
		public bool CheckSignature(string xPathToCheck, string xPathToSignature, string extra)
		{
			var ok = false;
			if (!string.IsNullOrEmpty(xPathToCheck) && !string.IsNullOrEmpty(xPathToSignature))
			{
				var ext = CalcExtra(xPathToSignature, extra);
				var hash = CalcSignature(xPathToCheck, ext);
				var sig = ReadEntry(xPathToSignature);
				ok = hash.Equals(sig);
			}

			return ok;
		}

		/// <summary>
		///     calculates the permission signature of the given path
		/// </summary>
		/// <param name="xPath">the path to the element</param>
		/// <param name="extra">the extra string before the element</param>
		/// <returns>the signature of the element</returns>
		/// <seealso cref="GenerateExtra" />
		protected string CalcSignature(string xPath, string extra)
		{
			var node = GetNode(xPath);
			var md5 = new MD5CryptoServiceProvider();
			var bytes = Encoding.UTF8.GetBytes(extra + node.InnerXml);

			return Convert.ToBase64String(md5.ComputeHash(bytes));
		}

		/// <summary>
		///     method calculates the extra string
		///     it checks the "from" and "to" attribute
		///     and generates a extra string [ only date until minute ]
		/// </summary>
		/// <param name="signatureXPath">path to the signture element</param>
		/// <param name="extra">the extra value as a string</param>
		/// <returns>the extra string</returns>
		private string CalcExtra(string signatureXPath, string extra)
		{
			var res = extra;

			var startTime = "";
			var endTime = "";
			try
			{
				var startTimeXPath = GetStartDatePath(signatureXPath);
				var endTimeXPath = GetEndDatePath(signatureXPath);
				if (!string.IsNullOrEmpty(startTimeXPath))
				{
					startTime = ReadEntry(startTimeXPath);

					if (!string.IsNullOrEmpty(startTime))
					{
						var valid = DateTime.ParseExact(startTime, DateFormat, CultureInfo.InvariantCulture);
						var now = DateTime.Now;
						if (valid != InvalidDate && now.CompareTo(valid) >= 0)
						{
							var endOfValid = DateTime.MinValue;
							if (!string.IsNullOrEmpty(endTimeXPath))
							{
								endTime = ReadEntry(endTimeXPath);
								if (!string.IsNullOrEmpty(endTime))
								{
									endOfValid = DateTime.ParseExact(endTime, DateFormat, CultureInfo.InvariantCulture);
									if (endOfValid != InvalidDate && now.CompareTo(endOfValid) > 0)
									{
										endOfValid = DateTime.MinValue;
									}
								}
							}

							res = GenerateExtra(extra, valid, endOfValid);
						}
					}
				}
			}
			catch
			{
			}

			return res;
		}

		/// <summary>
		///     generates a valid extra string
		///     it checks wether the valid date is smaller
		///     than the current time to ignore the given date
		/// </summary>
		/// <param name="extra">the extra value to add in front of the spacetime string</param>
		/// <param name="startTime">the valid date</param>
		/// <param name="endTime">the valid until date</param>
		/// <returns>the extra for any later steps</returns>
		protected string GenerateExtra(string extra, DateTime startTime, DateTime endTime)
		{
			var st = "";
			var et = "";
			if (startTime != InvalidDate)
			{
				st = startTime.ToString(DateFormat);
			}
			if (endTime != InvalidDate)
			{
				et = endTime.ToString(DateFormat);
			}

			return extra + st + et;
		}

		/// <summary>
		///     read a entry from the given xmldocument
		/// </summary>
		/// <param name="xPath">the path to the element</param>
		/// <returns>the content of it</returns>
		private string ReadEntry(string xPath)
		{
			var res = "";
			if (!string.IsNullOrEmpty(xPath))
			{
				res = xPath;
				var node = GetNode(res);
				if (node != null)
				{
					res = node.InnerText;
				}
			}

			return res;
		}

		/// <summary>
		///     returns the parent element of the attribute path
		/// </summary>
		/// <param name="xPath">signature xpath with attrib at the end</param>
		/// <returns>the path of the element</returns>
		protected string GetAttributeParent(string xPath)
		{
			var pos = xPath.LastIndexOf("/@");
			if (pos >= 0)
			{
				return xPath.Substring(0, pos);
			}

			return "";
		}

		/// <summary>
		///     returns the attrib xpath for the valid attribute
		/// </summary>
		/// <param name="signatureXPath">xpath for the signature element</param>
		/// <returns>xpath for the from</returns>
		protected string GetStartDatePath(string signatureXPath)
		{
			var parent = GetAttributeParent(signatureXPath);
			if (!string.IsNullOrEmpty(parent))
			{
				return parent + "/@" + ValidFrom;
			}

			return "";
		}

		/// <summary>
		///     returns the attrib xpath for the valid until attrubute
		/// </summary>
		/// <param name="signatureXPath">xpath for the signature</param>
		/// <returns>xpath for the to attribute</returns>
		protected string GetEndDatePath(string signatureXPath)
		{
			var parent = GetAttributeParent(signatureXPath);
			if (!string.IsNullOrEmpty(parent))
			{
				return parent + "/@" + ValidTo;
			}

			return "";
		}

		/// <summary>
		///     helper method for getting the node of the document
		/// </summary>
		/// <param name="xPath">the path to the element</param>
		/// <returns>the node</returns>
		protected XmlNode GetNode(string xPath)
		{
			if (m_Doc != null && !string.IsNullOrEmpty(xPath))
			{
				return m_Doc.SelectSingleNode(xPath);
			}

			return null;
		}

		/// <summary>
		///     the date for which the content is not valid
		/// </summary>
		protected DateTime InvalidDate => DateTime.MinValue;
	}

	/// <summary>
	///     a super pack class of this file
	/// </summary>
	public class XmlSignInfo
	{
		/// <summary>
		///     set with the default value for no check a xml file
		/// </summary>
		public XmlSignInfo()
		{
			CheckPath = "";
			SignaturePath = "";
			Extra = "";
		}

		/// <summary>
		///     call with the values for the check
		/// </summary>
		/// <param name="checkPath"></param>
		/// <param name="signPath"></param>
		/// <param name="extra"></param>
		public XmlSignInfo(string checkPath, string signPath, string extra)
		{
			CheckPath = checkPath;
			SignaturePath = signPath;
			Extra = extra;
		}

		/// <summary>
		///     the path to the element to check
		/// </summary>
		public string CheckPath { get; set; }

		/// <summary>
		///     the signature path
		/// </summary>
		public string SignaturePath { get; set; }

		/// <summary>
		///     the extra to add before the element
		/// </summary>
		public string Extra { get; set; }

		/// <summary>
		///     only for test purpose and not used files
		/// </summary>
		/// <returns></returns>
		public static XmlSignInfo AllowUnsignedFiles()
		{
			return new XmlSignInfo("", "", "FreeWilly");
		}
	}
}
