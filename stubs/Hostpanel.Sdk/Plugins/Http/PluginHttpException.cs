// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>A call PluginHttp gave up on; the fault says why, and no answer text is carried.</summary>
public sealed class PluginHttpException(PluginHttpFault fault) : Exception($"The call failed: {fault}.")
{
    public PluginHttpFault Fault { get; } = fault;
}
