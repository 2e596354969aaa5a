/// <summary>
/// Timer texts: countdowns as h:mm:ss (m:ss under an hour), short durations in whole minutes
/// </summary>
public static class TimeUtils
{
    public static string SecondsToString(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        int hours = seconds / 3600;
        int minutes = seconds / 60 % 60;
        int secs = seconds % 60;

        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        }

        return string.Format("{0}:{1:00}", minutes, secs);
    }

    public static string SecondsToMinutesShort(int seconds)
    {
        return (seconds + 59) / 60 + "m";
    }
}
