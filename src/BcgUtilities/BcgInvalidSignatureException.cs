using System;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Exception raised by BcgFile when signature fails verification
  /// </summary>
  public class BcgInvalidSignatureException : BcgException
  {
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner Exception</param>
    public BcgInvalidSignatureException( string message, Exception innerException ) : base( message, innerException ) { }

    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    public BcgInvalidSignatureException( string message ) : base( message ) { }
  }
}
