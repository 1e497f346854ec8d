/*
 * Harness builds FlutterwavePaymentGateway through its public constructor. It uses in-memory
 * Plugins:flutterwave settings, the named HttpClient served by one FlutterwaveStandIn, and a
 * FakeTimeProvider fixed at Start. It also makes orders, checkouts and paid payments for the tests
 * in the right order. Each Harness has its own FlutterwaveStandIn, so ids start from 1 in every
 * test.
 */
using Flutterwave.StandIn;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Tests;

/// <summary>
/// The gateway joined as the example host joins it: the Plugins:flutterwave section, the named
/// HttpClient served by the Flutterwave stand-in, and a fixed clock.
/// </summary>
internal sealed class Harness
{
    public const string Hash = "hash-1";
    public const string SecretKey = "FLWSECK_TEST-key-1";
    public static readonly DateTimeOffset Start = new(2026, 12, 15, 10, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Counts the orders this Harness has made. References join the order to the UTC second, and
    /// the clock never moves, so only a fresh INV number keeps each tx_ref new; FlutterwaveStandIn
    /// refuses a tx_ref it has seen before.
    /// </summary>
    private int _orders;

    public Harness(params (string Key, string? Value)[] overrides)
    {
        var settings = new Dictionary<string, string?>
        {
            ["mode"] = "test",
            ["secret_key"] = SecretKey,
            ["currency"] = "NGN",
            ["additional_currencies"] = "GHS, UGX",
            ["webhook_secret_hash"] = Hash,
        };
        // An override replaces a default or adds a key. A null value makes the key read back as
        // null.
        foreach (var (key, value) in overrides)
        {
            settings[key] = value;
        }

        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.ToDictionary(s => $"Plugins:flutterwave:{s.Key}", s => s.Value))
            .Build();
        var services = new ServiceCollection();
        // Clock and StandIn are auto-property initializers, which run before this body. So both
        // are set when they are used here.
        services.AddHttpClient(FlutterwavePaymentGateway.PluginId).ConfigurePrimaryHttpMessageHandler(() => StandIn);
        Gateway = new FlutterwavePaymentGateway(configuration, NullLogger<FlutterwavePaymentGateway>.Instance,
            services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>(), Clock);
    }

    public FakeTimeProvider Clock { get; } = new(Start);

    public FlutterwaveStandIn StandIn { get; } = new(SecretKey);

    public FlutterwavePaymentGateway Gateway { get; }

    public PaymentInstruction Payment(long amountMinor = 10000, string? currency = null) =>
        new($"INV-{++_orders}", amountMinor, currency, "https://shop.example/back", "Hosting", "payer@example.com", null, null);

    public async Task<string> CheckoutAsync(long amountMinor = 10000) =>
        (await Gateway.CreatePaymentAsync(Payment(amountMinor), default)).GatewayOrderId;

    public async Task<string> PaidAsync(long amountMinor = 10000)
    {
        var reference = await CheckoutAsync(amountMinor);
        // This records a successful transaction. Transactions are numbered 1, 2 and so on in the
        // order of these calls.
        StandIn.Pay(reference);
        return reference;
    }

    public Task<GatewayPaymentStatus> StatusAsync(string reference) => Gateway.GetStatusAsync(reference, default);

    /// <summary>
    /// The arguments go into RefundInstruction in its own order: the reference, the amount, no
    /// currency, the transaction id, the refund id, and the amount already refunded.
    /// </summary>
    public static RefundInstruction Refund(string reference, long amountMinor, string? refundId = "r1",
        long alreadyRefundedMinor = 0, string? transactionId = null) =>
        new(reference, amountMinor, null, transactionId, refundId, alreadyRefundedMinor);

    /// <summary>
    /// A null hash sends no header at all. An empty string sends an empty verif-hash header.
    /// </summary>
    public Task<PluginReply> WebhookAsync(string? hash, string body) =>
        Gateway.HandleAsync(new PluginCall(
            hash is null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["verif-hash"] = hash },
            System.Text.Encoding.UTF8.GetBytes(body)), default);
}
