/*
 * Copies objects of type T by writing them to an XML string with one serializer shared per T and
 * reading that string back. Only what XmlSerializer writes is copied; XmlIgnore members come back
 * with the values the parameterless constructor and initializers give.
 */
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Deep copies by XML: the object is written with XmlSerializer and read back.
    /// </summary>
    public static class CloneFactory<T>
    {
        /// <summary>
        /// Created once per closed type T, when the static field is initialized.
        /// </summary>
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(T));

        public static string GetXML(T obj)
        {
            using StringWriter writer = new StringWriter();
            _Serializer.Serialize(writer, obj);
            return writer.ToString();
        }

        public static T GetCloneFromXML(string xml)
        {
            using StringReader reader = new StringReader(xml);
            return (T)_Serializer.Deserialize(reader);
        }

        public static T GetClone(T obj)
        {
            if (obj == null)
            {
                // A null object yields default(T) without serializing anything.
                return default;
            }
            return GetCloneFromXML(GetXML(obj));
        }
    }
}
