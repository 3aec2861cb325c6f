// Plain stand-in for Microsoft's Visual C++ runtime installer (vcredist.exe), which can't be had
// here: it installs nothing, and prints its name and the switches it was started with.
using System;

class Program
{
  static void Main( string[] args )
  {
    Console.WriteLine( "vcredist " + string.Join( " ", args ) );
  }
}
