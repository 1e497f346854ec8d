// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>The answer to a call. A GatewayOrderId names a payment the panel reads again with GetStatusAsync.</summary>
public sealed record PluginReply(int StatusCode, string? GatewayOrderId = null);
