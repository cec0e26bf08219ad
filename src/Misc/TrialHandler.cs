/*
 * Decides once, when the class initializes, whether a fixed UTC cutoff has passed. It prefers the
 * Date header of a web response and falls back to the local clock.
 */
using System;
using System.Net.Http;

namespace BATS.Misc;

internal static class TrialHandler
{
    internal static DateTime maxDateTime
    {
        get => new DateTime(year:2027, month:1, day:01, hour:0, minute:0, second:0, DateTimeKind.Utc);
    }

    private static bool CheckDateTime()
    {
        if (IsInternetAvailable())
        {
            DateTime? internetTime = GetUtcTimeFromInternet();
            if (internetTime.HasValue)
            {
                return internetTime > maxDateTime;
            }
        }

        // Reached when the connectivity check fails or the response has no Date header, so the
        // result then depends on the machine's own clock.
        return DateTime.UtcNow > maxDateTime;
    }

    private static bool IsInternetAvailable()
    {
        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(3);
            // Blocks for up to three seconds; any exception, a timeout included, counts as no
            // connection.
            var response = client.GetAsync("https://www.google.com").GetAwaiter().GetResult();
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    private static DateTime? GetUtcTimeFromInternet()
    {
        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(3);
            var response = client.SendAsync(new HttpRequestMessage(HttpMethod.Head, "https://www.google.com"))
                                 .GetAwaiter()
                                 .GetResult();

            if (response.Headers.Date.HasValue)
                return response.Headers.Date.Value.UtcDateTime;
        }
        catch
        {
            // Ignored — treat as no connection
        }

        return null;
    }

    /// <summary>
    /// This static initializer runs CheckDateTime during type initialization, so the first use of
    /// the class may block on two network requests made one after the other.
    /// </summary>
    internal static bool IsTrialActive = CheckDateTime();
}
