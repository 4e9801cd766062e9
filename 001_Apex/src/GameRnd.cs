using System;

/// <summary>
/// The session's random source. GameController seeds it for the daily challenge and the tutorial, so
/// the same seed draws the same rooms, party order and waves; otherwise it is reset to an unseeded
/// source.
/// </summary>
public static class GameRnd
{
    private static Random s_random = new Random();

    /// <summary>
    /// Drops any seed: later draws differ from session to session.
    /// </summary>
    public static void Reset()
    {
        s_random = new Random();
    }

    public static void AssignSeed(int seed)
    {
        s_random = new Random(seed);
    }

    /// <summary>
    /// A whole number from min up to max, max excluded (as it is used for indexes).
    /// </summary>
    public static int InRange(int min, int max)
    {
        return s_random.Next(min, max);
    }

    /// <summary>
    /// A number from min up to max.
    /// </summary>
    public static float InRange(float min, float max)
    {
        return min + (float)s_random.NextDouble() * (max - min);
    }
}
