namespace Meltezo.Common.Services
{
    /// <summary>
    /// Log levels from the least to the most severe.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Warning,
        Error
    }
}
