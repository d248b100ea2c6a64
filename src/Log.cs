/*
 * Forwards each message at its level to the BepInEx log source given to Init, which must run
 * before any other call.
 */
using BepInEx.Logging;

namespace BastionMod
{
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        internal static void Debug(object data) => logSource.LogDebug(data);
        internal static void Message(object data) => logSource.LogMessage(data);
        internal static void Warning(object data) => logSource.LogWarning(data);
        internal static void Error(object data) => logSource.LogError(data);
    }
}
