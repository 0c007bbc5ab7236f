using System.IO;

namespace SelsaRen.Common.Misc
{
    /// <summary>
    /// The console that command line output goes to.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// Writer of the command line output; callers flush it before the program exits.
        /// </summary>
        public static TextWriter Out
        {
            get { return System.Console.Out; }
        }
    }
}
