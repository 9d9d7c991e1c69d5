/*
 * Tests BcgFile on zip archives written to a new temporary folder for each test instance; Dispose
 * deletes that folder recursively. Archive builds sequence.bcg from name and text arguments, and
 * Update changes one entry after the fact, which lets the signing tests tamper with a file once it
 * is signed. The tests cover opening, reading version information from version.ini or version.txt,
 * and signing round trips with both techniques.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities.Tests
{
  /// <summary>
  /// Tests of BcgFile, each on sequence files built in a temp folder
  /// </summary>
  public class BcgFileTests : IDisposable
  {
    /// <summary>
    /// The quotes around the sequence name are expected to be removed, as
    /// ReadsInformationFromVersionFile asserts "Brake test".
    /// </summary>
    private const string Version = "PythonVersion=3.11\nRttVersion=5.2.1\nSequenceName=\"Brake test\"\n";

    private readonly string folder = Directory.CreateTempSubdirectory( "bcg" ).FullName;

    public void Dispose( )
    {
      Directory.Delete( folder, true );
    }

    /// <summary>
    /// Writes a zip archive with the given entries, given as name and text pairs
    /// </summary>
    private string Archive( params string[] entries )
    {
      // Every call writes the same path, so a second call in one test replaces the first archive.
      string path = Path.Combine( folder, "sequence.bcg" );
      using ( ZipOutputStream zip = new ZipOutputStream( File.Create( path ) ) )
      {
        // Arguments must come in pairs: with three, i = 2 reads entries[3] and throws.
        for ( int i = 0; i < entries.Length; i += 2 )
        {
          zip.PutNextEntry( new ZipEntry( entries[i] ) );
          byte[] data = Encoding.UTF8.GetBytes( entries[i + 1] );
          zip.Write( data, 0, data.Length );
        }
      }
      return path;
    }

    /// <summary>
    /// Adds or replaces one entry of an archive
    /// </summary>
    private static void Update( string path, string name, string text )
    {
      using ( ZipFile zip = new ZipFile( path ) )
      {
        zip.BeginUpdate( );
        zip.Add( new AsciiStringDataSource( text ), name );
        zip.CommitUpdate( );
      }
    }

    [Fact]
    public void OpenRefusesNullAndMissingFiles( )
    {
      Assert.Throws<ArgumentNullException>( ( ) => new BcgFile( null ) );
      Assert.Throws<FileNotFoundException>( ( ) => new BcgFile( Path.Combine( folder, "missing.bcg" ) ) );
    }

    [Fact]
    public void ReadsInformationFromVersionFile( )
    {
      BcgFile bcg = new BcgFile( Archive( "main.py", "pass", "version.ini", Version ) );

      Assert.Equal( "3.11", bcg.GetPythonVersion( ) );
      Assert.Equal( "5.2.1", bcg.GetRttVersion( ) );
      Assert.Equal( "Brake test", bcg.GetSequenceName( ) );
    }

    [Fact]
    public void ReadsInformationFromOldVersionFile( )
    {
      BcgFile bcg = new BcgFile( Archive( "version.txt", Version ) );

      Assert.Equal( "Brake test", bcg.GetSequenceName( ) );
    }

    [Fact]
    public void ArchiveWithoutVersionFileIsInvalid( )
    {
      BcgFile bcg = new BcgFile( Archive( "main.py", "pass" ) );

      Assert.Throws<BcgInvalidFileException>( ( ) => bcg.GetPythonVersion( ) );
    }

    [Fact]
    public void SignedFileChecksWithLatestTechnique( )
    {
      BcgFile bcg = new BcgFile( Archive( "main.py", "pass", "version.ini", Version ) );

      bcg.SignFile( );

      // The test expects SignFile without an argument to use technique 2, and CheckSignature to
      // return the technique that verified.
      Assert.Equal( 2, bcg.CheckSignature( ) );
    }

    [Fact]
    public void FileSignedWithFirstTechniqueChecksWithIt( )
    {
      BcgFile bcg = new BcgFile( Archive( "main.py", "pass", "version.ini", Version ) );

      bcg.SignFile( 1 );

      // Returning 1 here requires CheckSignature to try technique 1 as well, and not to stop at a
      // failed technique 2.
      Assert.Equal( 1, bcg.CheckSignature( ) );
    }

    [Fact]
    public void UnsignedFileIsNotSigned( )
    {
      BcgFile bcg = new BcgFile( Archive( "main.py", "pass", "version.ini", Version ) );

      // A missing signature must give BcgNotSignedException, which is kept apart from
      // BcgInvalidSignatureException for a signature that fails.
      Assert.Throws<BcgNotSignedException>( ( ) => bcg.CheckSignature( ) );
    }

    [Theory]
    [InlineData( "main.py", "pass\0" )] //One byte more, a zero byte: the hash must cover the entry's data only
    [InlineData( "extra.py", "pass" )]
    public void ChangedOrAddedEntryInvalidatesSignature( string name, string text )
    {
      string path = Archive( "main.py", "pass", "version.ini", Version );
      new BcgFile( path ).SignFile( );

      // The signature entry stays in the archive, so the changed main.py or the added extra.py
      // must make the signed hashes differ from the current ones.
      Update( path, name, text );

      Assert.Throws<BcgInvalidSignatureException>( ( ) => new BcgFile( path ).CheckSignature( ) );
    }
  }
}
