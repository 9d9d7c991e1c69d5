using System;

namespace torneTec.RealTimeTesting.Utilities.BcgUtilities
{
  /// <summary>
  /// Exception raised by BcgFile
  /// </summary>
  public class BcgException : Exception
  {
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner Exception</param>
    public BcgException( string message, Exception innerException ) : base( message, innerException ) { }
    /// <summary>
    /// Exception raised by BcgFile
    /// </summary>
    /// <param name="message">Message</param>
    public BcgException( string message ) : base( message ) { }
  }
}
