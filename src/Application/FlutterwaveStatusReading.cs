using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application;

/// <summary>
/// A payment's status, and whether Flutterwave reported it successful in an answer that could not
/// be used, which only the log tells.
/// </summary>
internal sealed record FlutterwaveStatusReading(GatewayPaymentStatus Status, bool PaidAnswerUnusable);
