/*
 * Checks a language file's Signature attribute on its DataSet root element. The attribute must
 * equal a Base64 MD5 hash of the DataSet's inner XML prefixed by a salt string, and the optional
 * from and to attributes bound when the file is accepted. ValidateSignature rejects files outside
 * that window, builds the prefix through GetSignatureExtra, hashes with CalculateSignature and
 * compares the results.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Brimeto.Rw.Wpf.Core.Localization
{
    internal static class XmlSign
    {
        private const string XPathDataset = "DataSet";
        private const string XPathSignature = "DataSet/@Signature";
        private const string XPathValidFrom = "DataSet/@from";
        private const string XPathValidTo = "DataSet/@to";
        private const string SignatureExtra = "<signature-salt>";

        /// <summary>
        /// Dates are parsed only in exactly this pattern with invariant formatting, and
        /// ValidateSignature reads them as UTC.
        /// </summary>
        private static readonly IFormatProvider Nf = CultureInfo.InvariantCulture;
        private const string DateFormat = "yyyy-MM-dd HH-mm";
        private const DateTimeStyles DateStyle = DateTimeStyles.AssumeUniversal;

        public static bool ValidateSignature(string filename)
        {
            var document = new XmlDocument();
            using (var reader = new StreamReader(filename))
                document.Load(reader);

            string sig = document.SelectSingleNode(XPathSignature)?.InnerText;
            string sigFrom = document.SelectSingleNode(XPathValidFrom)?.InnerText;
            string sigTo = document.SelectSingleNode(XPathValidTo)?.InnerText;
            var xml = document.SelectSingleNode(XPathDataset)?.InnerXml;

            // A missing Signature attribute or DataSet element fails validation outright.
            if (sig == null || xml == null)
                return false;

            // Signature Valid from??
            var now = DateTime.UtcNow;
            // A from or to value that is absent or unparsable does not reject the file; it only
            // changes which prefix GetSignatureExtra returns.
            if (DateTimeOffset.TryParseExact(sigFrom, DateFormat, Nf, DateStyle, out var from) && now < from)
                return false;

            // Signature Valid Till??
            if (DateTimeOffset.TryParseExact(sigTo, DateFormat, Nf, DateStyle, out var to) && now > to)
                return false;
            
            // The Base64 strings are compared ordinally and case-sensitively.
            return string.Equals(CalculateSignature(GetSignatureExtra(sigFrom, sigTo) + xml), sig);
        }

        private static string GetSignatureExtra(string validFrom, string validTo)
        {
            // The dates join the hashed text only when both parse and the local time lies between
            // them; otherwise the bare SignatureExtra prefix is used.
            if (validFrom == null || validTo == null)
                return SignatureExtra;

            var invariant = CultureInfo.InvariantCulture;
            if (!DateTime.TryParseExact(validFrom, DateFormat, invariant, DateTimeStyles.None, out var from) ||
                !DateTime.TryParseExact(validTo, DateFormat, invariant, DateTimeStyles.None, out var to))
                return SignatureExtra;

            var now = DateTime.Now;
            if (from == DateTime.MinValue || now.CompareTo(from) < 0 || now.CompareTo(to) > 0)
                return SignatureExtra;
            
            // The raw attribute strings are appended rather than reformatted dates, so the hashed
            // text uses exactly the characters found in the file.
            return SignatureExtra + validFrom + validTo;
        }

        private static string CalculateSignature(string dataToSign)
        {
            // Hashes the UTF-8 bytes of the text and returns them Base64-encoded, the form
            // compared with the Signature attribute.
            var cryptoServiceProvider = MD5.Create();
            var hashByteSignature = cryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(dataToSign));
            return Convert.ToBase64String(hashByteSignature);
        }
    }
}
