/*
 * Connects the panel's payment, refund-state and endpoint interfaces to Flutterwave. It opens
 * hosted checkout sessions, reads payment status back by transaction reference, issues and tracks
 * refunds, and passes webhook calls to a shared handler. Each operation builds a new API client
 * from the current 'mode' and 'secret_key' settings, so setting changes apply from the next call.
 * Currencies are one configured default plus an optional extra list, and the numeric codes the
 * panel sends are resolved against that list. Both refund entry points run through
 * RefundCoreAsync, which verifies the transaction, checks earlier refunds and the paid amount, and
 * only then creates a refund. One time provider stamps the references and status readings and is
 * also shared with the HTTP helper.
 */
using System.Globalization;
using System.Net.Http;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application;

/// <summary>
/// The Flutterwave Standard gateway. One store carries one default
/// charging currency, plus further currencies the charge can settle in.
///
/// <para>
/// The session is a hosted checkout page. The state of a payment is read
/// back from Flutterwave by the transaction reference.
/// </para>
///
/// <para>
/// Refunds are issued against the verified transaction for no more than
/// the charged amount; a refund already listed under the same refund id
/// is answered with its own id instead of being issued again.
/// </para>
/// </summary>
public sealed class FlutterwavePaymentGateway : PaymentGatewayBase,
    IPaymentPlugin, IPaymentRefundStatePlugin, IPluginEndpoints
{
    /// <summary>
    /// Serves both as the plugin id given to the base class and as the name of the HttpClient taken
    /// from the factory.
    /// </summary>
    public const string PluginId = "flutterwave";

    /// <summary>
    /// Used when the 'currency' setting is blank.
    /// </summary>
    private const string DefaultCurrency = "USD";
    /// <summary>
    /// The only two accepted values of the 'mode' setting. The switch in ConfiguredMode compares
    /// them exactly, so "Live" or "TEST" is rejected.
    /// </summary>
    private const string TestModeName = "test";
    private const string LiveModeName = "live";

    private readonly ILogger<FlutterwavePaymentGateway> _logger;
    /// <summary>
    /// Created once per gateway and shared by every API client that CreateClient builds.
    /// </summary>
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    /// <summary>
    /// Shares the gateway's time provider, so an injected clock also governs the helper's timing.
    /// </summary>
    private readonly PluginHttp _pluginHttp;
    private readonly FlutterwaveWebhookHandler _webhooks;

    /// <summary>
    /// Uses the system clock. The internal constructor takes a clock of its own, which fixes the
    /// time used for payment references and status readings.
    /// </summary>
    public FlutterwavePaymentGateway(
        IConfiguration configuration,
        ILogger<FlutterwavePaymentGateway> logger,
        IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory, TimeProvider.System)
    {
    }

    internal FlutterwavePaymentGateway(
        IConfiguration configuration,
        ILogger<FlutterwavePaymentGateway> logger,
        IHttpClientFactory httpClientFactory,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        ArgumentNullException.ThrowIfNull(httpClientFactory);
        ArgumentNullException.ThrowIfNull(time);

        _logger = logger;
        // A named client, so any handler or timeout registered for "flutterwave" applies to every
        // Flutterwave request.
        _http = httpClientFactory.CreateClient(PluginId);
        _time = time;
        _pluginHttp = new PluginHttp(time);
        _webhooks = new FlutterwaveWebhookHandler(new FlutterwaveWebhookReader(), logger);
    }

    /// <inheritdoc />
    public string CurrencyCode => ConfiguredCurrency().Numeric;

    /// <inheritdoc />
    public bool AcceptsCurrency(string currencyNumeric) =>
        AcceptedCurrencies().Any(c => string.Equals(c.Numeric, currencyNumeric, StringComparison.Ordinal));

    /// <inheritdoc />
    public async Task<PaymentSession> CreatePaymentAsync(
        PaymentInstruction instruction,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);

        if (!Uri.TryCreate(instruction.ReturnUrl, UriKind.Absolute, out var returnUrl)
            || returnUrl.Scheme != Uri.UriSchemeHttps)
        {
            throw new ArgumentException("The return URL must be an absolute https address.", nameof(instruction));
        }

        // Built from the order number and the current UTC time. It becomes the session id and is
        // the key GetStatusAsync later uses to find the transaction.
        var reference = FlutterwaveReferences.ForPayment(instruction.OrderNumber, _time.GetUtcNow());
        // A null currency means the configured default. A numeric code outside the accepted list
        // throws.
        var currency = CurrencyOf(instruction.Currency);
        // The e-mail and checkout settings are checked before CreateClient, so a bad payer address
        // or setting fails without any call to Flutterwave.
        var customerEmail = CustomerEmailOf(instruction);
        var checkout = ConfiguredCheckout();

        var checkoutUrl = await CreateClient()
            .CreatePaymentAsync(instruction, reference, currency, customerEmail, checkout, ct);

        // An address that is not a Flutterwave page is never handed to the payer.
        var redirectCheckoutUrl = FlutterwaveCheckoutUrls.Canonical(checkoutUrl)
            ?? throw new InvalidOperationException(
                "Flutterwave: the checkout address is not a Flutterwave page, so the payer is not sent to it.");

        return new PaymentSession(reference, redirectCheckoutUrl);
    }

    /// <inheritdoc />
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        // The transaction may be null, as the null-conditional below shows. The mapper receives it
        // as it is and decides the status.
        var transaction = await CreateClient().FindTransactionAsync(gatewayOrderId, ct);

        // The transaction is read in the accepted currency it was charged
        // in, or in the configured currency when it names none of them.
        var settlementCurrency = AcceptedCurrencies()
            .FirstOrDefault(c => string.Equals(c.Alpha, transaction?.CurrencyCode, StringComparison.Ordinal))
            ?? ConfiguredCurrency();
        var reading = FlutterwaveTransactionStatusMapper.Map(
            transaction, gatewayOrderId, settlementCurrency, _time.GetUtcNow());

        // The status is still returned. The warning only records that a reported success was not
        // trusted.
        if (reading.PaidAnswerUnusable)
        {
            _logger.LogWarning(
                "Flutterwave reports transaction {Reference} as successful, but the answer does not match " +
                "the request or carries no usable amount, so it is kept pending",
                gatewayOrderId);
        }

        return reading.Status;
    }

    /// <inheritdoc />
    public Task<string> RefundAsync(string gatewayOrderId, long amountMinor, CancellationToken ct) =>
        RefundIdOfAsync(gatewayOrderId, amountMinor, null, null, null, 0L, ct);

    /// <inheritdoc />
    public async Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        // Unlike the short overload, a refund id is required here, so the ledger can recognise a
        // refund already issued under it.
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.RefundId);
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor);

        return await RefundIdOfAsync(
            instruction.GatewayOrderId,
            instruction.AmountMinor,
            instruction.Currency,
            instruction.TransactionId,
            instruction.RefundId,
            instruction.AlreadyRefundedMinor,
            ct);
    }

    /// <inheritdoc />
    public async Task<PaymentRefundResult> StartRefundAsync(
        RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.RefundId);
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor);

        var (refundReference, status) = await RefundCoreAsync(
            instruction.GatewayOrderId,
            instruction.AmountMinor,
            instruction.Currency,
            instruction.TransactionId,
            instruction.RefundId,
            instruction.AlreadyRefundedMinor,
            ct);

        // Maps the Flutterwave status to completed, failed or pending. Earlier refunds found by
        // the ledger go through the same mapping.
        return ResultOf(refundReference, status);
    }

    /// <inheritdoc />
    public async Task<PaymentRefundResult> GetRefundStateAsync(
        RefundInstruction instruction, string gatewayReference, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayReference);

        // The reference was written by this plugin, so one that is not a
        // refund id leaves the state unknown rather than failed.
        var refundId = PositiveIdOf(gatewayReference)
            ?? throw new InvalidOperationException(
                "Flutterwave: the refund reference is not a refund id.");

        var currency = CurrencyOf(instruction.Currency);
        var client = CreateClient();
        // The transaction is verified exactly as it is for a new refund, so a mismatched recorded
        // id or reference throws here too.
        var transactionId = await TransactionIdForRefundAsync(
            client, instruction.GatewayOrderId, instruction.TransactionId, currency, ct);

        // A refund that is not listed has no state to report.
        var refund = (await client.ListRefundsAsync(transactionId, ct))
            .FirstOrDefault(listed => listed.Id == refundId && listed.TransactionId == transactionId)
            ?? throw new InvalidOperationException(
                "Flutterwave: the refund is not listed for the transaction, so its state is not known.");

        return ResultOf(gatewayReference, refund.Status);
    }

    /// <inheritdoc />
    public Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // The secret hash the webhook posts are checked against.
        var secretHash = GetConfig("webhook_secret_hash")?.Trim();

        return _webhooks.HandleAsync(call, secretHash, ct);
    }

    /// <summary>
    /// Runs the steps that keep one refund to one refund, so that one
    /// payment can never return more than the payer paid.
    /// </summary>
    private async Task<string> RefundIdOfAsync(
        string gatewayOrderId,
        long amountMinor,
        string? currencyNumeric,
        string? recordedTransactionId,
        string? refundId,
        long alreadyRefundedMinor,
        CancellationToken ct)
    {
        var (refundReference, _) = await RefundCoreAsync(gatewayOrderId, amountMinor, currencyNumeric,
            recordedTransactionId, refundId, alreadyRefundedMinor, ct);

        return refundReference;
    }

    private async Task<(string RefundReference, FlutterwaveRefundStatus Status)>
        RefundCoreAsync(
            string gatewayOrderId,
            long amountMinor,
            string? currencyNumeric,
            string? recordedTransactionId,
            string? refundId,
            long alreadyRefundedMinor,
            CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        // Zero or a negative amount throws before any setting is read or any request is made.
        if (amountMinor <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(amountMinor), amountMinor, "A refund amount must be positive.");
        }

        // A transaction id recorded by the panel must be a valid id before
        // the transaction is looked up by it.
        var recordedId = RecordedTransactionIdOf(recordedTransactionId);

        var currency = CurrencyOf(currencyNumeric);
        var client = CreateClient();
        // Looks the transaction up by the recorded id when there is one, and by the payment
        // reference otherwise.
        var (transaction, transactionId) = await VerifiedTransactionAsync(
            client, gatewayOrderId, recordedId, currency, ct);

        var listed = await client.ListRefundsAsync(transactionId, ct);
        // The ledger reads the refunds already listed for the transaction, together with the
        // panel's own count of what was already refunded.
        var ledger = FlutterwaveRefundLedger.Read(
            listed, transactionId, currency, refundId, alreadyRefundedMinor, amountMinor);

        // A refund that has already been issued is answered with its own id.
        if (ledger.EarlierRefundId is not null
            && ledger.EarlierStatus is FlutterwaveRefundStatus earlier)
        {
            return (ledger.EarlierRefundId, earlier);
        }

        var paid = FlutterwaveTransactionStatusMapper.Paid(transaction, gatewayOrderId, currency)
            ?? throw new InvalidOperationException(
                "Flutterwave: the transaction has no paid amount that can be refunded.");
        // For example, if 10000 was paid and 6000 is already refunded, a request for 5000 totals
        // 11000 and throws, while 4000 totals exactly 10000 and goes ahead.
        if (ledger.RefundedMinor + amountMinor > paid.PaidMinor)
        {
            throw new InvalidOperationException(
                "Flutterwave: the refund would be more than the transaction still holds.");
        }

        // The refund is issued in the currency of the payment.
        var refund = await client.CreateRefundAsync(
            transactionId, currency, amountMinor,
            FlutterwaveRefundLedger.CommentFor(refundId), ct);

        // Written with the invariant culture as plain digits, so GetRefundStateAsync can parse it
        // back with PositiveIdOf.
        return (refund.Id!.Value.ToString(CultureInfo.InvariantCulture), refund.Status);
    }

    /// <summary>
    /// The transaction whose refund is asked about, with the id it carries
    /// at Flutterwave.
    /// </summary>
    private static async Task<(FlutterwaveTransaction Transaction, long TransactionId)>
        VerifiedTransactionAsync(
            IFlutterwaveApi client,
            string gatewayOrderId,
            long? requestedId,
            FlutterwaveCurrency currency,
            CancellationToken ct)
    {
        // The recorded id takes precedence, and the reference is used only when no id was
        // recorded.
        var transaction = requestedId is { } id
            ? await client.FindTransactionByIdAsync(id, ct)
            : await client.FindTransactionAsync(gatewayOrderId, ct);

        if (transaction is null)
        {
            throw new InvalidOperationException(
                "Flutterwave: the transaction is unknown, so it cannot be refunded.");
        }

        // The mapper checks the answer against the reference, the currency and any requested id. A
        // null result means the answer belongs to some other transaction.
        var transactionId = FlutterwaveTransactionStatusMapper.TransactionIdOf(
            transaction, gatewayOrderId, currency, requestedId)
                ?? throw new InvalidOperationException(
                "Flutterwave: the answer is not for the transaction that was asked for, so it " +
                "cannot be refunded.");

        return (transaction, transactionId);
    }

    /// <summary>
    /// The verified Flutterwave id of the transaction a refund belongs to.
    /// </summary>
    private static async Task<long> TransactionIdForRefundAsync(
        IFlutterwaveApi client,
        string gatewayOrderId,
        string? recordedTransactionId,
        FlutterwaveCurrency currency,
        CancellationToken ct)
    {
        var recordedId = RecordedTransactionIdOf(recordedTransactionId);

        var (_, transactionId) = await VerifiedTransactionAsync(
            client, gatewayOrderId, recordedId, currency, ct);

        return transactionId;
    }

    /// <summary>
    /// Any state other than Completed or Failed, including an unknown one, is reported as pending
    /// with no further detail.
    /// </summary>
    private static PaymentRefundResult ResultOf(
        string refundReference,
        FlutterwaveRefundStatus status) =>
        FlutterwaveRefundLedger.StateOf(status) switch
        {
            PaymentRefundState.Completed => PaymentRefundResult.Completed(refundReference),
            PaymentRefundState.Failed => PaymentRefundResult.Failed(refundReference),
            _ => PaymentRefundResult.Pending(refundReference, null),
        };

    /// <summary>
    /// Null means nothing was recorded, so the caller falls back to looking the transaction up by
    /// reference.
    /// </summary>
    private static long? RecordedTransactionIdOf(string? recorded)
    {
        if (recorded is null)
        {
            return null;
        }

        // A recorded reference that is not a positive number stops the
        // refund rather than being ignored.
        return PositiveIdOf(recorded)
            ?? throw new InvalidOperationException(
                "Flutterwave: the recorded transaction id is not one this plugin reported, so " +
                "the payment is not refunded.");
    }

    /// <summary>
    /// NumberStyles.None allows digits only. "42" gives 42, while "0", "-3", "+42" and " 42" all
    /// give null.
    /// </summary>
    private static long? PositiveIdOf(string text) =>
        long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var id) && id > 0 ? id : null;

    private IFlutterwaveApi CreateClient()
    {
        // The mode and secret are read at every call, so no client outlives a settings change.
        var mode = ConfiguredMode();
        // Require trims the value, so a secret made only of spaces counts as missing.
        var secret = Require("secret_key");

        // The credentials must identify the account the settings name: a
        // secret of the wrong mode answers every request with an
        // authentication failure that names no setting at fault.
        if (!FlutterwaveApiKeys.Suits(mode, secret))
        {
            throw new InvalidOperationException(
                "Flutterwave: the 'secret_key' setting does not match the " +
                $"'mode' setting ({mode}): a test key starts with " +
                "FLWSECK_TEST- and a live key with FLWSECK-.");
        }

        var options = new FlutterwaveClientOptions(secret);

        return new FlutterwaveApiClient(_http, options, _logger, _pluginHttp);
    }

    private FlutterwaveMode ConfiguredMode()
    {
        var mode = GetConfig("mode");

        // An unset or blank mode means test, so charges stay out of live mode until 'live' is set
        // explicitly.
        if (string.IsNullOrWhiteSpace(mode))
        {
            return FlutterwaveMode.Test;
        }

        return mode switch
        {
            TestModeName => FlutterwaveMode.Test,
            LiveModeName => FlutterwaveMode.Live,
            _ => throw new InvalidOperationException(
                $"Flutterwave: the 'mode' setting must be '{TestModeName}' or '{LiveModeName}'.")
        };
    }

    private FlutterwaveCurrency ConfiguredCurrency()
    {
        var alpha = GetConfig("currency");

        // A blank setting falls back to USD, and an unknown code throws on every call that needs a
        // currency.
        if (string.IsNullOrWhiteSpace(alpha))
        {
            alpha = DefaultCurrency;
        }

        return FlutterwaveCurrencies.FromAlpha(alpha)
            ?? throw new InvalidOperationException($"Flutterwave: '{alpha}' is not a currency this plugin charges in.");
    }

    private static string CustomerEmailOf(PaymentInstruction instruction)
    {
        // Flutterwave requires the customer's e-mail address, so a payment
        // without a valid one is refused.
        if (!FlutterwaveCustomerEmails.IsValid(instruction.PayerEmail))
        {
            throw new InvalidOperationException(
                "Flutterwave: the payment carries no valid payer e-mail address, so it is refused.");
        }

        // Safe to dereference here, because IsValid has just accepted the address.
        return instruction.PayerEmail!;
    }

    private IReadOnlyList<FlutterwaveCurrency> AcceptedCurrencies()
    {
        // An invalid list throws rather than being ignored. Because AcceptedCurrencies is called
        // for every currency check, a bad setting blocks payments in every currency.
        if (!FlutterwaveCurrencies.TryParseList(
            GetConfig("additional_currencies"), out var additional))
        {
            throw new InvalidOperationException(
                "Flutterwave: the 'additional_currencies' setting must be a comma " +
                "separated list of known currency codes, each at most once.");
        }

        var configured = ConfiguredCurrency();

        // The configured currency always comes first. For example, with NGN configured and extras
        // USD and NGN, the result is NGN then USD, since the duplicate NGN is dropped.
        var accepted = new List<FlutterwaveCurrency> { configured };
        accepted.AddRange(additional.Where(c => c != configured));

        return accepted;
    }

    private FlutterwaveCurrency CurrencyOf(string? numeric)
    {
        if (numeric is null)
        {
            return ConfiguredCurrency();
        }

        // The code is matched exactly against each accepted currency's numeric code.
        return AcceptedCurrencies().FirstOrDefault(c => string.Equals(c.Numeric, numeric, StringComparison.Ordinal))
            ?? throw new InvalidOperationException("Flutterwave: the currency of the payment is not one this plugin charges in.");
    }

    private FlutterwaveCheckoutSettings ConfiguredCheckout()
    {
        // The normalised list replaces the raw setting. A list that breaks the format or count
        // limit throws rather than being passed to Flutterwave.
        if (!FlutterwavePaymentOptions.TryNormalize(GetConfig("payment_options"), out var paymentOptions))
        {
            throw new InvalidOperationException(
                "Flutterwave: the 'payment_options' setting must be a comma separated list of " +
                "lower case method names, at most 20, each without repeats.");
        }

        if (!FlutterwaveLogoUrls.TryNormalize(GetConfig("checkout_logo"), out var logoUrl))
        {
            throw new InvalidOperationException(
                "Flutterwave: the 'checkout_logo' setting must be one https address.");
        }

        // A blank title becomes null, so an empty value is never sent as the checkout title.
        var title = GetConfig("checkout_title")?.Trim();

        return new FlutterwaveCheckoutSettings(paymentOptions, string.IsNullOrEmpty(title) ? null : title, logoUrl);
    }

    private string Require(string key)
    {
        // Trimmed before the emptiness check. The trimmed value is also what gets returned.
        var value = GetConfig(key)?.Trim();

        return string.IsNullOrEmpty(value)
            ? throw new InvalidOperationException($"Flutterwave: '{key}' setting is required.")
            : value;
    }
}
