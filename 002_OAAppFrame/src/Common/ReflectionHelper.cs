/*
 * Builds the text an object is signed over by walking it with reflection. ObjectToSignatureData
 * starts AppendMembers at the root, using the type name as the path. AppendMembers reads each
 * member that GetSignedMembers selects and passes it to AppendValue. AppendValue picks a line
 * format by the kind of value, or recurses into collections and marked objects. The onPath set
 * compares by reference and holds the objects on the current branch, so a cycle stops instead of
 * recursing without end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using OAAppFrame.Attributes;

namespace OAAppFrame.Common
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The data an object is signed over: one line "Path=Value" for each public property or
        /// field marked [IncludeInSignature] and not [ExcludeFromSignature], in ordinal order of the
        /// member names, at any depth. Collections give "Path[i]", dictionaries "Path[key]"; an
        /// object whose type marks no member is written as its invariant text. Values are written
        /// invariantly with \, CR and LF escaped; a null value is the bare path.
        /// </summary>
        public static string ObjectToSignatureData(object obj)
        {
            var sb = new StringBuilder();
            if (obj != null)
            {
                // The root path is the short type name, so an Order whose marked Id is 5 gives
                // "Order.Id=5".
                AppendMembers(sb, obj, obj.GetType().Name, new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
            return sb.ToString();
        }

        private static List<MemberInfo> GetSignedMembers(Type type)
        {
            // Indexers and write-only properties are skipped. Because of inherit true, a mark on
            // an overridden base member counts. Fields and properties share one ordinal order, so
            // "Zeta" sorts before "alpha" (Z is 90, a is 97).
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                .Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                .Where(m => Attribute.IsDefined(m, typeof(IncludeInSignatureAttribute), true)
                            && !Attribute.IsDefined(m, typeof(ExcludeFromSignatureAttribute), true))
                .OrderBy(m => m.Name, StringComparer.Ordinal)
                .ToList();
        }

        private static void AppendMembers(StringBuilder sb, object obj, string path, HashSet<object> onPath)
        {
            // An object met again below itself is not followed a second time.
            if (!onPath.Add(obj))
            {
                // Nothing is written for the member that leads back to an ancestor, not even its
                // bare path.
                return;
            }
            foreach (MemberInfo member in GetSignedMembers(obj.GetType()))
            {
                // Property getters run here, and any exception they throw ends the whole call.
                object value = member is PropertyInfo p ? p.GetValue(obj) : ((FieldInfo)member).GetValue(obj);
                AppendValue(sb, value, path + "." + member.Name, onPath);
            }
            // Only ancestors block a visit, so the same object reached through two sibling members
            // is written under both paths.
            onPath.Remove(obj);
        }

        private static void AppendValue(StringBuilder sb, object value, string path, HashSet<object> onPath)
        {
            if (value == null)
            {
                sb.Append(path).Append('\n');
                return;
            }
            Type type = value.GetType();
            // Strings must be caught here before the IEnumerable branch, or they would be written
            // one character per line.
            if (value is string || type.IsPrimitive || type.IsEnum || value is decimal || value is Guid
                || value is DateTime || value is DateTimeOffset || value is TimeSpan)
            {
                sb.Append(path).Append('=').Append(Escape(FormatSimple(value))).Append('\n');
            }
            else if (value is byte[] bytes)
            {
                // This comes before the IEnumerable branch so a byte array is one Base64 line, not
                // one line per byte.
                sb.Append(path).Append('=').Append(Convert.ToBase64String(bytes)).Append('\n');
            }
            else if (value is IDictionary dictionary)
            {
                // IDictionary is also IEnumerable, so this branch must come first. Keys are
                // formatted and sorted ordinally, so the insertion order does not change the
                // output.
                var entries = new List<KeyValuePair<string, object>>();
                foreach (DictionaryEntry entry in dictionary)
                {
                    entries.Add(new KeyValuePair<string, object>(Escape(FormatSimple(entry.Key)), entry.Value));
                }
                foreach (var entry in entries.OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    AppendValue(sb, entry.Value, path + "[" + entry.Key + "]", onPath);
                }
            }
            else if (value is IEnumerable enumerable)
            {
                // Items are numbered in enumeration order, from 0.
                int i = 0;
                foreach (object item in enumerable)
                {
                    AppendValue(sb, item, path + "[" + i++ + "]", onPath);
                }
            }
            else if (GetSignedMembers(type).Count > 0)
            {
                AppendMembers(sb, value, path, onPath);
            }
            else
            {
                // A type with no marked member falls back to its invariant text, so it is written
                // as a single line.
                sb.Append(path).Append('=').Append(Escape(FormatSimple(value))).Append('\n');
            }
        }

        private static string FormatSimple(object value)
        {
            // DateTime, DateTimeOffset and Enum are all IFormattable, so their cases must come
            // first. DateTime and DateTimeOffset get the round-trip "o" form, and an enum gives
            // its member name. Guid "D" gives the hyphenated form.
            switch (value)
            {
                case null:
                    return "";
                case DateTime dt:
                    return dt.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dto:
                    return dto.ToString("o", CultureInfo.InvariantCulture);
                case Guid guid:
                    return guid.ToString("D");
                case Enum e:
                    return e.ToString();
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    // ToString may return null, which is written as empty.
                    return value.ToString() ?? "";
            }
        }

        private static string Escape(string text)
        {
            // Backslashes are doubled first, so a real line feed (written as \n) stays distinct
            // from a literal backslash followed by n (written as \\n).
            return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
