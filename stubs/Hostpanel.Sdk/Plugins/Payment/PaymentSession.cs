// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A started payment: the id the panel reads it back by, and the page the payer is sent to.</summary>
public sealed record PaymentSession(string GatewayOrderId, string RedirectUrl);
