using System;

/// <summary>
/// Logs an exception and swallows it; never throws and never writes to standard output.
/// </summary>
public class ErrorHandler
{
    private static readonly object instanceLock = new object();
    private static ErrorHandler instance;

    private ErrorHandler() { }

    public static ErrorHandler getInstance()
    {
        lock (instanceLock)
        {
            if (instance == null)
            {
                instance = new ErrorHandler();
            }
            return instance;
        }
    }

    public void Handle(Exception e)
    {
        try
        {
            Logger.getInstance().error("Handled exception:", e);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The function's result, or defaultValue after Handle when it throws.
    /// </summary>
    public T TryExecute<T>(Func<T> func, T defaultValue = default(T))
    {
        try
        {
            return func();
        }
        catch (Exception e)
        {
            Handle(e);
            return defaultValue;
        }
    }
}
