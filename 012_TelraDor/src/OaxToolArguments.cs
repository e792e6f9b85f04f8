/*
 * Wraps the JSON arguments of one tool call and reads them through typed getters that check kind,
 * length, count and range, throwing OaxArgumentException with a message that names the argument.
 * GetObject and GetObjectList turn nested objects into child instances. ReadFields first checks
 * each child's fields for repeats and for names outside a given list. Each child carries a path
 * prefix, so its errors name the full location, such as filter.rows[2].limit. The correlation id,
 * session id and both call callbacks pass unchanged to every child. UnknownNames lets a caller
 * compare top-level names with a schema before any getter runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace TelraDor
{
    public sealed class OaxToolArguments
    {
        /// <summary>
        /// Caps how many unknown field names DescribeUnknownFields spells out; any beyond that are
        /// counted as "and N more".
        /// </summary>
        private const int MaxReportedUnknownFields = 3;
        /// <summary>
        /// Length limit handed to OaxRedactor.Shorten for field names echoed back in error
        /// messages.
        /// </summary>
        private const int MaxReportedFieldNamesLength = 120;
        private const char PathSeparator = '.';

        /// <summary>
        /// Maps each argument name to its raw JSON value. It is never null after construction,
        /// because a null input is replaced by an empty dictionary.
        /// </summary>
        private readonly IReadOnlyDictionary<string, JsonElement> _arguments;
        /// <summary>
        /// Prefix put before every argument name in error messages. It is empty at the top level
        /// and ends in a dot below it.
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Top-level constructor: the path is empty, so errors name arguments bare.
        /// </summary>
        public OaxToolArguments(IReadOnlyDictionary<string, JsonElement> arguments,
                                string correlationId,
                                string sessionId = null,
                                Func<IDisposable> pauseTimeout = null,
                                Action releaseCallSlot = null)
            : this(arguments, correlationId, sessionId, pauseTimeout, releaseCallSlot, string.Empty) { }

        /// <summary>
        /// Shared by the public constructor and the child factories. Children get the parent's call
        /// context with a longer path.
        /// </summary>
        private OaxToolArguments(IReadOnlyDictionary<string, JsonElement> arguments,
                                 string correlationId,
                                 string sessionId,
                                 Func<IDisposable> pauseTimeout,
                                 Action releaseCallSlot,
                                 string path)
        {
            _arguments = arguments ?? new Dictionary<string, JsonElement>(0);
            _path = path ?? string.Empty;
            CorrelationId = correlationId;
            SessionId = sessionId;
            PauseTimeout = pauseTimeout;
            ReleaseCallSlot = releaseCallSlot;
        }

        /// <summary>
        /// Passed to children unchanged. The registry wraps the pin prompt in the disposable
        /// returned by this same call-context delegate, so the call's timeout does not run while
        /// the user answers.
        /// </summary>
        public Func<IDisposable> PauseTimeout { get; }
        public Action ReleaseCallSlot { get; }
        public string CorrelationId { get; }
        public string SessionId { get; }

        /// <summary>
        /// The path of this object inside the call, ending in the dot
        /// under it: empty for the call itself, <c>rows[0].</c> for the
        /// first entry of a list argument <c>rows</c>, <c>filter.</c>
        /// for a nested object. The helpers below take a plain argument
        /// name and report it with this path prefixed.
        /// </summary>
        public string Path => _path;

        /// <summary>
        /// <see cref="Path"/> without its trailing dot. An empty string
        /// for the call itself.
        /// </summary>
        public string PathOfElement => _path.TrimEnd(PathSeparator);

        /// <summary>
        /// An explicit JSON null counts as absent, so {"limit": null} takes the same fallback or
        /// "is required" path as leaving limit out. KindOf is the one member that tells the two
        /// apart.
        /// </summary>
        public bool Has(string name) => _arguments.ContainsKey(name)
                                        && _arguments[name].ValueKind != JsonValueKind.Undefined
                                        && _arguments[name].ValueKind != JsonValueKind.Null;

        /// <summary>
        /// The length limit is checked before trimming. With maxLength 5, the value "  abc  " (7
        /// characters) is refused even though it would trim to 3. A present value of another JSON
        /// kind is refused rather than replaced by the fallback. A string that is empty after
        /// trimming comes back as an empty string, not as the fallback.
        /// </summary>
        public string GetString(string name, int maxLength, bool required = false, string fallback = null, bool trim = true)
        {
            if (!Has(name))
            {
                if (required)
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' is required.");

                return fallback;
            }

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.String)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be a string.");

            string text = value.GetString() ?? string.Empty;

            if (text.Length > maxLength)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must not be longer than " + maxLength + " characters.");

            return trim ? text.Trim() : text;
        }

        /// <summary>
        /// An absent or null argument yields an empty list, never an error. Unlike GetString, each
        /// entry is trimmed before its length is checked. An entry that is empty after trimming
        /// refuses the whole argument, and the first bad entry stops the read, so nothing partial
        /// is returned.
        /// </summary>
        public IReadOnlyList<string> GetStringList(string name, int maxItems, int maxLength)
        {
            if (!Has(name))
                return Array.Empty<string>();

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.Array)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an array of strings.");

            // The count is checked before any entry is looked at, so an oversized array is refused
            // without its entries being read.
            if (value.GetArrayLength() > maxItems)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must not hold more than " + maxItems + " entries.");

            var result = new List<string>(value.GetArrayLength());

            foreach (JsonElement item in value.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.String)
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an array of strings.");

                string text = (item.GetString() ?? string.Empty).Trim();

                if (text.Length == 0)
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' must not hold an empty entry.");

                if (text.Length > maxLength)
                    throw new OaxArgumentException("Entries of '" + Describe(name) + "' must not be longer than " + maxLength + " characters.");

                result.Add(text);
            }

            return result;
        }

        /// <summary>
        /// Each entry must be a JSON number that fits an int. Both 2.5 and 3000000000 fail
        /// TryGetInt32 and are reported as not whole numbers, so only a real int reaches the
        /// inclusive min/max check.
        /// </summary>
        public IReadOnlyList<int> GetIntList(string name, int maxItems, int min, int max)
        {
            if (!Has(name))
                return Array.Empty<int>();

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.Array)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an array of numbers.");

            if (value.GetArrayLength() > maxItems)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must not hold more than " + maxItems + " entries.");

            var result = new List<int>(value.GetArrayLength());

            foreach (JsonElement item in value.EnumerateArray())
            {
                int number;

                if (item.ValueKind != JsonValueKind.Number || !item.TryGetInt32(out number))
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an array of whole numbers.");

                if (number < min || number > max)
                    throw new OaxArgumentException("Entries of '" + Describe(name) + "' must be between " + min + " and " + max + ".");

                result.Add(number);
            }

            return result;
        }

        /// <summary>
        /// Hands the entries of an array of objects over one by one, each
        /// under its name with the index of where it stands prefixed:
        /// <c>rows[2].</c> rather than a bare <c>rows</c>, so a refusal
        /// over a field of the entry names the one the caller has to
        /// correct. Empty when the argument is not there and not required.
        /// </summary>
        public IReadOnlyList<OaxToolArguments> GetObjectList(string name,
                                                            int maxItems,
                                                            IReadOnlyCollection<string> knownNames,
                                                            bool required = false)
        {
            // Checked before the argument itself, so a missing list fails even when the argument
            // is absent.
            if (knownNames == null)
                throw new ArgumentNullException("knownNames");

            if (!Has(name))
            {
                if (required)
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' is required.");

                return Array.Empty<OaxToolArguments>();
            }

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.Array)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an array of objects.");

            int count = value.GetArrayLength();

            if (count > maxItems)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must not hold more than " + maxItems + " entries.");

            // When the list is optional, an empty array passes and yields an empty result, the
            // same as an absent one.
            if (required && count == 0)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must not be empty.");

            var result = new List<OaxToolArguments>(count);

            int index = 0;

            foreach (JsonElement item in value.EnumerateArray())
            {
                // Built from Describe, so it nests: under path filter., the third entry of rows
                // becomes filter.rows[2]. This is also the path the child prefixes to its own
                // errors.
                string entryPath = Describe(name) + "[" + index + "]" + PathSeparator;

                if (item.ValueKind != JsonValueKind.Object)
                    throw new OaxArgumentException("Entry " + index + " of '" + Describe(name) + "' must be an object.");

                // ReadFields throws on a repeated or undeclared field before the child exists, so
                // every returned child holds only names from knownNames. The first failing entry
                // refuses the whole list.
                result.Add(new OaxToolArguments(ReadFields(item, entryPath, knownNames),
                                                CorrelationId,
                                                SessionId,
                                                PauseTimeout,
                                                ReleaseCallSlot,
                                                entryPath));

                index++;
            }

            return result;
        }

        /// <summary>
        /// Hands a nested object over as arguments of their own, under the
        /// path of the object, so a refusal over one of its fields names
        /// the field where it sits. Null, not an error, when the object is
        /// not there and not required.
        /// </summary>
        public OaxToolArguments GetObject(string name, IReadOnlyCollection<string> knownNames, bool required = false)
        {
            if (knownNames == null)
                throw new ArgumentNullException("knownNames");

            if (!Has(name))
            {
                if (required)
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' is required.");

                // Callers must handle null here, because an absent optional object does not become
                // an empty instance.
                return null;
            }

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.Object)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an object.");

            // For name filter at the top level the child path is filter., so a missing required
            // field limit inside it is reported as filter.limit.
            string objectPath = Describe(name) + PathSeparator;

            return new OaxToolArguments(ReadFields(value, objectPath, knownNames),
                                        CorrelationId,
                                        SessionId,
                                        PauseTimeout,
                                        ReleaseCallSlot,
                                        objectPath);
        }

        /// <summary>
        /// How an argument actually arrived, for a call that takes it
        /// either as an object or as its rendered form: <c>JsonValueKind.Object</c>
        /// or <c>JsonValueKind.String</c>. Undefined when the name is not
        /// there.
        /// </summary>
        public JsonValueKind KindOf(string name)
        {
            // Unlike Has, an explicit null comes back as JsonValueKind.Null rather than counting
            // as absent, and this method never throws.
            JsonElement value;
            return _arguments.TryGetValue(name, out value) ? value.ValueKind : JsonValueKind.Undefined;
        }

        /// <summary>
        /// Always required, with no fallback, and both bounds are inclusive. A number too large for
        /// decimal fails TryGetDecimal and is reported as not a number.
        /// </summary>
        public decimal GetDecimal(string name, decimal min, decimal max)
        {
            if (!Has(name))
                throw new OaxArgumentException("Argument '" + Describe(name) + "' is required.");

            JsonElement value = _arguments[name];

            decimal number;

            if (value.ValueKind != JsonValueKind.Number || !value.TryGetDecimal(out number))
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be a number.");

            if (number < min || number > max)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' is out of the accepted range.");

            return number;
        }

        /// <summary>
        /// Always required and without range limits. The kind check comes first, so a string "5"
        /// gets the "must be a number" message, while 5.5 or a value past the long range gets the
        /// second one.
        /// </summary>
        public long GetLong(string name)
        {
            if (!Has(name))
                throw new OaxArgumentException("Argument '" + Describe(name) + "' is required.");

            JsonElement value = _arguments[name];

            if (value.ValueKind != JsonValueKind.Number)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be a number.");

            long number;

            if (!value.TryGetInt64(out number))
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be a whole number this parameter can hold.");

            return number;
        }

        /// <summary>
        /// When absent or null, the fallback is returned without being checked against min and max.
        /// A present value must be an int within the inclusive bounds.
        /// </summary>
        public int GetInt(string name, int fallback, int min, int max)
        {
            if (!Has(name))
                return fallback;

            JsonElement value = _arguments[name];

            int number;

            if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt32(out number))
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be an integer.");

            if (number < min || number > max)
                throw new OaxArgumentException("Argument '" + Describe(name) + "' must be between " + min + " and " + max + ".");

            return number;
        }

        /// <summary>
        /// Only JSON true and false are accepted; the string "true" or the number 1 is refused.
        /// </summary>
        public bool GetBool(string name, bool fallback)
        {
            if (!Has(name))
                return fallback;

            JsonElement value = _arguments[name];

            switch (value.ValueKind)
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    throw new OaxArgumentException("Argument '" + Describe(name) + "' must be a boolean.");
            }
        }

        /// <summary>An absent flag reads as false.</summary>
        public bool GetBool(string name) => GetBool(name, false);

        /// <summary>
        /// Null only when the value is absent or JSON null. The false passed as fallback is never
        /// used, because Has has already been checked.
        /// </summary>
        public bool? GetOptionalBool(string name)
        {
            return Has(name) ? GetBool(name, false) : (bool?)null;
        }

        /// <summary>
        /// The fallback 0 passed on is never reached for the same reason, so a present value always
        /// goes through the range check.
        /// </summary>
        public int? GetOptionalInt(string name, int min, int max)
        {
            return Has(name) ? GetInt(name, 0, min, max) : (int?)null;
        }

        /// <summary>
        /// Reads a trimmed string of at most 64 characters and matches it case-insensitively,
        /// returning the allowed spelling: with allowed values asc and desc, the input " DESC "
        /// yields desc. Absent, null, empty or all-space input gives the fallback, and GetString
        /// refuses a non-string value.
        /// </summary>
        public string GetEnumValue(string name, IReadOnlyList<string> allowedValues, string fallback = null)
        {
            string value = GetString(name, 64);

            if (string.IsNullOrEmpty(value))
                return fallback;

            foreach (string allowed in allowedValues)
            {
                if (string.Equals(value, allowed, StringComparison.OrdinalIgnoreCase))
                    return allowed;
            }

            // The message lists every allowed value in the order given.
            throw new OaxArgumentException("Argument '" + Describe(name) + "' must be one of: " + string.Join(", ", allowedValues) + ".");
        }

        /// <summary>
        /// At the top level this returns the bare name; under rows[0]. the name id becomes
        /// rows[0].id.
        /// </summary>
        private string Describe(string name)
        {
            return _path + name;
        }

        /// <summary>
        /// The ordinal comparer keeps names that differ only in case apart, so Id and id are both
        /// kept and each is checked against knownNames on its own.
        /// </summary>
        private static IReadOnlyDictionary<string, JsonElement> ReadFields(JsonElement element,
                                                                          string path,
                                                                          IReadOnlyCollection<string> knownNames)
        {
            var result = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
            List<string> unknown = null;

            // EnumerateObject yields every property as written, including repeats, so the
            // duplicate check below is what stops a second value for a name from being accepted.
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (result.ContainsKey(property.Name))
                    throw new OaxArgumentException("Field '" + path + OaxRedactor.Shorten(property.Name, MaxReportedFieldNamesLength) + "' was sent twice.");

                // Unknown names are gathered rather than thrown at once, so one error can name
                // several of them.
                if (!knownNames.Contains(property.Name))
                    (unknown ?? (unknown = new List<string>())).Add(property.Name);

                result.Add(property.Name, property.Value);
            }

            if (unknown != null)
                throw new OaxArgumentException(DescribeUnknownFields(path, unknown, knownNames));

            return result;
        }

        /// <summary>
        /// Builds the message for ReadFields. With path rows[2]. and unknown names a, b, c, d, e,
        /// it reads "'a', 'b', 'c' and 2 more are not fields of 'rows[2]'.", followed by the
        /// accepted names.
        /// </summary>
        private static string DescribeUnknownFields(string path,
                                                    IReadOnlyList<string> unknown,
                                                    IReadOnlyCollection<string> knownNames)
        {
            string where = path.TrimEnd(PathSeparator);

            try
            {
                // The first three names are joined and then shortened as one string, so the 120
                // limit applies to the whole list rather than to each name.
                string names = OaxRedactor.Shorten(string.Join("', '", unknown.Take(MaxReportedUnknownFields)), MaxReportedFieldNamesLength);
                string head = "'" + names + "'";

                if (unknown.Count > MaxReportedUnknownFields)
                    head += " and " + (unknown.Count - MaxReportedUnknownFields) + " more";

                return head + " " + (unknown.Count == 1 ? "is not a field" : "are not fields") + " of " +
                       "'" + where + "'. It takes: " +
                       "'" + string.Join("', '", knownNames) + "'.";
            }
            catch (Exception)
            {
                // If building the detailed message throws, this version still gives the location
                // and the accepted names but names no field.
                return "'" + where + "' carried one or more fields it does not have. It takes: " +
                       "'" + string.Join("', '", knownNames) + "'.";
            }
        }

        /// <summary>
        /// Returns the argument names not in knownNames, in dictionary order. The registry uses
        /// this to compare a call's top-level names with the schema's properties.
        /// </summary>
        public IReadOnlyList<string> UnknownNames(IReadOnlyCollection<string> knownNames)
        {
            return _arguments.Keys.Where(key => !knownNames.Contains(key)).ToList();
        }
    }
}
