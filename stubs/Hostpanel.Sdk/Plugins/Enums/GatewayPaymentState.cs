// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>A payment's state as the panel shows it.</summary>
public enum GatewayPaymentState
{
    Pending,
    Paid,
    Failed,
    Expired,
}
