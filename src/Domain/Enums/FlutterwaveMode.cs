namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

/// <summary>The Flutterwave account the settings name; the secret key must be of the same mode.</summary>
internal enum FlutterwaveMode
{
    Test,
    Live,
}
