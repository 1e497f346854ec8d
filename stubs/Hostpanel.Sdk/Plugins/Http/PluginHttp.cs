// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>
/// Outgoing calls for plug-ins: each under a deadline on the given clock, with a capped body, and
/// only from the host that was asked. Every failure is a <see cref="PluginHttpException"/>; the
/// caller's own cancellation passes through as it is.
/// </summary>
public sealed class PluginHttp(TimeProvider time)
{
    public async Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct)
    {
        using var timer = new CancellationTokenSource(timeout, time);
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, deadline.Token);
        }
        catch (HttpRequestException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.RequestTimedOut);
        }
    }

    public async Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct)
    {
        using var timer = new CancellationTokenSource(timeout, time);
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            await using var body = await response.Content.ReadAsStreamAsync(deadline.Token);
            using var kept = new MemoryStream();
            var buffer = new byte[8192];
            int read;
            while ((read = await body.ReadAsync(buffer, deadline.Token)) > 0)
            {
                // One byte past the cap is enough to know the answer is too long.
                if (kept.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.AnswerTooLongOrUnreadable);
                }

                kept.Write(buffer, 0, read);
            }

            return kept.ToArray();
        }
        catch (Exception error) when (error is IOException or HttpRequestException)
        {
            throw new PluginHttpException(PluginHttpFault.AnswerTooLongOrUnreadable);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.RequestTimedOut);
        }
    }

    /// <summary>
    /// Refuses an answer that came from another host than the one asked, as after a followed
    /// redirect. An answer that does not say where it came from is refused too.
    /// </summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri? requested)
    {
        var answered = response.RequestMessage?.RequestUri;
        if (requested is null || answered is null
            || !string.Equals(answered.IdnHost, requested.IdnHost, StringComparison.OrdinalIgnoreCase))
        {
            throw new PluginHttpException(PluginHttpFault.RedirectHop);
        }
    }
}
