using System;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwaveLogoUrls
{
    public const int MaxLength = 2048;

    /// <summary>
    /// Accepts an absolute <c>https</c> reference without userinfo, or nothing;
    /// anything else does not save.
    /// </summary>
    /// <param name="raw">The logo the operator typed.</param>
    /// <param name="normalized">The reference in its canonical form, or <see langword="null" />.</param>
    /// <returns><see langword="true" /> when the logo is nothing or an acceptable reference.</returns>
    public static bool TryNormalize(string? raw, out string? normalized)
    {
        // normalized stays null both on a refusal and on blank input.
        normalized = null;
        var text = raw?.Trim();

        if (string.IsNullOrEmpty(text))
            return true;

        // A scheme other than https, or any user:password part, refuses the logo.
        if (text.Length > MaxLength || !Uri.TryCreate(text, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length > 0)
            return false;

        normalized = uri.AbsoluteUri;

        return true;
    }
}
