using System;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Helper class for constructs
  /// </summary>
  /// <remarks>
  /// ZipFiles don't store a 256 bit hash signature value unless given at the container level which is not settable when creating, only editable after creation
  /// (without this we can't store a cryptographic signature directly in the zip file and verify that the data within is not manipulated)
  /// </remarks>
  public class AsciiStringDataSource : ICSharpCode.SharpZipLib.Zip.IStaticDataSource
  {
    private String source;

    /// <summary>
    /// Creates a data source with the specified text
    /// </summary>
    /// <param name="source">Text to provide</param>
    public AsciiStringDataSource( String source )
    {
      this.source = source;
    }

    /// <summary>
    /// Returns a stream with the contents of the source value converted to ASCII.
    /// </summary>
    public virtual System.IO.Stream GetSource( )
    {
      // Every call returns a new stream over the current text, so the zip library can read it more
      // than once. ASCII encoding turns characters outside 0-127 into '?', so such text is not
      // stored as given.
      return new System.IO.MemoryStream( Encoding.ASCII.GetBytes( source ) );
    }
  }
}
