/*
 * Holds a store of data blocks and identifier entries, serializes it with XmlSerializer and wraps
 * it in a signed envelope. Saving signs one of two hashes: the hash of the payload bytes, or, for
 * Xml payloads, a canonical content hash built with SignedContentWriter. The result is passed
 * through StoreCipher.Encrypt and written via a temporary file. Opening passes the file bytes to
 * StoreCipher.Decrypt and parses the envelope, then recomputes the same hash string and checks it
 * with VerifyHandler. Only after that does it return the validated store carrying the envelope's
 * key name and signing time. Identifier lookups use HashHelper.TryKeyHash rather than plain text.
 */
using dorlaVik;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace SignedStoreHandler
{
    /// <summary>
    /// Root of the serialized payload. Properties marked XmlIgnore are not part of it and are
    /// filled from the envelope instead.
    /// </summary>
    [XmlRoot( "ItemStore" )]
    public class ItemStore
    {
        #region public Constants

        public const int CurrentVersion = 2;

        #endregion public Constants

        #region public xml Element and Attribute

        /// <summary>
        /// CreateSignedEnvelope resets this to CurrentVersion before saving, and DeserializePayload
        /// rejects any other value.
        /// </summary>
        [XmlAttribute( "Version" )]
        public int Version { get; set; } = CurrentVersion;

        /// <summary>
        /// XmlSerializer fills get-only collection properties by calling Add on the existing
        /// instance.
        /// </summary>
        [XmlElement( "DataBlock" )]
        public DataBlockCollection DataBlocks { get; } = new DataBlockCollection();

        [XmlElement( "IdentifierEntry" )]
        public IdentifierEntryCollection IdentifierEntries { get; } = new IdentifierEntryCollection();

        #endregion public xml Element and Attribute

        #region public properties

        /// <summary>
        /// Set only from a verified envelope on open, or after a successful save.
        /// </summary>
        [XmlIgnore]
        public string? KeyName { get; private set; }

        [XmlIgnore]
        public DateTimeOffset? SignedAt { get; private set; }

        /// <summary>
        /// Chooses how the next save embeds and signs the payload. On open it takes the envelope's
        /// encoding.
        /// </summary>
        [XmlIgnore]
        public PayloadEncoding PayloadEncoding { get; set; }

        #endregion public properties

        #region public methods

        public DataBlock AddDataBlock(
            DataBlockId peDataBlockId )
        {
            var oDataBlock = new DataBlock( peDataBlockId );
            DataBlocks.Add( oDataBlock );
            return oDataBlock;
        }

        public DataBlock GetOrAddDataBlock(
            DataBlockId peDataBlockId )
        {
            return GetDataBlock( peDataBlockId ) ?? AddDataBlock( peDataBlockId );
        }

        public DataBlock? GetDataBlock(
            DataBlockId peDataBlockId )
        {
            return DataBlocks.FindById( peDataBlockId );
        }

        /// <summary>
        /// Entries pointing at the block are removed first, so none is left referring to a missing
        /// block, which DeserializePayload would reject on the next open. ToList takes a snapshot
        /// because the loop modifies the collection.
        /// </summary>
        public bool RemoveDataBlock(
            DataBlockId peDataBlockId )
        {
            DataBlock? oDataBlock = GetDataBlock( peDataBlockId );
            if ( oDataBlock == null )
            {
                return false;
            }

            foreach ( IdentifierEntry oEntry in IdentifierEntries
                         .Where( poE => poE.DataBlockId == peDataBlockId )
                         .ToList() )
            {
                IdentifierEntries.Remove( oEntry );
            }

            return DataBlocks.Remove( oDataBlock );
        }

        /// <summary>
        /// Throws when the target block does not exist, keeping the rule that every entry refers to
        /// an existing block.
        /// </summary>
        public IdentifierEntry AddIdentifierEntry(
            DataBlockType peType,
            string psIdentifier,
            string psValue,
            DataBlockId peDataBlockId )
        {
            if ( GetDataBlock( peDataBlockId ) == null )
            {
                throw new ArgumentException(
                    $"Die DataBlock '{peDataBlockId.ToString()}' ist nicht vorhanden.",
                    nameof( peDataBlockId ) );
            }

            var oEntry = new IdentifierEntry( peType,
                psIdentifier,
                psValue,
                peDataBlockId );
            IdentifierEntries.Add( oEntry );
            return oEntry;
        }

        /// <summary>
        /// Matches on type plus the hash from HashHelper.TryKeyHash, not on the plain identifier.
        /// </summary>
        public IdentifierEntry? GetIdentifierEntry(
            DataBlockType peType,
            string psIdentifier )
        {
            return IdentifierEntries.Find( peType,
                HashHelper.TryKeyHash( psIdentifier ) );
        }

        public bool ContainsIdentifier(
            DataBlockType peType,
            string psIdentifier )
        {
            return GetIdentifierEntry( peType, psIdentifier ) != null;
        }

        public bool RemoveIdentifierEntry(
            DataBlockType peType,
            string psIdentifier )
        {
            return IdentifierEntries.Remove( peType,
                HashHelper.TryKeyHash( psIdentifier ) );
        }

        /// <summary>
        /// Goes from identifier to entry to block, and returns null if either step finds nothing.
        /// </summary>
        public DataBlock? GetDataBlock(
            DataBlockType peType,
            string psIdentifier )
        {
            return GetIdentifierEntry( peType, psIdentifier ) is { } oEntry
                ? GetDataBlock( oEntry.DataBlockId )
                : null;
        }

        public CollectionItem? GetItem(
            DataBlockType peType,
            string psIdentifier,
            string psItemKey )
        {
            return GetDataBlock( peType, psIdentifier )?.GetItem( psItemKey );
        }

        public bool ContainsItem(
            DataBlockType peType,
            string psIdentifier,
            string psItemKey )
        {
            return GetItem( peType, psIdentifier, psItemKey ) != null;
        }

        /// <summary>
        /// Keyed by item KeyHash with ordinal comparison. Dictionary.Add throws ArgumentException
        /// if two items share a hash, and a missing block gives an empty result.
        /// </summary>
        public IReadOnlyDictionary<string, Tuple<string, string>> GetItemTuples(
            DataBlockId peDataBlockId )
        {
            var oResult = new Dictionary<string, Tuple<string, string>>( StringComparer.Ordinal );
            DataBlock? oDataBlock = GetDataBlock( peDataBlockId );
            if ( oDataBlock != null )
            {
                foreach ( CollectionItem oItem in oDataBlock.Items )
                {
                    oResult.Add( oItem.KeyHash, Tuple.Create( oItem.Key, oItem.Value ) );
                }
            }

            return oResult;
        }

        /// <summary>
        /// Keyed by plain Key, so two items with the same key make Dictionary.Add throw.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetItemValues(
            DataBlockId peDataBlockId )
        {
            var oResult = new Dictionary<string, string>( StringComparer.Ordinal );
            DataBlock? oDataBlock = GetDataBlock( peDataBlockId );
            if ( oDataBlock != null )
            {
                foreach ( CollectionItem oItem in oDataBlock.Items )
                {
                    oResult.Add( oItem.Key, oItem.Value );
                }
            }

            return oResult;
        }

        /// <summary>
        /// Only entries of the given type are included, keyed by KeyHash and mapped to identifier
        /// and value. A duplicate hash throws in Add.
        /// </summary>
        public IReadOnlyDictionary<string, Tuple<string, string>> GetIdentifierTuples(
            DataBlockType peType )
        {
            var oResult = new Dictionary<string, Tuple<string, string>>( StringComparer.Ordinal );
            foreach ( IdentifierEntry oEntry in IdentifierEntries.Where( poE => poE.Type == peType ) )
            {
                oResult.Add( oEntry.KeyHash, Tuple.Create( oEntry.Identifier, oEntry.Value ) );
            }

            return oResult;
        }

        public IReadOnlyDictionary<string, string> GetIdentifierValues(
            DataBlockType peType )
        {
            var oResult = new Dictionary<string, string>( StringComparer.Ordinal );
            foreach ( IdentifierEntry oEntry in IdentifierEntries.Where( poE => poE.Type == peType ) )
            {
                oResult.Add( oEntry.Identifier, oEntry.Value );
            }

            return oResult;
        }

        /// <summary>
        /// Key name and signing time are copied onto this store only after the file is in place. On
        /// any failure while writing, the temp file is deleted and the exception rethrown.
        /// </summary>
        public void SaveEncrypted(
            string psFilename,
            VendorKey poVendorKey,
            string? psKeyName = null )
        {
            #region parameter checks

            if ( string.IsNullOrWhiteSpace( psFilename ) )
            {
                throw new ArgumentException( "Es wurde kein Dateiname angegeben.",
                    nameof( psFilename ) );
            }

            #endregion parameter checks

            // This also sets Version to CurrentVersion on this instance before serializing.
            SignedEnvelope oEnvelope = CreateSignedEnvelope( poVendorKey, psKeyName );
            byte[] aEncrypted = EncryptEnvelope( oEnvelope );

            // Erst ueber eine temporaere Datei schreiben und dann verschieben,
            // sodass eine vorhandene Datei bei Fehlschlag nicht zerstoert wird.
            string sTempFilename = psFilename + ".tmp";
            try
            {
                File.WriteAllBytes( sTempFilename, aEncrypted );
                ReplaceFile( sTempFilename, psFilename );
            }
            catch
            {
                TryDeleteFile( sTempFilename );
                throw;
            }

            ApplySignatureInfo( oEnvelope );
        }

        #endregion public methods

        #region public methods static

        /// <summary>
        /// Only bytes 0..Length of the buffer are passed to StoreCipher.Encrypt, because the buffer
        /// can be longer than the data.
        /// </summary>
        static byte[] EncryptEnvelope(
            SignedEnvelope poEnvelope )
        {
            using ( var oMemory = new MemoryStream() )
            {
                poEnvelope.Write( oMemory );
                return StoreCipher.Encrypt( oMemory.GetBuffer(),
                    0,
                    ( int )oMemory.Length );
            }
        }

        /// <summary>
        /// Reading and decrypting happen outside the try, so their exceptions pass through
        /// unchanged. XmlException from envelope parsing becomes InvalidDataException, while
        /// signature failures surface as SignatureVerificationException from ReadVerified.
        /// </summary>
        public static ItemStore OpenEncrypted(
            string psFilename,
            string psPublicKeyXml )
        {
            #region parameter checks

            if ( string.IsNullOrWhiteSpace( psFilename ) )
            {
                throw new ArgumentException( "Es wurde kein Dateiname angegeben.",
                    nameof( psFilename ) );
            }

            if ( string.IsNullOrWhiteSpace( psPublicKeyXml ) )
            {
                throw new ArgumentException( "Es wurde kein Public Key zur Signaturprüfung angegeben.",
                    nameof( psPublicKeyXml ) );
            }

            #endregion parameter checks

            using MemoryStream oDecrypted = ReadDecrypted( psFilename );
            try
            {
                return ReadVerified( oDecrypted, psPublicKeyXml );
            }
            catch ( XmlException oEx )
            {
                throw CreateDamagedException( oEx );
            }
        }

        /// <summary>
        /// Any exception, including argument and I/O errors, becomes false with its message, and
        /// poStore is then null.
        /// </summary>
        public static bool TryOpenEncrypted(
            string psFilename,
            string psPublicKeyXml,
            out ItemStore? poStore,
            out string? psError )
        {
            poStore = null;
            psError = null;

            try
            {
                poStore = OpenEncrypted( psFilename, psPublicKeyXml );
                return true;
            }
            catch ( Exception oEx )
            {
                psError = oEx.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads only key name and signing time. It neither reads the payload nor verifies the
        /// signature, so the values are unchecked.
        /// </summary>
        public static SignatureInfo PeekEncryptedSignatureInfo(
            string psFilename )
        {
            #region parameter checks

            if ( string.IsNullOrWhiteSpace( psFilename ) )
            {
                throw new ArgumentException( "Es wurde kein Dateiname angegeben.",
                    nameof( psFilename ) );
            }

            #endregion parameter checks

            using MemoryStream oDecrypted = ReadDecrypted( psFilename );
            try
            {
                SignedEnvelope oEnvelope = SignedEnvelope.Read( oDecrypted, false );
                return new SignatureInfo( oEnvelope.KeyName, oEnvelope.SignedAt );
            }
            catch ( XmlException oEx )
            {
                throw CreateDamagedException( oEx );
            }
        }

        /// <summary>
        /// The decrypted bytes are wrapped in a non-writable stream that the caller disposes.
        /// </summary>
        static MemoryStream ReadDecrypted(
            string psFilename )
        {
            byte[] aData = File.ReadAllBytes( psFilename );
            return new MemoryStream( StoreCipher.Decrypt( aData ), false );
        }

        static InvalidDataException CreateDamagedException(
            XmlException poException )
        {
            return new InvalidDataException(
                "Die Daten sind keine verschlüsselte Store-Datei oder beschädigt.",
                poException );
        }

        #endregion public methods static

        #region private methods

        /// <summary>
        /// Signs the canonical content hash for Xml, or the hash of the serialized bytes for any
        /// other encoding. The envelope keeps the payload stream, the normalized key name and the
        /// current German time.
        /// </summary>
        SignedEnvelope CreateSignedEnvelope(
            VendorKey? poVendorKey,
            string? psKeyName )
        {
            #region parameter checks

            if ( poVendorKey == null )
            {
                throw new ArgumentNullException( nameof( poVendorKey ) );
            }

            #endregion parameter checks

            Version = CurrentVersion;
            MemoryStream oPayload = SerializePayload();

            // For Xml the signature covers parsed content, not byte layout, so a payload
            // serialized with different formatting still verifies. For Base64, any byte change
            // fails verification.
            string sSignedContent = PayloadEncoding == PayloadEncoding.Xml
                ? GetSignedItemContent()
                : SignedEnvelope.GetSignedContent( oPayload );

            string? sSignature = poVendorKey.CreateSignature( sSignedContent );
            // A null or empty signature stops the save before any file is written.
            if ( string.IsNullOrEmpty( sSignature ) )
            {
                throw new InvalidOperationException( "Es konnte keine Signatur erstellt werden." );
            }

            return new SignedEnvelope
            {
                KeyName = SignedEnvelope.NormalizeKeyName( psKeyName ),
                SignedAt = SignedEnvelope.NowGermany(),
                Encoding = PayloadEncoding,
                Payload = oPayload,
                Signature = sSignature,
            };
        }

        void ApplySignatureInfo(
            SignedEnvelope poEnvelope )
        {
            KeyName = poEnvelope.KeyName;
            SignedAt = poEnvelope.SignedAt;
        }

        /// <summary>
        /// Built once and reused, since constructing an XmlSerializer generates serialization code
        /// for the type.
        /// </summary>
        static readonly XmlSerializer _moSerializer = new XmlSerializer( typeof( ItemStore ) );
        /// <summary>
        /// A single empty prefix mapping keeps the serializer from adding xsi and xsd namespace
        /// declarations.
        /// </summary>
        static readonly XmlSerializerNamespaces _moNoNamespaces = CreateNoNamespaces();

        /// <summary>
        /// The returned stream is positioned at 0 and owned by the caller. It has no declaration
        /// and no indentation.
        /// </summary>
        MemoryStream SerializePayload()
        {
            var oPayload = new MemoryStream();
            var oSettings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding( false ),
                OmitXmlDeclaration = true,
                Indent = false,
                CloseOutput = false,
            };
            using ( XmlWriter oWriter = XmlWriter.Create( oPayload, oSettings ) )
            {
                _moSerializer.Serialize( oWriter, this, _moNoNamespaces );
            }

            oPayload.Position = 0;
            return oPayload;
        }

        /// <summary>
        /// Uses Move when the target does not exist yet, otherwise File.Replace. On IOException it
        /// overwrites by copying, then deletes the temp file.
        /// </summary>
        static void ReplaceFile(
            string psTempFile,
            string psFilename )
        {
            if ( !File.Exists( psFilename ) )
            {
                File.Move( psTempFile, psFilename );
                return;
            }

            try
            {
                File.Replace( psTempFile, psFilename, null );
            }
            catch ( IOException )
            {
                // File.Replace erfordert NTFS; andere Dateisysteme
                // ueber eine vorhandene Datei zu kopieren.
                File.Copy( psTempFile, psFilename, true );
                File.Delete( psTempFile );
            }
        }

        /// <summary>
        /// Swallows every exception so that cleanup cannot replace the original error that
        /// SaveEncrypted rethrows.
        /// </summary>
        static void TryDeleteFile(
            string psFilename )
        {
            try
            {
                if ( File.Exists( psFilename ) )
                {
                    File.Delete( psFilename );
                }
            }
            catch ( Exception )
            {
                // Aufraeumen ist optional.
            }
        }

        #endregion private methods

        #region private methods static

        /// <summary>
        /// Rejects an empty payload or a blank signature before any hashing. An Xml payload is
        /// deserialized first, because its hash is computed from content, and that instance is
        /// reused. A Base64 payload is hashed as raw bytes and deserialized only after
        /// verification.
        /// </summary>
        static ItemStore ReadVerified(
            Stream poStream,
            string psPublicKeyXml )
        {
            SignedEnvelope oEnvelope = SignedEnvelope.Read( poStream, true );

            if ( oEnvelope.Payload == null || oEnvelope.Payload.Length == 0 )
            {
                throw new SignatureVerificationException( "Die Datei enthält keinen Inhalt." );
            }

            if ( string.IsNullOrWhiteSpace( oEnvelope.Signature ) )
            {
                throw new SignatureVerificationException( "Die Datei ist nicht signiert." );
            }

            ItemStore? oDeserialized = null;
            string sJenkins;
            if ( oEnvelope.Encoding == PayloadEncoding.Xml )
            {
                oDeserialized = DeserializePayload( oEnvelope.Payload );
                sJenkins = oDeserialized.GetSignedItemContent();
            }
            else
            {
                sJenkins = SignedEnvelope.GetSignedContent( oEnvelope.Payload );
            }

            bool bOk;
            try
            {
                // Surrounding whitespace is trimmed from the signature. Any exception from
                // verification is wrapped, so callers see one exception type for signature
                // failures.
                bOk = new VerifyHandler().VerifySignature(
                    sJenkins,
                    oEnvelope.Signature.Trim(),
                    psPublicKeyXml );
            }
            catch ( Exception oEx )
            {
                throw new SignatureVerificationException(
                    $"Die Signatur konnte nicht geprüft werden: {oEx.Message}",
                    oEx );
            }

            if ( !bOk )
            {
                throw new SignatureVerificationException(
                    "Die Signatur ist ungültig oder passt nicht zum angegebenen Public Key." );
            }

            // Envelope metadata is attached only after the signature was accepted.
            ItemStore oStore = oDeserialized ?? DeserializePayload( oEnvelope.Payload );
            oStore.KeyName = oEnvelope.KeyName;
            oStore.SignedAt = oEnvelope.SignedAt;
            oStore.PayloadEncoding = oEnvelope.Encoding;
            return oStore;
        }

        /// <summary>
        /// Uses the restrictive reader settings, and XmlSerializer errors arrive as
        /// InvalidOperationException, rethrown as InvalidDataException. Afterwards it enforces the
        /// exact Version, plain keys matching their hashes, and every entry pointing to an existing
        /// block.
        /// </summary>
        static ItemStore DeserializePayload(
            MemoryStream poPayload )
        {
            ItemStore? oStore;
            try
            {
                // Without this handler, unknown elements would be skipped silently; throwing ends
                // deserialization with this message.
                var oEvents = new XmlDeserializationEvents
                {
                    OnUnknownElement = ( _, poArgs ) =>
                        throw new NotSupportedException(
                            $"Unbekanntes Element '{poArgs.Element.Name}' im Store " +
                            $"(Zeile {poArgs.LineNumber.ToString()}). " +
                            $"Die Datei wurde evtl. mit einer neueren Version erstellt." ),
                };

                using ( XmlReader oReader = XmlReader.Create( poPayload,
                           SignedEnvelope.CreateSafeReaderSettings() ) )
                {
                    oStore = ( ItemStore? )_moSerializer.Deserialize( oReader,
                        null,
                        oEvents );
                }
            }
            catch ( InvalidOperationException oEx )
            {
                throw new InvalidDataException(
                    $"Der Inhalt der Datei ist ungültig: {oEx.InnerException?.Message ?? oEx.Message}",
                    oEx );
            }

            // Version must equal CurrentVersion exactly. With CurrentVersion 2, a value of 3 is
            // too new, and 1 is too old and needs the file to be recreated.
            if ( oStore.Version > CurrentVersion )
            {
                throw new NotSupportedException(
                    $"Die Version {oStore.Version.ToString()} des Stores wird nicht unterstützt." );
            }

            if ( oStore.Version < CurrentVersion )
            {
                throw new NotSupportedException(
                    $"Die Version {oStore.Version.ToString()} des Stores wird nicht mehr unterstützt. " +
                    $"Die Datei muss neu erzeugt werden." );
            }

            // Die uebertragenen Klartexte muessen zu den Hashes passen,
            // damit der Index verlaesslich aufgebaut werden kann.
            foreach ( DataBlock oDataBlock in oStore.DataBlocks )
            {
                foreach ( CollectionItem oItem in oDataBlock.Items )
                {
                    if ( !oItem.KeyMatchesHash() )
                    {
                        throw new InvalidDataException(
                            $"Der Inhalt der Datei ist ungültig: Ein Item der DataBlock " +
                            $"'{oDataBlock.Id.ToString()}' hat keinen oder einen nicht passenden Klartext-Key." );
                    }
                }
            }

            // Entries are checked against the blocks deserialized from the same payload.
            foreach ( IdentifierEntry oEntry in oStore.IdentifierEntries )
            {
                if ( oStore.GetDataBlock( oEntry.DataBlockId ) == null )
                {
                    throw new InvalidDataException(
                        $"Der Inhalt der Datei ist ungültig: Ein IdentifierEntry verweist auf die " +
                        $"nicht vorhandene DataBlock '{oEntry.DataBlockId.ToString()}'." );
                }

                if ( !oEntry.IdentifierMatchesHash() )
                {
                    throw new InvalidDataException(
                        $"Der Inhalt der Datei ist ungültig: Ein IdentifierEntry vom Typ " +
                        $"'{oEntry.Type.ToString()}' hat keinen oder einen nicht passenden Klartext-Identifier." );
                }
            }

            return oStore;
        }

        /// <summary>
        /// Kanonischer, re-serialisierungsfreier Hash:
        /// Content = DataBlocks, dann IdentifierEntries. Ausgabe: CONTENT-SHA256:&lt;sha256&gt;.
        /// </summary>
        string GetSignedItemContent()
        {
            // Blocks are sorted ordinally by id text and their items by KeyHash. Entries are
            // sorted by type text, then KeyHash. Together with the count markers, this makes the
            // bytes independent of collection order, so equal content always gives the same hash.
            using ( var oContent = new MemoryStream() )
            {
                var oWriter = new SignedContentWriter( oContent );
                // Changing this tag, any field name, the field order or the sort keys changes
                // every hash, and previously signed files then fail verification.
                oWriter.Write( "Format", "SignedStoreHandler.Content/2" );
                oWriter.Write( "Version", ( long )Version );

                List<DataBlock> aDataBlocks = DataBlocks.OrderBy( poG => poG.Id.ToString(),
                        StringComparer.Ordinal )
                   .ToList();
                oWriter.WriteCount( aDataBlocks.Count );

                foreach ( DataBlock oDataBlock in aDataBlocks )
                {
                    oWriter.Write( "DataBlock", oDataBlock.Id.ToString() );
                    List<CollectionItem> aItems = oDataBlock.Items.OrderBy( poI => poI.KeyHash,
                                StringComparer.Ordinal )
                       .ToList();
                    oWriter.WriteCount( aItems.Count );
                    foreach ( CollectionItem oItem in aItems )
                    {
                        oWriter.Write( "Key", oItem.KeyHash );
                        // WriteSignedContent adds the item's own fields. WriteEnd closes each
                        // record so the fields of adjacent items cannot run together.
                        oItem.WriteSignedContent( oWriter );
                        oWriter.WriteEnd();
                    }
                }

                List<IdentifierEntry> aEntries = IdentifierEntries.OrderBy( poE => poE.Type.ToString(),
                                StringComparer.Ordinal )
                   .ThenBy( poE => poE.KeyHash, StringComparer.Ordinal )
                   .ToList();
                oWriter.WriteCount( aEntries.Count );

                foreach ( IdentifierEntry oEntry in aEntries )
                {
                    oWriter.Write( "Type", oEntry.Type.ToString() );
                    oWriter.Write( "Identifier", oEntry.KeyHash );
                    // Both the hash and the plain identifier are signed, so changing either text
                    // breaks verification.
                    oWriter.Write( "IdentifierText", oEntry.Identifier );
                    oWriter.Write( "Value", oEntry.Value );
                    oWriter.Write( "DataBlock", oEntry.DataBlockId.ToString() );
                    oWriter.WriteEnd();
                }

                // Makes sure every written byte has reached oContent before it is hashed.
                oWriter.Flush();
                return SignedEnvelope.GetSignedItemContent( oContent );
            }
        }

        static XmlSerializerNamespaces CreateNoNamespaces()
        {
            var oNamespaces = new XmlSerializerNamespaces();
            oNamespaces.Add( string.Empty, string.Empty );
            return oNamespaces;
        }

        #endregion private methods static

        #region public methods for exchange
        /// <summary>
        /// Produces indented XML without a declaration or namespace attributes. Envelope metadata
        /// is left out because those properties are XmlIgnore.
        /// </summary>
        public string ToXml()
        {
            var oSb = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true
            };
            using ( var oWriter = XmlWriter.Create( oSb, settings ) )
            {
                _moSerializer.Serialize( oWriter, this, _moNoNamespaces );
            }

            return oSb.ToString();
        }
        #endregion public methods for exchange
    }

    /// <summary>
    /// Key name and signing time as returned by PeekEncryptedSignatureInfo, fixed at construction.
    /// </summary>
    public sealed class SignatureInfo
    {
        public SignatureInfo(
            string? psKeyName,
            DateTimeOffset? pdSignedAt )
        {
            KeyName = psKeyName;
            SignedAt = pdSignedAt;
        }

        public string? KeyName { get; }

        public DateTimeOffset? SignedAt { get; }
    }

    /// Signatur fehlt oder ist ungueltig.
    [Serializable]
    public class SignatureVerificationException : Exception
    {
        /// <summary>
        /// Thrown by ReadVerified for a missing payload or signature, a rejected signature, or a
        /// verifier error carried as the inner exception.
        /// </summary>
        public SignatureVerificationException(
            string psMessage )
            : base( psMessage )
        {
        }

        public SignatureVerificationException(
            string psMessage,
            Exception poInner )
            : base( psMessage, poInner )
        {
        }
    }
}
