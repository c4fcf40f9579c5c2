// Stands in for System.Diagnostics.Eventing.Reader.EventLogException and EventLogNotFoundException (System.Core on Windows; absent from Mono).
namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// Unlike the real class, this has no protected constructor taking SerializationInfo and
    /// StreamingContext.
    /// </summary>
    [Serializable]
    public class EventLogException : Exception
    {
        public EventLogException()
        {
        }

        public EventLogException(string message)
            : base(message)
        {
        }

        public EventLogException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class EventLogNotFoundException : EventLogException
    {
        public EventLogNotFoundException()
        {
        }

        public EventLogNotFoundException(string message)
            : base(message)
        {
        }

        public EventLogNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
