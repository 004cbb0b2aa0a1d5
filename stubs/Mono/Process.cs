// Stand-in for what Mono's Process.Start lacks beside .NET's, compiled into the program on
// non-Windows builds, where this source type wins over Mono's (CS0436). Given a document, .NET
// opens it with the program registered for its kind; Mono here tries to run the document itself
// and fails ("Access denied"), so the document goes to the desktop's opener, xdg-open.
extern alias sys;

namespace System.Diagnostics
{
    internal static class Process
    {
        public static sys::System.Diagnostics.Process Start(string fileName)
        {
            var info = new sys::System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false };
            return sys::System.Diagnostics.Process.Start(info);
        }
    }
}
