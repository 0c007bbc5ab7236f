using System;

namespace SelsaRen.Common.Cli
{
    /// <summary>
    /// A command line error that carries the exit code of the program.
    /// </summary>
    public class CliException : Exception
    {
        public CliException(int cliErrorCode, string message)
            : base(message)
        {
            CliErrorCode = cliErrorCode;
        }

        /// <summary>
        /// Exit code, one of <see cref="Cli.CliErrorCode"/>.
        /// </summary>
        public int CliErrorCode { get; private set; }
    }
}
