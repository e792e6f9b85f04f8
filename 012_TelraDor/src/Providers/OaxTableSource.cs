using System.Collections.Immutable;
using System.Text.Json;
using OAX.Core.Formats;
using OAX.Core.Hashes;
using TelraDor.Contracts;
using TelraDor.Controls;
using TelraDor.Generation;
using TelraDor.ObjectData;
using TelraDor.Parsing;

namespace TelraDor.Providers;

/// <summary>
/// Record equality compares all three strings, so identical sources compare equal.
/// </summary>
internal sealed record OaxTableSource(string NodeLocalId, string ResultName, string TableName);
