using System;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Exception raised by BcgFile when trying to open a file that is not a BCG Sequence file
  /// </summary>
  public class BcgInvalidFileException : BcgException
  {
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner Exception</param>
    public BcgInvalidFileException( string message, Exception innerException ) : base( message, innerException ) { }

    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    public BcgInvalidFileException( string message ) : base( message ) { }
  }
}
