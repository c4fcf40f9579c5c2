using System;

/// <summary>
/// Null-safe string helpers. Comparisons are ordinal and case-sensitive.
/// </summary>
public static class StringUtil
{
    /// <summary>
    /// Ordinal, case-sensitive; two nulls are equal, a null and a string are not.
    /// </summary>
    public static bool Equals(string a, string b)
    {
        return String.Equals(a, b, StringComparison.Ordinal);
    }

    /// <summary>
    /// Ordinal, case-sensitive; false when either is null.
    /// </summary>
    public static bool StartsWith(string text, string prefix)
    {
        return text != null && prefix != null && text.StartsWith(prefix, StringComparison.Ordinal);
    }

    /// <summary>
    /// Upper case in the invariant culture; null stays null.
    /// </summary>
    public static string ToUpper(string text)
    {
        return text == null ? null : text.ToUpperInvariant();
    }
}
