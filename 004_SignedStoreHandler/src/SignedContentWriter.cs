/*
 * Writes a binary record stream that serves as hash input. Each field is written as its name (a
 * length-prefixed UTF-8 string), then a one-byte type tag, then the value. Separate tags mark
 * counts and the end of a record. The stream is left open for the caller, who must call Flush
 * before reading its bytes.
 */
namespace SignedStoreHandler;

internal sealed class SignedContentWriter
{
   /// <summary>
   /// These tag values are part of the output bytes, so changing any of them changes every digest
   /// taken over that output.
   /// </summary>
   const byte _mbNull = 0;
   const byte _mbString = 1;
   const byte _mbInt64 = 2;
   const byte _mbBoolean = 3;
   const byte _mbCount = 4;
   const byte _mbEnd = 5;

   readonly BinaryWriter _moWriter;

   internal SignedContentWriter(
      Stream poStream )
   {
      // The UTF-8 encoding is written without a BOM, and leaveOpen is true so the caller can still
      // read and hash the MemoryStream after writing.
      _moWriter = new BinaryWriter( poStream,
         new System.Text.UTF8Encoding( false ),
         true );
   }

   internal void Write(
      string psName,
      string? psValue )
   {
      WriteName( psName );
      if ( psValue == null )
      {
         _moWriter.Write( _mbNull );
      }
      else
      {
         _moWriter.Write( _mbString );
         _moWriter.Write( psValue );
      }
   }

   internal void Write(
      string psName,
      long piValue )
   {
      WriteName( psName );
      _moWriter.Write( _mbInt64 );
      _moWriter.Write( piValue );
   }

   internal void Write(
      string psName,
      bool pbValue )
   {
      WriteName( psName );
      _moWriter.Write( _mbBoolean );
      _moWriter.Write( pbValue );
   }

   internal void Write(
      string psName,
      DateTime? pdValue )
   {
      // A null date is written as a null string field. Any other date is written as UTC round-trip
      // text via FormatUtc, so a local time and a UTC time for the same instant produce the same
      // bytes.
      Write( psName, pdValue != null ? SignedEnvelope.FormatUtc( pdValue.Value ) : null );
   }

   internal void WriteCount(
      int piCount )
   {
      _moWriter.Write( _mbCount );
      _moWriter.Write( piCount );
   }

   internal void WriteEnd()
   {
      _moWriter.Write( _mbEnd );
   }

   internal void Flush()
   {
      _moWriter.Flush();
   }

   void WriteName(
      string psName )
   {
      if ( string.IsNullOrEmpty( psName ) )
      {
         throw new ArgumentException( "Es wurde kein Feldname angegeben.", nameof( psName ) );
      }

      _moWriter.Write( psName );
   }
}
