using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace QuickBidSetup.Tests
{
  public class SetupTests : IDisposable
  {
    // Each test gets its own folder for the temp folders it makes, deleted when the test ends.
    private readonly string testFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );

    public void Dispose()
    {
      Directory.Delete( testFolder, true );
    }

    // Starts QuickBidSetup.exe under mono as a user does, with its own temp folder and the stubs on PATH.
    private static string[] RunSetup( string tmpDir, [CallerFilePath] string sourcePath = "" )
    {
      ProcessStartInfo startInfo = new ProcessStartInfo( "mono", "QuickBidSetup.exe" )
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
      };
      startInfo.EnvironmentVariables[ "TMPDIR" ] = tmpDir;
      startInfo.EnvironmentVariables[ "PATH" ] = Path.Combine( Path.GetDirectoryName( sourcePath ), "..", "stubs" ) + ":" + Environment.GetEnvironmentVariable( "PATH" );
      using ( Process process = Process.Start( startInfo ) )
      {
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Split( new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries );
      }
    }

    private string NewTempFolder( string name )
    {
      return Directory.CreateDirectory( Path.Combine( testFolder, name ) ).FullName;
    }

    [Fact]
    public void RuntimeInstallerRunsQuietlyAndIsDeleted()
    {
      string tmpDir = NewTempFolder( "tmp" );
      Assert.Equal( "vcredist /q /norestart", RunSetup( tmpDir )[ 0 ] );
      Assert.Empty( Directory.GetFiles( tmpDir, "*.exe" ) );
    }

    [Fact]
    public void PackageGoesToWindowsInstallerAfterTheRuntime()
    {
      string tmpDir = NewTempFolder( "temp folder" );
      string[] output = RunSetup( tmpDir );
      string msiPath = Assert.Single( Directory.GetFiles( tmpDir, "*.msi" ) );
      Assert.Equal( new[] { "vcredist /q /norestart", "MsiExec /I " + msiPath }, output );
    }
  }
}
