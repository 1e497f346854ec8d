// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plug-in that answers calls the panel receives for it, such as a gateway's webhook.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}
