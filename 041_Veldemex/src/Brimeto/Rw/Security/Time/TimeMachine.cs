using System;
using Brimeto.Rw.IO.RegistryWin;
using Brimeto.Rw.IO.Encoders;
using Veldemex.Hash;

/// <summary>
/// Verwaltet die Datumsfunktionalitaet.
/// </summary>
namespace Brimeto.Rw.Security.Time
{
	/// <summary>
    /// This is the TimeMachine.
    /// It stores the maximal valid datetime of the MelviZa - Gedo application in registry.
	/// </summary>
	public class TimeMachine :IDisposable
	{
        private const string keyMaxDate = "Max";
        private const string keyMinDate = "Min";
        private readonly RegistrySoftware _Registry = new RegistrySoftware("MelviZa", "Gedo");
        private bool _InitCheck = false;
        /// <summary>
        /// Current datetime in UTC (Universal time)
        /// </summary>
        private DateTime _CurrentDate = DateTime.Now.ToUniversalTime();
        /// <summary>
        /// Saves the build datetime from assembly in UTC (Universal time)
        /// </summary>
        private DateTime _BuildDate = DateTime.MinValue;
        /// <summary>
        /// Saves the date in UTC (Universal time) - Maximale date the application are called.
        /// </summary>
        private DateTime _MaxDate = DateTime.MinValue;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="buildDate">Build date of the assembly</param>
        public TimeMachine(DateTime buildDate)
        {
            Init(buildDate);
        }

        private void Init(DateTime buildDate)
        {
            SystemTimeNotSet = false;
            _BuildDate = GetDate(keyMinDate, buildDate);
            if (_BuildDate.CompareTo(buildDate) < 0)
            {
                SetDate(keyMinDate, buildDate);
                _BuildDate = buildDate;
            }

            if (_CurrentDate.CompareTo(_BuildDate) < 0)
            {
                SystemTimeNotSet = true;
                _CurrentDate = _BuildDate;
            }
            
            _MaxDate = GetDate(keyMaxDate, _CurrentDate);
            if (_MaxDate.CompareTo(_CurrentDate) < 0)
            {
                SetDate(keyMaxDate, _CurrentDate);
                _MaxDate = _CurrentDate;
            }

            Boolean check = !SystemTimeNotSet;
            check = check && CheckMaxTime();

            _InitCheck = check;
        }

        private DateTime GetDate(string name, DateTime date)
        {
            String saveString = "";
            try
            {
                saveString = Base64Encoding.Base64Encode(date.Ticks.ToString());
            }
            catch { }
            String dateString = Base64Encoding.Base64Decode(_Registry.ReadKeyString(name, saveString, true));
            long dateLong = 0;
            try
            {
                dateLong = long.Parse(dateString);
            }
            catch
            {
                dateLong = date.Ticks;
            }

            return new DateTime(dateLong);
        }

        private void SetDate(string name, DateTime date)
        {
            String saveString = "";
            try
            {
                saveString = Base64Encoding.Base64Encode(date.Ticks.ToString());
                _Registry.WriteKeyString(name, saveString);
            }
            catch { }
        }

	    private Boolean CheckBuildTime()
	    {
	        return (DateTime.Compare(_BuildDate, _CurrentDate) < 0);
	    }

        private Boolean CheckMaxTime()
        {
            TimeSpan timeDiff = _CurrentDate - _MaxDate;
            return (timeDiff.Ticks >= 0 || (Math.Abs(timeDiff.TotalHours) < 4));
        }


        /// <summary>
        /// returns is the new arrived datetime is after the datetime in registry.
        /// </summary>
        public Boolean IsValid()
        {
            return _InitCheck;
        }

        /// <summary>
        /// Tries to validate the trial software.
        /// </summary>
        /// <param name="errCode">Error code</param>
        /// <param name="validationCode">Validation code</param>
        /// <returns>true if the process ran successfully errCode is not null or 0 ond the CRC conform with the ticks.</returns>
        public bool Validate(string errCode, string validationCode)
        {
            if (IsErrror(errCode) && !String.IsNullOrEmpty(validationCode))
            {
                try
                {
                    String decodeString = Base64Encoding.Base64Decode(validationCode);
                    int splitPos = decodeString.LastIndexOf('x');
                    if (splitPos > 0 && splitPos < decodeString.Length)
                    {
                        String lastCode = CRC32.CRC32OfString(Base64Encoding.Base64Decode(errCode));
                        string validateStringPart = decodeString.Substring(0, splitPos);
                        String timeStringPart = decodeString.Substring(splitPos + 1);

                        if (validateStringPart.Equals(lastCode))
                        {
                            long dateLong = 0;
                            try
                            {
                                dateLong = long.Parse(timeStringPart);
                            }
                            catch
                            {
                                dateLong = 0;
                            }
                            DateTime dt = new DateTime(dateLong);
                            if (_BuildDate.CompareTo(dt) < 0)
                            {
                                SetDate(keyMinDate, dt);
                            }
                            SetDate(keyMaxDate, dt);
                            _MaxDate = dt;
                            Init(dt);
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// returns, is the errCode a error code (not 0 or null).
        /// </summary>
        public Boolean IsErrror(String errorCode)
        {
            return (!String.IsNullOrEmpty(errorCode) && !errorCode.Equals("0"));
        }

        /// <summary>
        /// Max time.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                return _MaxDate;
            }
        }

        /// <summary>
        /// creates the error code, which is needed to validate the Tabasco software.
        /// </summary>
        public String GetErrorCode(DateTime dt)
        {
            string result = "";
            if (dt != DateTime.MinValue && dt != DateTime.MaxValue)
            {
                long ticks = dt.Ticks;
                try
                {
                    result = Base64Encoding.Base64Encode(ticks.ToString());
                }
                catch
                {
                }
            }
            return result;
        }

        public Boolean SystemTimeNotSet { get; private set; }

        #region IDisposable-Implementierung

        public void Dispose()
        {
            DateTime _ActDate = DateTime.Now.ToUniversalTime();
            if (_MaxDate.CompareTo(_ActDate) < 0)
            {
                SetDate(keyMaxDate, _ActDate);
            }
        }

        #endregion
	}
}
