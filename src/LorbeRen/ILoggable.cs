/*
 * Declares a name for log output and a flag for whether verbose logging is enabled.
 */
namespace LorbeRen
{
    public interface ILoggable
    {
        string logObjectName {get;}
        bool logEnableVerbose { get; }
    }
}
