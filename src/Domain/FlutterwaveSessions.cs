using System;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwaveSessions
{
    public const int LifetimeMinutes = 15;

    /// <summary>
    /// Over from exactly 20 minutes (15 + 5) after startedAt; DateTimeOffset compares instants, so
    /// differing offsets give the same answer.
    /// </summary>
    public const int SettleMinutes = 5;

    /// <summary>Whether the session is over: its lifetime and a settling allowance have passed since it started paying.</summary>
    /// <param name="startedAt">When the session started paying, with its offset.</param>
    /// <param name="now">The moment to measure at, with its offset.</param>
    /// <returns><see langword="true" /> when the session is over.</returns>
    public static bool IsOver(DateTimeOffset startedAt, DateTimeOffset now) =>
        now >= startedAt.AddMinutes(LifetimeMinutes + SettleMinutes);
}
