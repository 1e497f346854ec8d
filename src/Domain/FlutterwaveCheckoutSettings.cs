namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// What the panel renders on the Flutterwave card. Nothing here is sent to Flutterwave, so nothing
// needed shaping for it.
internal sealed record FlutterwaveCheckoutSettings(
    string PaymentOptions,
    string Title,
    string LogoUrl);
