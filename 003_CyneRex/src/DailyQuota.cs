using System;
using System.Globalization;
using System.IO;

/// <summary>
/// How many quota-limited events went out today, kept in a file so the count survives a restart.
/// The file holds the day and the count: "yyyy-MM-dd count".
/// </summary>
internal sealed class DailyQuota
{
    public static readonly string DefaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyneRex", "amplitude-quota.txt");

    private readonly string path;

    private readonly IClock clock;

    public DailyQuota(string path, IClock clock)
    {
        this.path = path;
        this.clock = clock;
    }

    /// <summary>Starts a new day: a count stored for another day is reset to zero.</summary>
    public void StartDay()
    {
        if (Read(out string day) != 0 && day != Today())
        {
            SetCount(0);
        }
    }

    /// <summary>Stores today's count.</summary>
    public void SetCount(int count)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Today() + " " + count.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Today's count; zero when the stored count is of another day.</summary>
    public int GetCount()
    {
        int count = Read(out string day);
        return day == Today() ? count : 0;
    }

    private int Read(out string day)
    {
        day = null;
        if (!File.Exists(path))
        {
            return 0;
        }
        string[] parts = File.ReadAllText(path).Split(' ');
        day = parts[0];
        return parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) ? count : 0;
    }

    private string Today()
    {
        return clock.GetUtcNow().UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
