using System;
using System.IO;
using System.Reflection;
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Globalization;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Generic sequence manipulation and management utilities, single object per sequence file
  /// </summary>
  public partial class BcgFile
  {
    private String filename;
    private String caller;
    private byte[] callerToken;
    private ResourceManager resourceManager;

    private string cachedPythonVersion;
    private string cachedRttVersion;
    private string cachedSequenceName;

    ///<summary>
    ///Creates an object for working with a single sequence
    ///</summary>
    ///<param name="filename">Filename of a sequence file</param>
    ///<exception cref="System.IO.FileNotFoundException"/>
    public BcgFile( string filename )
    {
      if ( null == filename )
      {
        throw ( new ArgumentNullException( filename ) );
      }

      // Records the name and public key token of the assembly that called this constructor.
      Assembly callingAssembly = Assembly.GetCallingAssembly( );
      this.caller = callingAssembly.GetName( ).Name;
      this.callerToken = callingAssembly.GetName( ).GetPublicKeyToken( );

      resourceManager = new ResourceManager( "BcgUtilities.Strings", this.GetType().Assembly );

      if ( !File.Exists( filename ) )
      {
        //Either you specified a file that does not exist ...
        throw ( new System.IO.FileNotFoundException( filename ) );
      }

      this.filename = filename;

      this.cachedPythonVersion = null;
      this.cachedRttVersion = null;
      this.cachedSequenceName = null;
    }

    /// <summary>
    /// Verify the digital signature of the sequence file
    /// </summary>
    /// <returns>The signing technique the signature was checked with</returns>
    public int CheckSignature( )
    {
      int technique = 0;
      try
      {
        technique = 1;
        // If technique 1 throws for any reason, technique 2 is tried, and its exception is the one
        // the caller sees. The return value is the technique that passed.
        CheckSignature( technique );
      }
      catch(Exception)
      {
        technique = 2;
        CheckSignature( technique );
      }
      return technique;
    }

    /// <summary>
    /// Read the Python version from the sequence file
    /// </summary>
    public String GetPythonVersion( )
    {
      // Null means the file has not been read yet. One read fills all three cached values.
      if ( null == cachedPythonVersion )
        GetFileInformation( );

      return cachedPythonVersion;
    }

    /// <summary>
    /// Read the RTT version from the sequence file
    /// </summary>
    public String GetRttVersion( )
    {
      if ( null == cachedRttVersion )
        GetFileInformation( );

      return cachedRttVersion;
    }

    /// <summary>
    /// Read the Sequence Name from the sequence file
    /// </summary>
    public String GetSequenceName( )
    {
      if ( null == cachedSequenceName )
        GetFileInformation( );

      return cachedSequenceName;
    }

    /// <summary>
    /// Signs the file with a signature that can be verified to come from this application.
    /// Uses the latest signing algorithm
    /// </summary>
    public void SignFile( )
    {
      // Technique 2 is the one CheckSignature falls back to when technique 1 fails.
      this.SignFile( 2 );
    }
    private void GetFileInformation( )
    {
      ZipFile bcgfile = new ZipFile( new FileStream( filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read ) );

      try
      {
        ZipEntry zipEntry = bcgfile.GetEntry( resourceManager.GetString( "VersionFileName" ) );
        // Falls back to the older entry name. An archive with neither entry is rejected.
        if ( null == zipEntry )
        {
          //Let's try default validation
          zipEntry = bcgfile.GetEntry( resourceManager.GetString( "OldVersionFileName" ) );
          if ( null == zipEntry )
          {
            //Filename loaded is not actually a BCG file.
            throw new BcgInvalidFileException( String.Format( resourceManager.GetString( "InvalidFile" ), bcgfile.Name ) );
          }
        }

        StringReader instream = new StringReader( new StreamReader( bcgfile.GetInputStream( zipEntry ) ).ReadToEnd( ) );

        string[] separators = new string[] { resourceManager.GetString( "DataSeparator" ) };

        string strPythonVersion = resourceManager.GetString( "VersionIdentifierPython" );
        string strRttVersion = resourceManager.GetString( "VersionIdentifierRtt" );
        string strSequenceName = resourceManager.GetString( "SequenceNameIdentifier" );

        //Ensure the values are clean
        this.cachedPythonVersion = String.Empty;
        this.cachedRttVersion = String.Empty;
        this.cachedSequenceName = String.Empty;

        String inline;

        inline = instream.ReadLine( ); //Read first line
        while ( null != inline )
        {
          String[] parts = inline.Split( separators, StringSplitOptions.RemoveEmptyEntries );
          // Lines must split into exactly a key and a value. A line with no separator, an empty
          // value or a second separator is skipped.
          if ( 2 == parts.Length )
          {
            if ( strPythonVersion == parts[0] )
            {
              this.cachedPythonVersion = parts[1];
            }
            else if ( strRttVersion == parts[0] )
            {
              this.cachedRttVersion = parts[1];
            }
            else if ( strSequenceName == parts[0] )
            {
              // Only a quoted value is kept, with its quotes removed: "Seq" becomes Seq. A bare ""
              // or an unquoted value leaves the name empty.
              if ( parts[1].Length > 2 &&
                   parts[1].StartsWith( "\"" ) &&
                   parts[1].EndsWith( "\"" ) )
              {
                this.cachedSequenceName = parts[1].Substring( 1, parts[1].Length - 2 );
              }
            }
          }

          //Read next line of file
          inline = instream.ReadLine( );
        }
      }
      finally
      {
        // The archive is closed even when the version entry is missing or unreadable.
        bcgfile.Close( );
      }

    }

    /// <summary>
    /// Get the cryptographic signature out of a BCG archive
    /// </summary>
    /// <param name="bcgfile">Opened BCG archive</param>
    /// <returns>The signature bytes</returns>
    private byte[] GetSignature( ZipFile bcgfile )
    {
      if ( null == bcgfile )
      {
        throw ( new System.ArgumentNullException( "bcgfile" ) );
      }

      // An empty archive gets its own error, so it is not reported as unsigned.
      if ( 0 == bcgfile.Count )
      {
        throw ( new BcgInvalidFileException( String.Format( resourceManager.GetString( "EmptyFile" ), bcgfile.Name ) ) );
      }
      ZipEntry zipEntry = bcgfile.GetEntry( resourceManager.GetString( "SignatureFileName" ) );
      if ( null == zipEntry )
      {
        throw ( new BcgNotSignedException( String.Format( resourceManager.GetString( "FileNotSigned" ), bcgfile.Name ) ) );
      }

      StreamReader instream = new StreamReader( bcgfile.GetInputStream( zipEntry ) );

      string instring = instream.ReadToEnd( );

      // Each byte takes two hex characters, e.g. "0aff" gives { 0x0A, 0xFF }. With an odd length
      // the last character is ignored.
      byte[] sig = new byte[instring.Length / 2];

      int i = 0;
      int j = 0;
      while ( i < sig.Length )
      {
        try
        {
          sig[i] = byte.Parse( instring.Substring( j, 2 ), System.Globalization.NumberStyles.AllowHexSpecifier );
        }
        catch ( FormatException e )
        {
          throw new BcgInvalidSignatureException( String.Format( resourceManager.GetString( "InvalidSignature" ), 1 ), e );
        }
        ++i;
        j += 2;
      }

      return sig;
    }

    private Dictionary<string, string> CreateHashDictionary( ZipFile bcgfile )
    {
      if ( null == bcgfile )
      {
        throw ( new System.ArgumentNullException( "bcgfile" ) );
      }

      Dictionary<string, string> output = new Dictionary<string, string>( );  //Where to put things back into

      //Load the contents of the zip file, calculate the md5 hash for each one and then
      //add the name and hash to this dictionary to build the compare list
      foreach ( ZipEntry entry in bcgfile )
      {
        string name = entry.Name;
        // The signature entry cannot hold its own hash, so it is left out. Entries without a name
        // are also skipped.
        if ( string.IsNullOrEmpty( name ) || resourceManager.GetString( "SignatureFileName" ) == name )
          continue;

        MemoryStream buffer = new MemoryStream( );
        StreamUtils.Copy( bcgfile.GetInputStream( entry ), buffer, new byte[1024] );

        byte[] sig = null;
        try
        {
          //We have the data in the buffer, so let's get a good hash from it
          MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider( );
          sig = md5.ComputeHash( buffer.ToArray( ) );

        }
        finally
        {
          //Clean up the ram used
          buffer.Close( );
        }

        // MD5 always gives 16 bytes, so the text form is always 32 lowercase hex digits.
        if ( null != sig && sig.Length == 16 )
        {
          //Convert the hash back into a more readable string
          string hash = String.Format(
              "{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}{8:x2}{9:x2}{10:x2}{11:x2}{12:x2}{13:x2}{14:x2}{15:x2}"
              , sig[0x00]
              , sig[0x01]
              , sig[0x02]
              , sig[0x03]
              , sig[0x04]
              , sig[0x05]
              , sig[0x06]
              , sig[0x07]
              , sig[0x08]
              , sig[0x09]
              , sig[0x0a]
              , sig[0x0b]
              , sig[0x0c]
              , sig[0x0d]
              , sig[0x0e]
              , sig[0x0f] );

          //Put our md5 and name in the list of files to check later.
          output.Add( name, hash );
        }
      }

      return output;
    }

    private Dictionary<string, string> CreateHashDictionary( string signature )
    {
      if ( null == signature )
      {
        throw ( new System.ArgumentNullException( "signature" ) );
      }

      Dictionary<string, string> output = new Dictionary<string, string>( );

      string[] separators = new string[] { resourceManager.GetString( "LineTermination" ) };

      String[] lines = signature.Split( separators, StringSplitOptions.RemoveEmptyEntries );

      string[] separatorsData = new string[] { resourceManager.GetString( "SignatureDataSeparator" ) };

      int i = 0;

      // An empty signature gives an empty dictionary. The check makes sure lines[0] exists before
      // the do-while body runs.
      if ( 0 < lines.Length )
      {
        do
        {
          String[] parts = lines[i].Split( separatorsData, StringSplitOptions.RemoveEmptyEntries );
          // Lines that do not split into exactly a name and a hash are skipped. A repeated name
          // makes Add throw.
          if ( 2 == parts.Length )
          {
            output.Add( parts[0], parts[1] );
          }

          i++;
        }
        while ( i < lines.Length );
      }

      return output;
    }


  }

}
