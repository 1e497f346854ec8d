// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A refund's state, under the reference the panel asks about it by.</summary>
public sealed record PaymentRefundResult(string Reference, PaymentRefundState State, string? Detail)
{
    public static PaymentRefundResult Completed(string reference) => new(reference, PaymentRefundState.Completed, null);

    public static PaymentRefundResult Failed(string reference) => new(reference, PaymentRefundState.Failed, null);

    public static PaymentRefundResult Pending(string reference, string? detail) =>
        new(reference, PaymentRefundState.Pending, detail);
}
