namespace Brimeto.ID.Desktop
{
    /// <summary>
    /// Represents the user's preferences for the browser launch.
    /// </summary>
    public class BrowserPreferences
    {
        /// <summary>
        /// Height of the browser window.
        /// </summary>
        public int Height { get; set; } = -1;

        /// <summary>
        /// Width of the browser window.
        /// </summary>
        public int Width { get; set; } = -1;

        /// <summary>
        /// X position of the browser window.
        /// </summary>
        public int X { get; set; } = -1;

        /// <summary>
        /// Y position of the browser window.
        /// </summary>
        public int Y { get; set; } = -1;

        /// <summary>
        /// Indicates whether the browser should open a new window or use an existing one.
        /// </summary>
        public bool NewWindow { get; set; } = false;
    }
}
