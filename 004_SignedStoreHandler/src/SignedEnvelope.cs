/*
 * Reads and writes the XML envelope around a store payload. The envelope holds a root element with
 * a format version, an optional key name and signing time, the payload as Base64 or as one
 * embedded XML element, and the signature text. Static helpers build the prefixed hash strings
 * that get signed, and supply the restrictive reader settings that the store deserializer shares.
 * Other helpers normalize key names and timestamps and give the current time in the German zone.
 * Write needs Payload set beforehand, while Read fills the fields and can skip the payload when
 * only metadata is wanted.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;

namespace SignedStoreHandler;

internal sealed class SignedEnvelope
{
   #region consts

   public const int CurrentFormatVersion = 1;

   const string _msRootElement = "SignedItemStore";
   const string _msFormatVersionAttribute = "FormatVersion";
   const string _msKeyNameElement = "KeyName";
   const string _msSignedAtElement = "SignedAt";
   const string _msPayloadElement = "Payload";
   const string _msEncodingAttribute = "Encoding";
   const string _msSignatureElement = "Signature";
   const string _msHashPrefix = "SHA256:";
   const string _msContentHashPrefix = "CONTENT-SHA256:";

   /// <summary>
   /// Chunk size for Base64 decoding, 65536 bytes. It limits each read, not the payload size.
   /// </summary>
   const int _miBase64ChunkSize = 64 * 1024;

   #endregion consts

   #region public fields

   public string? KeyName;
   public DateTimeOffset? SignedAt;
   public PayloadEncoding Encoding;
   public MemoryStream? Payload;
   public string? Signature;

   #endregion public fields

   #region public methods static

   /// <summary>
   /// Hashes only bytes 0..Length, because GetBuffer can return a buffer longer than the data. The
   /// result is "SHA256:" followed by whatever Sha256Hex returns.
   /// </summary>
   public static string GetSignedContent(
      MemoryStream poPayload )
   {
      return _msHashPrefix + HashHelper.Sha256Hex( poPayload.GetBuffer(), 0, ( int )poPayload.Length );
   }

   /// <summary>
   /// Hashes the same way but uses the "CONTENT-SHA256:" prefix. This string therefore never equals
   /// one produced by GetSignedContent.
   /// </summary>
   public static string GetSignedItemContent(
      MemoryStream poContent )
   {
      return _msContentHashPrefix + HashHelper.Sha256Hex( poContent.GetBuffer(), 0, ( int )poContent.Length );
   }

   /// <summary>
   /// Used when copying an embedded XML payload into memory: no declaration, no indentation,
   /// newlines entitized.
   /// </summary>
   static XmlWriterSettings CreatePayloadWriterSettings()
   {
      return new XmlWriterSettings
      {
         Encoding = new System.Text.UTF8Encoding( false ),
         OmitXmlDeclaration = true,
         Indent = false,
         NewLineHandling = NewLineHandling.Entitize,
         CloseOutput = false,
      };
   }

   #endregion public methods static

   #region public methods

   #region write
   /// <summary>
   /// Output is indented UTF-8 without a BOM. KeyName and SignedAt are left out when null, while
   /// Signature is always written, and the caller's stream stays open.
   /// </summary>
   public void Write(
      Stream poStream )
   {
      var oSettings = new XmlWriterSettings
      {
         Encoding = new System.Text.UTF8Encoding( false ),
         Indent = true,
         NewLineHandling = NewLineHandling.Entitize,
         CloseOutput = false,
      };
      using ( XmlWriter oWriter = XmlWriter.Create( poStream, oSettings ) )
      {
         oWriter.WriteStartDocument();
         oWriter.WriteStartElement( _msRootElement );
         oWriter.WriteAttributeString( _msFormatVersionAttribute, CurrentFormatVersion.ToString( CultureInfo.InvariantCulture ) );

         if ( KeyName != null )
         {
            oWriter.WriteElementString( _msKeyNameElement, KeyName );
         }

         if ( SignedAt != null )
         {
            oWriter.WriteElementString( _msSignedAtElement,
               SignedAt.Value.ToString( "o", CultureInfo.InvariantCulture ) );
         }

         oWriter.WriteStartElement( _msPayloadElement );
         // Base64 writes bytes 0..Length of the payload. Otherwise the payload is parsed and its
         // root element is copied in. Position is reset to 0 before and after, so later readers of
         // Payload start at the beginning.
         if ( Encoding == PayloadEncoding.Base64 )
         {
            oWriter.WriteAttributeString( _msEncodingAttribute, "Base64" );
            oWriter.WriteBase64( Payload!.GetBuffer(), 0, ( int )Payload.Length );
         }
         else
         {
            oWriter.WriteAttributeString( _msEncodingAttribute, "Xml" );
            Payload!.Position = 0;
            using ( XmlReader oReader = XmlReader.Create( Payload, CreateSafeReaderSettings() ) )
            {
               oReader.MoveToContent();
               oWriter.WriteNode( oReader, false );
            }

            Payload.Position = 0;
         }

         oWriter.WriteEndElement();

         oWriter.WriteElementString( _msSignatureElement, Signature );
         oWriter.WriteEndElement();
         oWriter.WriteEndDocument();
      }
   }
   #endregion write

   #region read
   /// <summary>
   /// With pbReadPayload false, the Payload element is skipped but its encoding is still recorded.
   /// Throws InvalidDataException when the root element or a parsable FormatVersion is missing, and
   /// NotSupportedException for any version other than CurrentFormatVersion.
   /// </summary>
   public static SignedEnvelope Read(
      Stream poStream,
      bool pbReadPayload )
   {
      var oEnvelope = new SignedEnvelope();
      using ( XmlReader oReader = XmlReader.Create( poStream, CreateSafeReaderSettings() ) )
      {
         if ( oReader.MoveToContent() != XmlNodeType.Element || oReader.LocalName != _msRootElement )
         {
            throw new InvalidDataException( "Die Datei ist keine signierte Store-Datei (Element 'SignedItemStore' fehlt)." );
         }

         if ( !int.TryParse( oReader.GetAttribute( _msFormatVersionAttribute ),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out int iFormatVersion ) )
         {
            throw new InvalidDataException( "Die Formatversion der Store-Datei fehlt oder ist ungültig." );
         }

         if ( iFormatVersion != CurrentFormatVersion )
         {
            throw new NotSupportedException(
               $"Die Formatversion {iFormatVersion.ToString()} der Store-Datei wird nicht unterstützt." );
         }

         // A self-closing root returns an envelope with every field at its default.
         if ( oReader.IsEmptyElement )
         {
            return oEnvelope;
         }

         oReader.ReadStartElement();

         // Each case consumes its whole element, so the reader stops on the next sibling or on the
         // root's end tag. If an element appears twice, the later value overwrites the earlier
         // one.
         while ( oReader.MoveToContent() == XmlNodeType.Element )
         {
            switch ( oReader.LocalName )
            {
               case _msKeyNameElement:
                  oEnvelope.KeyName = NormalizeKeyName( oReader.ReadElementContentAsString() );
                  break;

               case _msSignedAtElement:
                  oEnvelope.SignedAt = ParseTimestamp( oReader.ReadElementContentAsString() );
                  break;

               case _msPayloadElement:
                  oEnvelope.Encoding = ParseEncoding( oReader.GetAttribute( _msEncodingAttribute ) );
                  // The encoding attribute is read while the reader is still on the start tag,
                  // before Skip or the readers below move past it.
                  if ( !pbReadPayload )
                  {
                     oReader.Skip();
                  }
                  else if ( oEnvelope.Encoding == PayloadEncoding.Xml )
                  {
                     oEnvelope.Payload = ReadXmlElement( oReader );
                  }
                  else
                  {
                     oEnvelope.Payload = ReadBase64Element( oReader );
                  }

                  break;

               case _msSignatureElement:
                  oEnvelope.Signature = oReader.ReadElementContentAsString();
                  break;

               default:
                  // Unbekannte Elemente ueberspringen, ein eventuell
                  // nachfolgendes Element darf aber nicht verschlucken werden.
                  oReader.Skip();
                  break;
            }
         }
      }

      return oEnvelope;
   }
   #endregion read
   #endregion public methods

   #region private methods static
   /// <summary>
   /// Reads until ReadElementContentAsBase64 returns 0, which also moves the reader past the end
   /// tag. An empty element yields an empty stream. Example: 153600 bytes take reads of 65536,
   /// 65536 and 22528, then 0.
   /// </summary>
   static MemoryStream ReadBase64Element(
      XmlReader poReader )
   {
      var oMemory = new MemoryStream();
      if ( poReader.IsEmptyElement )
      {
         poReader.Skip();
         return oMemory;
      }

      var aBuffer = new byte[_miBase64ChunkSize];
      int iRead;
      while ( ( iRead = poReader.ReadElementContentAsBase64( aBuffer, 0, aBuffer.Length ) ) > 0 )
      {
         oMemory.Write( aBuffer, 0, iRead );
      }

      oMemory.Position = 0;
      return oMemory;
   }

   /// <summary>
   /// An empty element, or one that closes with no content, yields an empty stream. Text content,
   /// or anything after the first child element, throws InvalidDataException.
   /// </summary>
   static MemoryStream ReadXmlElement(
      XmlReader poReader )
   {
      var oMemory = new MemoryStream();

      if ( poReader.IsEmptyElement )
      {
         poReader.Skip();
         return oMemory;
      }

      poReader.ReadStartElement();

      if ( poReader.MoveToContent() == XmlNodeType.Element )
      {
         using ( XmlWriter oWriter = XmlWriter.Create( oMemory, CreatePayloadWriterSettings() ) )
         {
            oWriter.WriteNode( poReader, false );
         }
      }

      if ( poReader.MoveToContent() != XmlNodeType.EndElement )
      {
         throw new InvalidDataException( "Das Element 'Payload' darf genau ein Element enthalten." );
      }

      poReader.ReadEndElement();

      oMemory.Position = 0;
      return oMemory;
   }

   /// <summary>
   /// A missing or empty attribute counts as Base64. Other values are matched case-sensitively, and
   /// any unmatched value throws.
   /// </summary>
   static PayloadEncoding ParseEncoding( string? psValue )
   {
      if ( string.IsNullOrEmpty( psValue ) || psValue == "Base64" )
      {
         return PayloadEncoding.Base64;
      }

      if ( psValue == "Xml" )
      {
         return PayloadEncoding.Xml;
      }

      throw new NotSupportedException( $"Die Payload-Kodierung '{psValue}' wird nicht unterstützt." );
   }
   #endregion private methods static

   #region public methods static

   /// <summary>
   /// DTDs are prohibited and no resolver is set. Comments, processing instructions and whitespace
   /// are dropped, so whitespace never counts as payload content. The input stream is left open.
   /// </summary>
   internal static XmlReaderSettings CreateSafeReaderSettings()
   {
      // Externe Entities/DTDs (XXE) sind unzulaessig.
      return new XmlReaderSettings
      {
         DtdProcessing = DtdProcessing.Prohibit,
         XmlResolver = null,
         IgnoreComments = true,
         IgnoreProcessingInstructions = true,
         IgnoreWhitespace = true,
         CloseInput = false,
      };
   }

   /// <summary>
   /// Blank input becomes null and anything else is trimmed, e.g. "  k1 " becomes "k1".
   /// </summary>
   internal static string? NormalizeKeyName(
      string? psKeyName )
   {
      if ( string.IsNullOrWhiteSpace( psKeyName ) )
      {
         return null;
      }

      return psKeyName.Trim();
   }

   /// <summary>
   /// ToUniversalTime treats a DateTime of Kind Unspecified as local time before converting.
   /// </summary>
   internal static string FormatUtc(
      DateTime pdValue )
   {
      return pdValue.ToUniversalTime().ToString( "o", CultureInfo.InvariantCulture );
   }

   /// <summary>
   /// Blank or unparsable text gives null instead of throwing. Text without an offset is read as
   /// UTC.
   /// </summary>
   internal static DateTimeOffset? ParseTimestamp( string? psValue )
   {
      if ( string.IsNullOrWhiteSpace( psValue ) )
      {
         return null;
      }

      return DateTimeOffset.TryParse( psValue.Trim(),
         CultureInfo.InvariantCulture,
         DateTimeStyles.AssumeUniversal,
         out DateTimeOffset oValue )
         ? oValue
         : null;
   }

   /// <summary>
   /// Resolved once per process. It tries the Windows id, then the IANA id, and falls back to UTC,
   /// in which case NowGermany returns UTC time.
   /// </summary>
   static readonly TimeZoneInfo _moGermanTimeZone = FindGermanTimeZone();

   static TimeZoneInfo FindGermanTimeZone()
   {
      string[] asIds = [ "W. Europe Standard Time", "Europe/Berlin" ];
      foreach ( string sId in asIds )
      {
         try
         {
            return TimeZoneInfo.FindSystemTimeZoneById( sId );
         }
         catch ( TimeZoneNotFoundException )
         {
         }
         catch ( InvalidTimeZoneException )
         {
         }
      }

      return TimeZoneInfo.Utc;
   }

   internal static DateTimeOffset NowGermany()
   {
      return TimeZoneInfo.ConvertTime( DateTimeOffset.UtcNow, _moGermanTimeZone );
   }

   #endregion public methods static
}
