/*
 * Stand-in for the maker's Cannonlog logging library, which is not served. It has only the members
 * the program calls and writes each message with its time and level to standard output.
 */
using System.Runtime.CompilerServices;

namespace Cannonlog;
public static class Log
{
    /// <summary>
    /// The library reads its settings from this file; the stand-in only notes where it is.
    /// </summary>
    public static void Initialize(string configFilePath)
    {
        Info($"Logger initialized from {configFilePath}");
    }

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    public static void Error(string message) => Write("ERROR", message);

    public static void Fatal(string message) => Write("FATAL", message);

    public static void MethodEntry([CallerMemberName] string methodName = "") => Write("TRACE", $"Entering {methodName}");

    private static void Write(string level, string message)
    {
        Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
    }
}
