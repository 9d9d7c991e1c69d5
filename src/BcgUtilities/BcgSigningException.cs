using System;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Exception raised by BcgFile when Signing a file
  /// </summary>
  public class BcgSigningException : BcgException
  {
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner Exception</param>
    public BcgSigningException( string message, Exception innerException ) : base( message, innerException ) { }

    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    public BcgSigningException( string message ) : base( message ) { }
  }
}
