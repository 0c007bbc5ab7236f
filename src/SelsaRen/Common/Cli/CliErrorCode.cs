namespace SelsaRen.Common.Cli
{
    /// <summary>
    /// Exit codes of the command line programs.
    /// </summary>
    public enum CliErrorCode
    {
        Success = 0,
        Unknown,
        ScanTypeMissing,
        ScanFailed,
        ScanScheduleFailed
    }
}
