/*
 * Converts objects of MyType to and from XML with XmlSerializer, through files or strings. Errors
 * in the file methods and in SerializeToString are rethrown as a new Exception carrying only a
 * fixed German message, while LoadFromString lets exceptions pass unchanged. Each method builds
 * its own serializer for typeof(MyType), so MyType must be a type XmlSerializer can handle:
 * public, with a parameterless constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik
{
    class XmlSerilizationHandler<MyType>
    {
        public XmlSerilizationHandler()
        {

        }

        public MyType LoadFromFile(string psFilename)
        {
            MyType retObj = default(MyType);
            FileStream oStream = null;
            try
            {
                XmlSerializer oFormatter = new XmlSerializer(typeof(MyType));
                // Opened read-only with default sharing, so another process that has the file open
                // for writing makes this throw.
                oStream = new FileStream(psFilename, FileMode.Open, FileAccess.Read);
                // XmlReader.Create with default settings prohibits DTDs.
                XmlReader oXmlReader = XmlReader.Create(oStream);
                retObj = (MyType)Conversions.ToGenericParameter<MyType>(oFormatter.Deserialize(oXmlReader));
                return retObj;
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim laden der Datei!");
            }
            finally
            {
                // Closes the file whether deserialization succeeded or threw.
                if (oStream is not null)
                    oStream.Close();
            }
        }

        public MyType LoadFromString(string psXml)
        {
            StringReader oStrReader = new StringReader(psXml);
            XmlTextReader oReader = new XmlTextReader(oStrReader);
            // DTDs are refused and no resolver is set, so the input cannot pull in external
            // entities or documents.
            oReader.DtdProcessing = DtdProcessing.Prohibit;
            oReader.XmlResolver = null;
            // Serializer anlegen für Konstruktor-Typ
            XmlSerializer oFormatter = new XmlSerializer(typeof(MyType));
            // erzeuge retobj
            MyType retObj = (MyType)Conversions.ToGenericParameter<MyType>(oFormatter.Deserialize(oReader));
            oStrReader.Close();
            oReader.Close();
            return retObj;
        }

        public void SerializeToFile(string psFilename, MyType poClass)
        {
            StreamWriter oStream = null;
            try
            {
                XmlSerializer oFormatter = new XmlSerializer(typeof(MyType));
                // Overwrites the file as UTF-8 with a byte order mark; the XML declaration names
                // the writer's encoding.
                oStream = new StreamWriter(psFilename, false, System.Text.Encoding.UTF8);
                oFormatter.Serialize(oStream, poClass);
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim serialisieren der Datei!");
            }
            finally
            {
                if (!(oStream is null))
                    oStream.Close();
            }
        }

        public string SerializeToString(MyType poClass)
        {
            XmlTextWriter oStream = null;
            MemoryStream oMem = null;
            try
            {
                XmlSerializer oFormatter = new XmlSerializer(typeof(MyType));
                oMem = new MemoryStream();
                // XmlTextWriter over a stream with UTF8 puts a byte order mark in the stream ahead
                // of the XML declaration.
                oStream = new XmlTextWriter(oMem, System.Text.Encoding.UTF8);
                oFormatter.Serialize(oStream, poClass);
                string lsRet = System.Text.Encoding.UTF8.GetString(oMem.ToArray());
                lsRet = lsRet.Substring(lsRet.IndexOf(Strings.ChrW(60)));
                lsRet = lsRet.Substring(0, lsRet.LastIndexOf(Strings.ChrW(62)) + 1);
                return lsRet;
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Serialisieren der Datei!");
            }
            finally
            {
                // Closes the writer before its underlying MemoryStream, on success and on failure.
                if (!(oStream is null))
                    oStream.Close();
                if (!(oMem is null))
                    oMem.Close();
            }
        }
    }
}
