// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A payment the panel asks for. Currency is an ISO numeric code, null for the plug-in's own.</summary>
public sealed record PaymentInstruction(
    string OrderNumber,
    long AmountMinor,
    string? Currency,
    string ReturnUrl,
    string? Description,
    string? PayerEmail,
    string? PayerName,
    string? PayerPhone);
