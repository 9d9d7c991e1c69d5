using System;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Exception raised by BcgFile
  /// </summary>
  public class BcgNotSignedException : BcgException
  {
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner Exception</param>
    public BcgNotSignedException( string message, Exception innerException ) : base( message, innerException ) { }

    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    public BcgNotSignedException( string message ) : base( message ) { }
  }
}
