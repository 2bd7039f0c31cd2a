/*
 * Logging levels backed by int, with Basic at 1 and Player at 2.
 */
namespace Skirmish.Client.Shared.Logging;

public enum LogTier : int
{
    Basic = 1,
    Player = 2
}
