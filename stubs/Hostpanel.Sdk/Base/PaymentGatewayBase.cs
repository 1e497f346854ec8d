// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a payment plug-in: it reads the plug-in's own settings.</summary>
public abstract class PaymentGatewayBase
{
    private readonly string _pluginId;
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pluginId);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(logger);

        _pluginId = pluginId;
        _configuration = configuration;
    }

    /// <summary>A setting of this plug-in, kept by the panel under <c>Plugins:&lt;pluginId&gt;</c>; null when unset.</summary>
    protected string? GetConfig(string key) => _configuration[$"Plugins:{_pluginId}:{key}"];
}
