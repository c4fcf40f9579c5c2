/// <summary>
/// Bit flags kept in a long.
/// </summary>
public static class FlagUtil
{
    public static bool IsFlagEnabled(long flags, long flag)
    {
        return (flags & flag) != 0;
    }

    public static void SetFlag(ref long flags, long flag, bool enabled)
    {
        if (enabled)
        {
            flags |= flag;
        }
        else
        {
            flags &= ~flag;
        }
    }
}
