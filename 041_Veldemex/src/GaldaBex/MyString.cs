/*
 * Checks a license file against a caller-supplied serial and stores the outcome in instance
 * fields, which the parameterless accessors and Length then return. Equals reads the file as a
 * stream of doubles and turns them into text fields through decode. It then runs a chain of checks
 * in which most steps run only while errorCode is still 0, so the first failure usually decides
 * the code. A writable key under HKLM keeps a per-license expiry marker and a last-run timestamp
 * between calls, so an expired license or a clock set back can be detected. Build must be called
 * before Equals for the build-date checks to run.
 */
using System;
using System.Globalization;
using System.IO;

using Microsoft.Win32;

namespace GaldaBex 
{
    public class MyString
    {
        private readonly string dummy;
        /// <summary>
        /// Each Equals call rewrites expireDate, updateDate, releasedModules and errorMessage; only
        /// Build sets buildDate.
        /// </summary>
        string expireDate = "", updateDate = "", buildDate, releasedModules, errorMessage = "";
        int errorCode;

        public MyString(string s)
        {
            dummy = s;
            buildDate = "";
            releasedModules = "";
            errorCode = 0;
        }

        /// <summary>
        /// Equals runs the build-date checks only when this value is exactly 10 characters long;
        /// any other length skips them.
        /// </summary>
        public void Build(string s)
        {
            buildDate = s;
        }
        public string Finish()
        {
            return expireDate;
        }
        public string Update()
        {
            return updateDate;
        }
        public string Release()
        {
            return releasedModules;
        }
        public string Undo()
        {
            return errorMessage;
        }

        /// <summary>
        /// Error code from the last Equals call: 0 on success, otherwise a negative code for the
        /// failed check.
        /// </summary>
        public Int32 Length
        {
            get
            {
                return errorCode;
            }
        }

        /// <summary>
        /// Returns true only when errorCode ends at 0. Every result field except buildDate is reset
        /// at the start, so a new call never sees results from an earlier one.
        /// </summary>
        public bool Equals(string serial, string fName)
        {
            RegistryKey registryKey = null;
            updateDate = "01.01.1900";
            releasedModules = "";
            expireDate = "01.01.1900";
            errorCode = 0;
            IFormatProvider format = new CultureInfo("de-DE", true);
            DateTime now = DateTime.Now;

            FileStream fs = null;
            BinaryReader binr = null;
            System.Collections.ArrayList al = new System.Collections.ArrayList();

            // Read license code
            if (!System.IO.File.Exists(fName))
                errorCode = -1;
            else
            {
                try
                {
                    fs = System.IO.File.OpenRead(fName);
                    binr = new System.IO.BinaryReader(fs);
                    // Reads 8-byte doubles until the end of the file. If the file length is not a
                    // multiple of 8, ReadDouble throws and the catch sets -2.
                    while (fs.Position < fs.Length)
                        al.Add(binr.ReadDouble());
                    binr.Close();
                    fs.Close();
                }
                catch
                {
                    if (fs != null)
                        fs.Close();
                    if (binr != null)
                        binr.Close();
                    errorCode = -2;
                }
            }

            // This two-element default is used only when reading or decoding fails. In that case
            // errorCode is already nonzero and the array is never indexed.
            string[] str = new string[2];
            if (errorCode == 0)
            {
                try
                {
                    //Get license contents
                    double[] d1 = new double[al.Count];
                    for (int x = 0; x < d1.Length; x++)
                        d1[x] = (double)al[x];
                    str = decode(d1);
                }
                catch
                {
                    errorCode = -3;
                }
            }

            //Check number of license elements
            if (errorCode == 0 && str.Length < 3)
                errorCode = -5;

            string machineCode = "";
            DateTime expDate = DateTime.Now;

            // get Name, ExpireDate and Serial               
            if (errorCode == 0)
            {
                // The expected serial is the first and third decoded fields joined together; the
                // second field is the expiry date. If the joined string is exactly one character
                // longer than serial, its last character is dropped.
                machineCode = str[0] + str[2];

                // get rid of the CR or CRLF at the end
                if (machineCode.Length - serial.Length == 1)
                    machineCode = machineCode.Substring(0, machineCode.Length - 1);

                try
                {
                    // The expiry field is split into two characters, two characters and the rest,
                    // then rejoined with dots. The de-DE culture parses the result day first. A
                    // field that is too short or a date that will not parse gives -6.
                    string uneh = str[1];
                    string s0 = uneh.Substring(0, 2);
                    string s1 = uneh.Substring(2, 2);
                    string s2 = uneh.Substring(4);
                    expireDate = s0 + "." + s1 + "." + s2;
                    //read expireDate
                    expDate = DateTime.Parse(expireDate, format);
                }
                catch
                {
                    errorCode = -6;
                }

            }
            // get updateDate
            if (errorCode == 0 && str.Length > 3)
            {
                // Uses the same dot insertion as the expiry date, but does not parse the result or
                // catch errors.
                updateDate = str[3];
                string s0 = updateDate.Substring(0, 2);
                string s1 = updateDate.Substring(2, 2);
                string s2 = updateDate.Substring(4);
                updateDate = s0 + "." + s1 + "." + s2;
            }
            //Try to get access to registry
            if (errorCode == 0)
            {
                //access registry
                try
                {
                    // The key is opened writable because the expiry marker and the timestamp are
                    // written back later. Failures here are swallowed and leave the key null.
                    registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\CLS", true);
                }
                catch
                {
                }
                //Create regiskey for license
                if (registryKey == null && errorCode == 0)
                {
                    try
                    {
                        // A new key is seeded with a zero expiry marker for this license and a
                        // last-run stamp 1000 ticks before now, so the later clock check passes on
                        // first use.
                        registryKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\CLS");
                        if (registryKey != null)
                        {
                            registryKey.SetValue("val" + str[0], 0U, RegistryValueKind.QWord);
                            registryKey.SetValue("laop", now.Ticks - 1000U, RegistryValueKind.QWord);
                        }
                    }
                    catch
                    { }
                }
                if (machineCode == serial)
                {
                    try
                    {
                        // Adding one day lets the license run through the whole expiry day. If the
                        // addition would pass DateTime.MaxValue it throws, and the date is left
                        // unchanged.
                        expDate = expDate.AddDays(1);
                    }
                    catch (Exception)
                    { }
                    if (now > expDate)
                    {
                        // The expiry tick count is stored as the marker, so the registry check
                        // below reports -12 again even if the clock is set back later.
                        registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\CLS", true);
                        if (registryKey != null)
                            registryKey.SetValue("val" + str[0], expDate.Ticks, RegistryValueKind.QWord);
                        errorCode = -12;
                    }
                }
                else
                {
                    errorCode = -13;
                }


            }

            /*
             * Build date more than one day after update date --> error
             */
            if ((errorCode == 0) && (buildDate.Length == 10) && (updateDate.Length == 10))
            {
                // Gives -8 when the build date is more than one day after the update date.
                DateTime date1 = DateTime.Parse(buildDate, format);
                DateTime date2 = DateTime.Parse(updateDate, format);
                try
                {
                    date2 = date2.AddDays(1);
                }
                catch (Exception)
                { }
                if (date1.CompareTo(date2) > 0)
                {
                    errorCode = -8;
                }
            }
            //get released modules
            if (errorCode == 0 && (str.Length > 4))
            {
                string finf = str[4];
                if (finf.Length >= 10)
                {
                    // Takes the first nine characters and removes every '0'; for example,
                    // 1020304050 becomes 102030405 and then 12345.
                    releasedModules = finf.Substring(0, 9).Replace("0", "");
                }
            }

            //build date must be equal or earlier than today
            if ((errorCode == 0) && (buildDate.Length == 10))
            {
                DateTime build = DateTime.Parse(buildDate, format);
                try
                {
                    // Allows one day of tolerance: -15 results only when the build date minus one
                    // day is still later than now.
                    build = build.AddDays(-1);
                }
                catch (Exception)
                { }
                if (build.CompareTo(now) > 0)
                {
                    errorCode = -15;
                }
            }

            if (registryKey != null)
            {
                // A nonzero marker is an expiry recorded on an earlier run. It is cleared only
                // when the current expiry (plus one day) is later than the marker, so a license
                // with a later date lifts the block, while the same license stays expired.
                long val = Convert.ToInt64(registryKey.GetValue("val" + str[0]));

                if (val != 0)
                {
                    DateTime x = new DateTime(val);
                    if (x < expDate)
                    {
                        registryKey.SetValue("val" + str[0], 0U, RegistryValueKind.QWord);
                    }
                    else
                    {
                        errorCode = -12;
                    }
                }
                /*
                 * Check : current date before last access?
                 */
                long la1 = Convert.ToInt64(registryKey.GetValue("laop"));
                // A stored last-run time later than now means the clock was set back. This sets
                // -10, replacing any earlier code, including -12.
                if (la1 != 0)
                {
                    DateTime date1 = new DateTime(la1);
                    {
                        if (date1 > now)
                            errorCode = -10;
                    }
                }


                //Save time stamp
                registryKey.SetValue("laop", now.Ticks, RegistryValueKind.QWord);
                registryKey.Close();
            }

            errorMessage = "";
            // This method never sets -9. Codes -10 and -15 share the date-manipulation text, -12
            // gets the expiry text, and every other negative code gets the generic text.
            if ((errorCode == -9) || (errorCode == -10) || (errorCode == -15))
            {
                errorMessage = "Date manipulation. License expired.";
            }
            else if (errorCode == -12)
            {
                errorMessage = "License expired.";
            }
            else if (errorCode < 0)
            {
                errorMessage = "Invalid License.";
            }

            if (errorCode < 0) { return false; };
            return true;
        }// end Equals

        /// <summary>
        /// Takes the input in pairs. The first value of each pair fills the front half of y and the
        /// second fills the back half. Each value is mapped through the arccosine of value/(10π),
        /// scaled by 219/π or 134/π, reduced by 1 and rounded. The first and last entries of y are
        /// skipped, the rest become characters through a byte cast, and the text is split on
        /// character 23.
        /// </summary>
        static string[] decode(double[] code)
        {
            double z = 10;
            double[] y = new double[code.Length];
            int ctr = 0;

            for (int i = 0; i < code.Length / 2; i++)
            {
                y[i] = Math.Round(Math.Acos(code[ctr++] / z / Math.PI) * 219 / Math.PI - 1, 0);
                y[i + code.Length / 2] = Math.Round(Math.Acos(code[ctr++] / z / Math.PI) * 134 / Math.PI - 1, 0);
            }

            string strg = "";
            for (int i = 0; i < y.Length - 2; i++)
            {
                strg += ((char)(byte)y[i + 1]).ToString();
            }
            return strg.Split((char)23);
        }

    }// end class
}
