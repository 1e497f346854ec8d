/*
 * The ledger's result is the highest-id earlier refund it picks, or nulls, and the refunded total
 * in minor units as Int128.
 */
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using System;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal sealed record FlutterwaveRefundHistory(
    string? EarlierRefundId,
    FlutterwaveRefundStatus? EarlierStatus,
    Int128 RefundedMinor);
