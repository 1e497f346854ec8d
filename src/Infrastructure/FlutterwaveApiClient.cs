/*
 * Carries out the plugin's Flutterwave calls: starting a hosted payment, looking up a transaction
 * by reference or by id, and listing or creating refunds. Each public method gets a path from
 * FlutterwaveEndpoints and any body from FlutterwaveRequests, then hands them to SendAsync, which
 * sends one bearer-authenticated request through PluginHttp, refuses redirects, reads a bounded
 * body and turns a non-2xx answer into a FlutterwaveApiException. ReadEnvelope and Read then parse
 * that body, requiring a "success" status and a data member. The operation string passed along
 * labels logs and messages, and KindOf also uses it to decide what a 400 means, so those strings
 * must match exactly.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Exceptions;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;

/// <summary>
/// The Flutterwave Standard client. Each call is one HTTPS request under an explicit
/// deadline; every failure comes back as a <see cref="FlutterwaveApiException"/> with its kind
/// and HTTP status attached, so no caller depends on the spelling of a message.
/// </summary>
internal sealed class FlutterwaveApiClient : IFlutterwaveApi
{
    /// <summary>
    /// 1024 * 1024 = 1,048,576 bytes. ReadBoundedAsync enforces this limit, and Translate maps its
    /// AnswerTooLongOrUnreadable fault to UnreadableAnswer.
    /// </summary>
    public const int MaxResponseBytes = 1024 * 1024;

    /// <summary>
    /// The deadline for one request, end to end.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
    private const string JsonMediaType = "application/json";
    private const string BearerScheme = "Bearer";
    /// <summary>
    /// ReadEnvelope compares against this ordinally, so an envelope status of "Success" counts as a
    /// refusal.
    /// </summary>
    private const string SuccessStatus = "success";

    private readonly HttpClient _http;
    private readonly FlutterwaveClientOptions _options;
    private readonly ILogger _logger;
    private readonly PluginHttp _pluginHttp;

    public FlutterwaveApiClient(HttpClient http, FlutterwaveClientOptions options, ILogger logger, PluginHttp pluginHttp)
    {
        _http = http;
        _options = options;
        _logger = logger;
        _pluginHttp = pluginHttp;
    }

    /// <inheritdoc />
    public async Task<string> CreatePaymentAsync(
        PaymentInstruction instruction,
        string reference,
        FlutterwaveCurrency currency,
        string customerEmail,
        FlutterwaveCheckoutSettings checkout,
        CancellationToken ct)
    {
        var body = FlutterwaveRequests.CreatePayment(instruction, reference, currency, customerEmail, checkout);
        var text = await SendAsync(HttpMethod.Post, FlutterwaveEndpoints.Payments, "create payment", body, ct);
        return Read<FlutterwaveCheckoutWire>(text, "create payment").Link;
    }

    /// <inheritdoc />
    public Task<FlutterwaveTransaction?> FindTransactionAsync(string reference, CancellationToken ct) =>
        VerifyAsync(FlutterwaveEndpoints.VerifyByReference(reference), "verify transaction", ct);

    /// <inheritdoc />
    public Task<FlutterwaveTransaction?> FindTransactionByIdAsync(long transactionId, CancellationToken ct) =>
        VerifyAsync(FlutterwaveEndpoints.VerifyById(transactionId), "verify transaction by id", ct);

    /// <inheritdoc />
    public async Task<IReadOnlyList<FlutterwaveRefund>> ListRefundsAsync(long transactionId, CancellationToken ct)
    {
        string text;
        try
        {
            text = await SendAsync(HttpMethod.Get, FlutterwaveEndpoints.RefundsOf(transactionId), "list refunds", null, ct);
        }
        catch (FlutterwaveApiException e) when (e.Kind == FlutterwaveFailureKind.NoRefunds)
        {
            // KindOf reports NoRefunds only for a 400 on "list refunds", which this method treats
            // as an empty list rather than a failure.
            return [];
        }

        var page = ReadEnvelope<IReadOnlyList<FlutterwaveRefundWire>>(text, "list refunds");
        var items = page.Data ?? throw new FlutterwaveApiException("list refunds", FlutterwaveFailureKind.UnreadableAnswer);
        // `is not <= 1` is also true when meta, page info or the page count is absent. An answer
        // of 2 pages, or one with no count, is rejected, and only 0 or 1 pages is accepted.
        if (page.Meta?.PageInfo?.TotalPages is not <= 1)
        {
            throw new FlutterwaveApiException("list refunds", FlutterwaveFailureKind.IncompleteRefundList);
        }

        return items.Select(refund => refund.ToDomain()).ToList();
    }

    /// <inheritdoc />
    public async Task<FlutterwaveRefund> CreateRefundAsync(
        long transactionId, FlutterwaveCurrency currency, long amountMinor, string comment, CancellationToken ct)
    {
        var body = FlutterwaveRequests.Refund(currency, amountMinor, comment);
        var text = await SendAsync(HttpMethod.Post, FlutterwaveEndpoints.RefundOf(transactionId), "create refund", body, ct);
        var refund = Read<FlutterwaveRefundWire>(text, "create refund").ToDomain();
        // A refund that came back without an id, or with a status the ledger does not accept, is
        // reported as not made, even though the HTTP call itself succeeded.
        if (refund.Id is null || !FlutterwaveRefundLedger.IsAccepted(refund.Status))
        {
            _logger.LogWarning(
                "Flutterwave refund of transaction {TransactionId} ended with status {Status}",
                transactionId, refund.Status);
            throw new FlutterwaveApiException("create refund", FlutterwaveFailureKind.RefundNotDone);
        }

        return refund;
    }

    private async Task<FlutterwaveTransaction?> VerifyAsync(string path, string operation, CancellationToken ct)
    {
        string text;
        try
        {
            text = await SendAsync(HttpMethod.Get, path, operation, null, ct);
        }
        catch (FlutterwaveApiException e) when (e.Kind == FlutterwaveFailureKind.NotFound)
        {
            // Only the NotFound kind becomes null. On the by-id path a 400 maps to Refused,
            // because KindOf matches just "verify transaction", so it is thrown rather than
            // returned as null.
            return null;
        }

        return Read<FlutterwaveTransactionWire>(text, operation).ToDomain();
    }

    /// <summary>
    /// Sends one request with a deadline and returns the body of a 2xx answer. The body is read up to
    /// <see cref="MaxResponseBytes"/>, and a 3xx answer or one that did not come from the requested host
    /// is refused, so the bearer secret is not carried onward.
    /// </summary>
    private async Task<string> SendAsync(HttpMethod method, string path, string operation, string? jsonBody, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, new Uri(FlutterwaveEndpoints.BaseAddress + path));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        // The secret goes on every request, which is why SendAsync refuses a redirected or
        // foreign-host answer.
        request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, _options.SecretKey);
        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, System.Text.Encoding.UTF8, JsonMediaType);
        }

        // This stays 0 until a response arrives, so a fault raised before any answer reaches
        // Translate, and the exception, with status 0.
        var status = 0;
        try
        {
            using var response = await _pluginHttp.SendAsync(_http, request, RequestTimeout, ct);
            status = (int)response.StatusCode;
            // The 3xx check comes before the host check and before any body is read.
            if (status is >= 300 and < 400)
            {
                throw RedirectedAway(operation, status);
            }

            // The answer's final host is checked against the requested URI before the body is
            // read.
            PluginHttp.EnsureFinalHost(response, request.RequestUri);
            // The body is read even for an error status. Failure then throws without using it, so
            // an oversized error body surfaces as UnreadableAnswer rather than as its HTTP kind.
            var bytes = await _pluginHttp.ReadBoundedAsync(response, MaxResponseBytes, RequestTimeout, ct);
            return response.IsSuccessStatusCode
                ? System.Text.Encoding.UTF8.GetString(bytes)
                : throw Failure(operation, response.StatusCode);
        }
        catch (PluginHttpException fault)
        {
            // Only PluginHttpException is caught here. The FlutterwaveApiException thrown by
            // RedirectedAway or Failure inside the try passes out unchanged.
            throw Translate(fault, operation, status);
        }
    }

    /// <summary>Maps a transport fault onto the client's own failure kinds, logging only the class.</summary>
    private FlutterwaveApiException Translate(PluginHttpException fault, string operation, int status)
    {
        switch (fault.Fault)
        {
            case PluginHttpFault.RedirectHop:
                return RedirectedAway(operation, status);
            case PluginHttpFault.AnswerTooLongOrUnreadable:
                return new FlutterwaveApiException(operation, FlutterwaveFailureKind.UnreadableAnswer, status);
            case PluginHttpFault.RequestTimedOut:
                _logger.LogWarning("Flutterwave {Operation} timed out", operation);
                // A timeout and the default case both carry status 0, matching the HttpStatus rule
                // for transport faults.
                return new FlutterwaveApiException(operation, FlutterwaveFailureKind.Transport);
            default:
                // Only the fault enum is logged, never the exception's message or the request.
                _logger.LogWarning("Flutterwave {Operation} could not reach Flutterwave: {Reason}", operation, fault.Fault);
                return new FlutterwaveApiException(operation, FlutterwaveFailureKind.Transport);
        }
    }

    private FlutterwaveApiException RedirectedAway(string operation, int status)
    {
        _logger.LogWarning("Flutterwave {Operation} was not answered by the Flutterwave API directly", operation);
        return new FlutterwaveApiException(operation, FlutterwaveFailureKind.RedirectedAway, status);
    }

    private FlutterwaveApiException Failure(string operation, HttpStatusCode status)
    {
        _logger.LogWarning("Flutterwave {Operation} answered HTTP {Status}", operation, (int)status);
        // The operation is passed on so that KindOf can read a 400 differently for each call.
        return new FlutterwaveApiException(operation, KindOf(operation, status), (int)status);
    }

    /// <summary>
    /// Maps an HTTP answer to its failure kind. Flutterwave gives a 400 both when an order
    /// number has no transaction and when a transaction has no refunds to list,
    /// so the meaning follows from the operation.
    /// </summary>
    private static FlutterwaveFailureKind KindOf(string operation, HttpStatusCode status)
    {
        if (status == HttpStatusCode.NotFound)
        {
            return FlutterwaveFailureKind.NotFound;
        }

        if (status == HttpStatusCode.TooManyRequests)
        {
            return FlutterwaveFailureKind.RateLimited;
        }

        // Any status of 500 or above counts as a server error, including codes past 599.
        if (status >= HttpStatusCode.InternalServerError)
        {
            return FlutterwaveFailureKind.ServerError;
        }

        if (status == HttpStatusCode.BadRequest)
        {
            // The strings must match the operation names used by the public methods. "verify
            // transaction by id" falls to Refused.
            return operation switch
            {
                "verify transaction" => FlutterwaveFailureKind.NotFound,
                "list refunds" => FlutterwaveFailureKind.NoRefunds,
                _ => FlutterwaveFailureKind.Refused,
            };
        }

        // Every other non-success status, such as 401, 403 or 422, counts as a refusal.
        return FlutterwaveFailureKind.Refused;
    }

    /// <summary>
    /// Reads the outer envelope, insisting on a success status.
    /// </summary>
    private static FlutterwaveEnvelopeWire<T> ReadEnvelope<T>(string text, string operation)
    {
        FlutterwaveEnvelopeWire<T>? envelope;
        try
        {
            // A body of literal JSON null deserialises to null rather than throwing, which the
            // check below catches.
            envelope = JsonSerializer.Deserialize<FlutterwaveEnvelopeWire<T>>(text);
        }
        catch (JsonException)
        {
            throw new FlutterwaveApiException(operation, FlutterwaveFailureKind.UnreadableAnswer);
        }

        if (envelope is null)
        {
            throw new FlutterwaveApiException(operation, FlutterwaveFailureKind.UnreadableAnswer);
        }

        if (!string.Equals(envelope.Status, SuccessStatus, StringComparison.Ordinal))
        {
            // The answer was HTTP 200 but the envelope reported a non-success status, so the
            // exception records 200.
            throw new FlutterwaveApiException(operation, FlutterwaveFailureKind.Refused, (int)HttpStatusCode.OK);
        }

        return envelope;
    }

    /// <summary>
    /// Deserialises a single-object envelope and requires the <c>data</c> member to be there.
    /// </summary>
    private static T Read<T>(string text, string operation) where T : class
    {
        // A missing or null data member throws UnreadableAnswer, so Read never returns null to
        // CreatePaymentAsync, VerifyAsync or CreateRefundAsync.
        var data = ReadEnvelope<T>(text, operation).Data;
        if (data is null)
        {
            throw new FlutterwaveApiException(operation, FlutterwaveFailureKind.UnreadableAnswer);
        }

        return data;
    }
}
