// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A payment's state; a paid one carries its amount, currency and the gateway's transaction id.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    long? PaidMinor = null,
    string? CurrencyNumeric = null,
    string? TransactionId = null);
