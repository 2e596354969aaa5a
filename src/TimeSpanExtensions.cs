using System;

public static class TimeSpanExtensions
{
    /// <summary>
    /// Whole seconds of the span (the fraction is dropped)
    /// </summary>
    public static int TotalSecondsInt(this TimeSpan span)
    {
        return (int) span.TotalSeconds;
    }
}
