/*
 * Uppercase string constants for machine families; the stored value for IDEA differs from its
 * constant name.
 */
namespace Entity
{
    public static class MachineType
    {        
        public const string THINK = "THINK";
        public const string THINK_PAD = "THINKPAD";
        public const string IDEA_PAD = "IDEAPAD";
        public const string IDEA = "LENOVOCONSUMER";
        public const string RESERVED = "RESERVED";
    }
}
