// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A call the panel received for the plug-in. The panel keys the headers case-insensitively.</summary>
public sealed record PluginCall(IReadOnlyDictionary<string, string> Headers, ReadOnlyMemory<byte> Body);
