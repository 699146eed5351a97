/*
 * Opens a URL in a browser; the authenticator takes this as a replaceable launcher.
 */
using System;

namespace Brimeto.ID.Desktop
{
    internal interface IBrowser
    {
        void Launch(Uri url, BrowserPreferences preferences);
    }
}
