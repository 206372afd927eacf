using System;
using System.IO;

/// <summary>
/// Appends errors and information to the day's log file, Log\WebOrder_yyyyMMdd.log in the site's
/// folder. A failure to write is ignored so that logging never breaks the caller.
/// </summary>
public static class Log
{
    private static readonly object fileLock = new object();

    public static void writeLog(Exception ex)
    {
        write("ERROR", Convert.ToString(ex));
    }

    public static void writeLog(Exception ex, string information)
    {
        write("ERROR", Convert.ToString(ex) + Environment.NewLine + information);
    }

    public static void writeInformation(string information)
    {
        write("INFO", information);
    }

    private static void write(string kind, string text)
    {
        try
        {
            string folder = Path.Combine(WebConfigINI.path, "Log");
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "WebOrder_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + kind + " " + text + Environment.NewLine);
            }
        }
        catch { }
    }
}
