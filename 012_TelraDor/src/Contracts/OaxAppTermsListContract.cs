/*
 * Record for one page of app entries, with total, count, has-more flag and next offset.
 */
namespace TelraDor.Contracts;

using System.Collections.Generic;

public sealed record OaxAppTermsListContract(
    string View,
    int Total,
    int Count,
    bool HasMore,
    int NextOffset,
    int DocVersion,
    string ReadBeforeRecommending,
    string Next,
    List<string> NotListedGlobalIds,
    List<OaxAppTermsContract> Apps);
