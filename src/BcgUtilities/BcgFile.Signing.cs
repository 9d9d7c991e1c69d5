using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  public partial class BcgFile
  {
    /// <summary>
    /// Signs the file with a signature that can be verified to come from this application
    /// </summary>
    /// <param name="technique">Signing technique: 1 (Triple DES) or 2 (AES, 256 bit key)</param>
    /// <exception cref="BcgSigningException"/>
    public void SignFile( int technique )
    {
      // Every failure, including an unknown technique from Transform, is rethrown as
      // BcgSigningException with the original as inner exception.
      try
      {
        ZipFile bcgfile = new ZipFile( filename );
        try
        {
          List<string> lines = new List<string>( );
          foreach ( KeyValuePair<string, string> hash in CreateHashDictionary( bcgfile ) )
          {
            // The separator and line termination must match what CreateHashDictionary parses when
            // the signature is checked.
            lines.Add( hash.Key + resourceManager.GetString( "SignatureDataSeparator" ) + hash.Value );
          }

          byte[] data = Encoding.UTF8.GetBytes( String.Join( resourceManager.GetString( "LineTermination" ), lines ) );
          // The signature is the encrypted hash list itself, so checking decrypts it rather than
          // comparing a digest.
          byte[] sig = Transform( technique, data, true );

          bcgfile.BeginUpdate( );
          // The signature is stored as hex text in its own entry of the archive.
          bcgfile.Add( new AsciiStringDataSource( Convert.ToHexString( sig ) ), resourceManager.GetString( "SignatureFileName" ) );
          bcgfile.CommitUpdate( );
        }
        finally
        {
          bcgfile.Close( );
        }
      }
      catch ( Exception e )
      {
        throw new BcgSigningException( String.Format( resourceManager.GetString( "SigningFailed" ), filename, e.Message ), e );
      }
    }

    /// <summary>
    /// Verify the digital signature of the sequence file with one signing technique
    /// </summary>
    /// <param name="technique">Signing technique the file is expected to be signed with</param>
    /// <exception cref="BcgNotSignedException"/>
    /// <exception cref="BcgInvalidSignatureException"/>
    private void CheckSignature( int technique )
    {
      // The file is opened read-only and shares reads, so checking never writes to it.
      ZipFile bcgfile = new ZipFile( new FileStream( filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read ) );

      try
      {
        byte[] sig = GetSignature( bcgfile );

        Dictionary<string, string> signedHashes;
        try
        {
          signedHashes = CreateHashDictionary( Encoding.UTF8.GetString( Transform( technique, sig, false ) ) );
        }
        catch ( Exception e )
        {
          //Wrong key or damaged signature
          throw new BcgInvalidSignatureException( String.Format( resourceManager.GetString( "InvalidSignature" ), technique ), e );
        }

        Dictionary<string, string> currentHashes = CreateHashDictionary( bcgfile );
        // Equal counts, plus every current entry matching its signed hash, mean no entry was
        // added, removed or changed.
        bool same = signedHashes.Count == currentHashes.Count;
        foreach ( KeyValuePair<string, string> hash in currentHashes )
        {
          string signedHash;
          // Once same is false, && skips the lookup, so one mismatch decides the result.
          same = same && signedHashes.TryGetValue( hash.Key, out signedHash ) && signedHash == hash.Value;
        }

        if ( !same )
        {
          throw new BcgInvalidSignatureException( String.Format( resourceManager.GetString( "InvalidSignature" ), technique ) );
        }
      }
      finally
      {
        bcgfile.Close( );
      }
    }

    /// <summary>
    /// Encrypts or decrypts signature data with the key of the calling application
    /// </summary>
    /// <param name="technique">Signing technique choosing the cipher</param>
    /// <param name="data">Data to transform</param>
    /// <param name="encrypt">True to encrypt, false to decrypt</param>
    private byte[] Transform( int technique, byte[] data, bool encrypt )
    {
      SymmetricAlgorithm cipher;
      switch ( technique )
      {
        case 1:
          cipher = TripleDES.Create( );
          break;
        case 2:
          cipher = Aes.Create( );
          // This is set before keyLength is read below, so AES gets a 32 byte key.
          cipher.KeySize = 256;
          break;
        default:
          throw new ArgumentOutOfRangeException( "technique" );
      }

      using ( cipher )
      {
        //Key and IV come from the calling application's name and public key token
        int keyLength = cipher.KeySize / 8;
        // One PBKDF2 output is split into key, then IV. Triple DES takes 24 + 8 = 32 bytes and AES
        // takes 32 + 16 = 48. The same caller always yields the same key and IV, so signing and
        // checking agree.
        byte[] secret = Rfc2898DeriveBytes.Pbkdf2( Encoding.UTF8.GetBytes( caller ), callerToken, 10000, HashAlgorithmName.SHA256, keyLength + cipher.BlockSize / 8 );
        cipher.Key = secret[..keyLength];
        cipher.IV = secret[keyLength..];

        ICryptoTransform transform = encrypt ? cipher.CreateEncryptor( ) : cipher.CreateDecryptor( );
        // With the default PKCS7 padding, decrypting with the wrong technique or key usually
        // throws here.
        return transform.TransformFinalBlock( data, 0, data.Length );
      }
    }
  }
}
