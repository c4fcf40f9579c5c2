using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes log lines to a file, never to standard output, which carries the program's answers.
/// Safe to call from several threads; a failure to write is ignored.
/// </summary>
public class Logger
{
    private const string LOG_FOLDER = "Logs";
    private const string LOG_FILE = "LSC.log";

    private static readonly object instanceLock = new object();
    private static Logger instance;

    private readonly object writeLock = new object();

    private Logger() { }

    public static Logger getInstance()
    {
        lock (instanceLock)
        {
            if (instance == null)
            {
                instance = new Logger();
            }
            return instance;
        }
    }

    public void info(params object[] parts)
    {
        Write("INFO", parts);
    }

    /// <summary>
    /// Same as info; the flag marks lines that must always be logged, which every line is.
    /// </summary>
    public void info(bool always, params object[] parts)
    {
        Write("INFO", parts);
    }

    public void warn(params object[] parts)
    {
        Write("WARN", parts);
    }

    public void error(params object[] parts)
    {
        Write("ERROR", parts);
    }

    private void Write(string level, object[] parts)
    {
        try
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + System.Diagnostics.Process.GetCurrentProcess().Id + "] " + level + " " + Render(parts) + Environment.NewLine;
            string folder = Path.Combine(Util.ProgramDataEvritraPath, LOG_FOLDER);
            lock (writeLock)
            {
                Directory.CreateDirectory(folder);
                // Opened per line and shared, so other processes writing the same log are not
                // blocked and no handle is held between calls.
                using (FileStream stream = new FileStream(Path.Combine(folder, LOG_FILE), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(line);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Parts joined by a space; null shows as "null", an array or list as its items.
    /// </summary>
    private static string Render(object[] parts)
    {
        if (parts == null)
        {
            return "null";
        }
        return String.Join(" ", parts.Select(RenderPart).ToArray());
    }

    private static string RenderPart(object part)
    {
        try
        {
            if (part == null)
            {
                return "null";
            }
            if (part is IEnumerable && !(part is string))
            {
                return "[" + String.Join(", ", ((IEnumerable)part).Cast<object>().Select(RenderPart).ToArray()) + "]";
            }
            return part.ToString();
        }
        catch (Exception)
        {
            return "?";
        }
    }
}
