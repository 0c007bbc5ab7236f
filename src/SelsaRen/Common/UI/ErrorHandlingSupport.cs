using System;
using System.Windows.Forms;
using SelsaRen.Common.Logging;

namespace SelsaRen.Common.UI
{
    /// <summary>
    /// Reports errors that the program could not handle.
    /// </summary>
    public static class ErrorHandlingSupport
    {
        /// <summary>
        /// Logs the exception and tells the user: in a message box over the owner window, or on
        /// the error output when there is no window.
        /// </summary>
        public static void HandleCrash(IWin32Window owner, Exception exception, bool treatAsFatal)
        {
            Logger.Exception(exception);
            string text = string.Format(treatAsFatal ? "A fatal error occurred: {0}" : "An error occurred: {0}", exception.Message);
            if (owner != null)
                MessageBox.Show(owner, text);
            else
                System.Console.Error.WriteLine(text);
        }
    }
}
