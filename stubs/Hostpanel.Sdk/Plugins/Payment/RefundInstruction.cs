// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>
/// A refund the panel asks for. Currency is an ISO numeric code, null for the plug-in's own;
/// TransactionId is the one the plug-in reported for the payment, when the panel kept it.
/// </summary>
public sealed record RefundInstruction(
    string GatewayOrderId,
    long AmountMinor,
    string? Currency,
    string? TransactionId,
    string? RefundId,
    long AlreadyRefundedMinor);
