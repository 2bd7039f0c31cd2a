using System.Runtime.CompilerServices;

namespace Skirmish.Client.Shared.Logging;

public interface IGameLogger
{
    /// <summary>
    /// Logs at the basic tier. The method and class names default to the caller's, so a caller may
    /// pass only the message.
    /// </summary>
    void Basic(
        string message,
        [CallerMemberName] string methodName = "",
        [CallerFilePath] string callerFilePath = "");
}
