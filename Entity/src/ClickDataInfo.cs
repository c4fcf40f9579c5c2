/*
 * Pairs an event name with a jagged array of string variables.
 */
namespace Entity
{
    public class ClickDataInfo
    {
        public string EventName { get; set; }
        public string[][] Variables { get; set; }
    }
}
