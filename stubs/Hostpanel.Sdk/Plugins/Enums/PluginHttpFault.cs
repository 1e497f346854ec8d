// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Why PluginHttp gave up on a call.</summary>
public enum PluginHttpFault
{
    Unreachable,
    RequestTimedOut,
    RedirectHop,
    AnswerTooLongOrUnreadable,
}
