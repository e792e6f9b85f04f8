/*
 * Holds a node's local ID, a result name and a table name as one record that compares by value.
 */
using System.Collections.Immutable;
using System.Text.Json;
using TelraDor.Contracts;

namespace TelraDor.Providers;

internal sealed record OaxTableSource(string NodeLocalId, string ResultName, string TableName);
