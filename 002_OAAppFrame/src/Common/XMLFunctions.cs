using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace OAAppFrame.Common
{
    /// <summary>
    /// Objects to and from XML text through XmlSerializer; extra types name the derived types that
    /// may stand in the object graph.
    /// </summary>
    public static class XMLFunctions
    {
        // A serializer made with extra types is compiled anew each time, so one per type set is kept.
        private static readonly ConcurrentDictionary<string, XmlSerializer> _Serializers = new ConcurrentDictionary<string, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            extraTypes ??= Type.EmptyTypes;
            string key = type.AssemblyQualifiedName + "|" + string.Join("|", extraTypes.Select(t => t.AssemblyQualifiedName));
            return _Serializers.GetOrAdd(key, _ => new XmlSerializer(type, extraTypes));
        }

        /// <summary>
        /// Serializes the object as its own runtime type; the text declares UTF-8.
        /// </summary>
        public static string ObjectToString(object obj, Type[] extraTypes)
        {
            using (var writer = new Utf8StringWriter())
            {
                GetSerializer(obj.GetType(), extraTypes).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static object StringToObject(string xml, Type type)
        {
            return StringToObject(xml, type, null);
        }

        public static object StringToObject(string xml, Type type, Type[] extraTypes)
        {
            using (var reader = new StringReader(xml))
            {
                return GetSerializer(type, extraTypes).Deserialize(reader);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => new UTF8Encoding(false);
        }
    }
}
