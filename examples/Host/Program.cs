// The example host: it does the host panel's part and no more. It builds what the panel builds (the
// settings, logging to stderr, the named HttpClient, here served by the Flutterwave stand-in) and
// the gateway through its public constructor, then reads one command a line from standard input and
// prints one line for each. "-" stands for null.
using System.Text;
using Flutterwave.StandIn;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application;

// Starts the example host from a settings file, which is the first argument or else
// appsettings.json beside the program. It wires one FlutterwaveStandIn into the named HttpClient
// and builds the gateway on top of it. Each command is then sent to RunAsync, which either calls
// the gateway as the panel would or drives FlutterwaveStandIn as the payer or Flutterwave would.
// Every answer or error is printed as one line. A bad line therefore never ends the session.
var settingsFile = args.Length > 0
    ? Path.GetFullPath(args[0])
    : Path.Combine(AppContext.BaseDirectory, "appsettings.json");
var configuration = new ConfigurationBuilder().AddJsonFile(settingsFile, optional: false).Build();
// This reads the same Plugins entry for secret_key that the gateway reads. That way its Bearer
// check accepts the gateway's calls.
var flutterwave = new FlutterwaveStandIn(
    configuration[$"Plugins:{FlutterwavePaymentGateway.PluginId}:secret_key"] ?? string.Empty);

var services = new ServiceCollection();
// System.Net.Http is raised to Warning so HttpClient's own request logs stay quiet. The Trace
// threshold sends every log line to stderr, which leaves stdout with only the answers.
services.AddLogging(logging => logging
    .AddFilter("System.Net.Http", LogLevel.Warning)
    .AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
// The factory gets this one instance every time, so checkouts made through the gateway are the
// ones that payer-pays and refund-settles act on.
services.AddHttpClient(FlutterwavePaymentGateway.PluginId).ConfigurePrimaryHttpMessageHandler(() => flutterwave);
await using var provider = services.BuildServiceProvider();

var gateway = new FlutterwavePaymentGateway(
    configuration,
    provider.GetRequiredService<ILogger<FlutterwavePaymentGateway>>(),
    provider.GetRequiredService<IHttpClientFactory>());

while (Console.ReadLine() is { } line)
{
    // Words split on spaces, so only a trailing field read through Rest can hold spaces.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    try
    {
        Console.WriteLine(await RunAsync(words));
    }
    catch (Exception error)
    {
        // This also catches a missing word (an index past the end) and a number that long.Parse
        // cannot read.
        Console.WriteLine($"error: {error.Message}");
    }
}

// A switch on the first word, with the other words taken by position. Too few words throw, and the
// loop prints that as an error.
async Task<string> RunAsync(string[] w)
{
    var ct = CancellationToken.None;
    switch (w[0])
    {
        case "currency":
            return gateway.CurrencyCode;
        case "accepts":
            return gateway.AcceptsCurrency(w[1]).ToString();
        case "pay":
            var session = await gateway.CreatePaymentAsync(
                new PaymentInstruction(w[1], long.Parse(w[2]), Null(w[3]), w[5], Rest(w, 6), Null(w[4]), null, null), ct);
            return $"session {session.GatewayOrderId} {session.RedirectUrl}";
        case "payer-pays":
            // This takes the GatewayOrderId that pay printed and answers with the new
            // transaction's id.
            return flutterwave.Pay(w[1]).ToString();
        case "payer-declines":
            return flutterwave.Decline(w[1]).ToString();
        case "status":
            return (await gateway.GetStatusAsync(w[1], ct)).ToString();
        case "refund":
            return await gateway.RefundAsync(w[1], long.Parse(w[2]), ct);
        case "refund-as":
            return await gateway.RefundAsync(RefundOf(w), ct);
        case "start-refund":
            var started = await gateway.StartRefundAsync(RefundOf(w), ct);
            return $"{started.State} {started.Reference}";
        case "refund-state":
            // The form is refund-state <refundReference> <reference> [transactionId] [currency].
            // The amount, refund id and amount already refunded are fixed at 0, null and 0.
            var state = await gateway.GetRefundStateAsync(
                new RefundInstruction(w[2], 0, Optional(w, 4), Optional(w, 3), null, 0), w[1], ct);
            return $"{state.State} {state.Reference}";
        case "refund-settles":
            // This takes a refund id as printed by refund or start-refund, and a status word.
            flutterwave.SettleRefund(long.Parse(w[1]), w[2]);
            return $"refund {w[1]} is {w[2]}";
        case "webhook":
            // The panel keys headers case-insensitively.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A hash of "-" sends no verif-hash header at all.
            if (Null(w[1]) is { } hash)
            {
                headers["verif-hash"] = hash;
            }

            var reply = await gateway.HandleAsync(
                new PluginCall(headers, Encoding.UTF8.GetBytes(Rest(w, 2) ?? string.Empty)), ct);
            // When the reply names an order, the host also asks for that order's status again, so
            // one line shows what the webhook changed.
            return reply.GatewayOrderId is { } reference
                ? $"reply {reply.StatusCode} {reference} {await gateway.GetStatusAsync(reference, ct)}"
                : $"reply {reply.StatusCode}";
        default:
            throw new InvalidOperationException($"'{w[0]}' is not a command.");
    }
}

// refund-as and start-refund: <refundId> <reference> <amountMinor> <alreadyRefundedMinor> [transactionId] [currency]
static RefundInstruction RefundOf(string[] w) =>
    new(w[2], long.Parse(w[3]), Optional(w, 6), Optional(w, 5), w[1], long.Parse(w[4]));

// "-" is the only word read as null; every other word is taken as it stands.
static string? Null(string word) => word == "-" ? null : word;

static string? Optional(string[] w, int index) => index < w.Length ? Null(w[index]) : null;

static string? Rest(string[] w, int from) => from < w.Length ? string.Join(' ', w[from..]) : null;
