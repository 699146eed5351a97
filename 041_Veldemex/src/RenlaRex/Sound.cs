namespace RenlaRex
{
    /// <summary>
    /// Point To WAV Sound file
    /// </summary>
    public static class Sound
    {
        /// <summary>
        /// Plays the default event sound.
        /// </summary>
        public const string DEFAULT = ".Default";

        /// <summary>
        /// Points to the Application Error sound
        /// </summary>
        public const string APP_FAULT = "AppGPFault";

        /// <summary>
        /// Points to the Click sound
        /// </summary>
        public const string SELECT = "CCSelect";

        /// <summary>
        /// Points to the Close sound.
        /// </summary>
        public const string CLOSE = "Close";

        /// <summary>
        /// Points to the CriticalBatteryAlarm sound state.
        /// </summary>
        public const string CRITICAL_BATTERY_ALARM = "CriticalBatteryAlarm";

        /// <summary>
        /// Points to the DeviceConnect sound.
        /// </summary>
        public const string DEVICE_CONNCET = "DeviceConnect";

        /// <summary>
        /// Points to the DeviceDisconnect sound.
        /// </summary>
        public const string DEVICE_DISCONNECT = "DeviceDisconnect";

        /// <summary>
        /// Points to the DeviceFail sound.
        /// </summary>
        public const string DEVICE_FAIL = "DeviceFail";

        /// <summary>
        /// Points to the Low Battery Alarm sound 
        /// </summary>
        public const string LOW_BATTERY_ALARM = "LowBatteryAlarm";

        /// <summary>
        /// Points to the Mail Beep sound.
        /// </summary>
        public const string MAIL_BEEP = "MailBeep";

        /// <summary>
        /// Points to the Maximize sound.
        /// </summary>
        public const string MAXIMIZE = "Maximize";

        /// <summary>
        /// Points to the Menu Command sound.
        /// </summary>
        public const string MENU_COMMAND = "MenuCommand";

        /// <summary>
        /// Points to the Menu Popup sound.
        /// </summary>
        public const string MENU_POPUP = "MenuPopup";

        /// <summary>
        /// Points to the Minimize sound.
        /// </summary>
        public const string MINIMIZE = "Minimize";

        /// <summary>
        /// Points to the Open sound.
        /// </summary>
        public const string OPEN = "Open";

        /// <summary>
        /// Points to the Print Complete sound.
        /// </summary>
        public const string PRINT_COMPLETE = "PrintComplete";

        /// <summary>
        /// Points to the Restore Down sound.
        /// </summary>
        public const string RESTORE_DOWN = "RestoreDown";

        /// <summary>
        /// Points to the Restore Up sound.
        /// </summary>
        public const string RESTORE_UP = "RestoreUp";

        /// <summary>
        /// Points to the Show Band sound.
        /// </summary>
        public const string SHOW_BAND = "ShowBand";

        /// <summary>
        /// Points to the System Asterisk sound.
        /// </summary>
        public const string SYSTEM_ASTERISK = "SystemAsterisk";

        /// <summary>
        /// Points to the System Exclamation sound.
        /// </summary>
        public const string SYSTEM_EXCLAMATION = "SystemExclamation";

        /// <summary>
        /// Points to the System Exit sound.
        /// </summary>
        public const string SYSTEM_EXIT = "SystemExit";

        /// <summary>
        /// Points to the System Hand sound.
        /// </summary>
        public const string SYSTEM_HAND = "SystemHand";

        /// <summary>
        /// Points to the System Notification sound.
        /// </summary>
        public const string SYSTEM_NOTIFICATION = "SystemNotification";

        /// <summary>
        /// Points to the System Question sound.
        /// </summary>
        public const string SYSTEM_QUESTION = "SystemQuestion";

        /// <summary>
        /// Points to the System Start sound.
        /// </summary>
        public const string SYSTEM_START = "SystemStart";

        /// <summary>
        /// Points to the Windows Log Off sound.
        /// </summary>
        public const string WINDOWS_LOG_OFF = "WindowsLogoff";

        /// <summary>
        /// Points to the Windows Log On sound.
        /// </summary>
        public const string WINDOWS_LOG_ON = "WindowsLogon";

    }
}
