namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// What the hosted checkout shows, sent to Flutterwave with each payment; a setting left blank is
// null, and is then left out of the request.
internal sealed record FlutterwaveCheckoutSettings(
    string? PaymentOptions,
    string? Title,
    string? LogoUrl);
