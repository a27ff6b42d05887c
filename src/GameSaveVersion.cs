using UnityEngine;

/// <summary>
/// A version number, major.minor.patch. Load() gives the running game's version (Application.version).
/// </summary>
public class GameSaveVersion
{
    public int major;
    public int minor;
    public int patch;

    public GameSaveVersion(int major, int minor, int patch)
    {
        this.major = major;
        this.minor = minor;
        this.patch = patch;
    }

    /// <summary>
    /// Reads Application.version. Each part is the run of digits it starts with, and a missing
    /// part counts as 0, so "1.4b" gives 1.4.0.
    /// </summary>
    public static GameSaveVersion Load()
    {
        string[] parts = (Application.version ?? "").Split('.');
        int[] numbers = new int[3];
        for (int i = 0; i < numbers.Length && i < parts.Length; i++)
        {
            foreach (char c in parts[i])
            {
                if (!char.IsDigit(c))
                    break;
                numbers[i] = numbers[i] * 10 + (c - '0');
            }
        }
        return new GameSaveVersion(numbers[0], numbers[1], numbers[2]);
    }

    /// <summary>
    /// The number without brackets, e.g. "1.4.0".
    /// </summary>
    public string ToStringNoB()
    {
        return $"{major}.{minor}.{patch}";
    }
}
