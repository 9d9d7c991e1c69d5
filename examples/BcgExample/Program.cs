/*
 * Opens the sequence file named by the second argument and, by the first, prints its information,
 * signs it, or verifies its signature. Exit code 2 means bad usage, 1 means an exception whose
 * message went to standard error, and 0 means success.
 */
using System;
using torneTec.RealTimeTesting.Utilities.BcgUtilities;

namespace BcgExample
{
  /// <summary>
  /// Example: BcgExample info|sign|check &lt;sequence file&gt;
  /// </summary>
  public static class Program
  {
    public static int Main( string[] args )
    {
      if ( 2 != args.Length )
      {
        Console.Error.WriteLine( "usage: BcgExample info|sign|check <sequence file>" );
        return 2;
      }

      try
      {
        // The file is opened before the command is checked, so an unknown command on a missing
        // file fails with code 1, not 2.
        BcgFile bcg = new BcgFile( args[1] );
        switch ( args[0] )
        {
          case "info":
            Console.WriteLine( "Sequence name:  " + bcg.GetSequenceName( ) );
            Console.WriteLine( "Python version: " + bcg.GetPythonVersion( ) );
            Console.WriteLine( "RTT version:    " + bcg.GetRttVersion( ) );
            break;
          case "sign":
            bcg.SignFile( );
            Console.WriteLine( "Signed " + args[1] );
            break;
          case "check":
            Console.WriteLine( "Signature verified with technique " + bcg.CheckSignature( ) );
            break;
          default:
            Console.Error.WriteLine( "unknown command: " + args[0] );
            return 2;
        }
        return 0;
      }
      catch ( Exception e )
      {
        Console.Error.WriteLine( e.Message );
        return 1;
      }
    }
  }
}
