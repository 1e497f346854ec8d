// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>A refund's state as the panel shows it.</summary>
public enum PaymentRefundState
{
    Pending,
    Completed,
    Failed,
}
