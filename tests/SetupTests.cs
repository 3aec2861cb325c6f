/*
 * Runs the built QuickBidSetup.exe under mono as a child process and checks what it prints and
 * what it leaves behind. Each test makes a temp folder inside its own per-test folder, passes it
 * as TMPDIR, and puts a chosen folder first on PATH so programs the setup starts by name are found
 * there first. The printed lines show the switches each program got, and the temp folder is then
 * checked for leftover .exe or .msi files. Dispose deletes the per-test folder after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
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

    // Starts QuickBidSetup.exe under mono as a user does, with its own temp folder and the given folder,
    // relative to tests/, first on PATH; returns its exit code.
    private static int RunSetup( string tmpDir, string pathFolder, out string[] output, [CallerFilePath] string sourcePath = "" )
    {
      ProcessStartInfo startInfo = new ProcessStartInfo( "mono", "QuickBidSetup.exe" )
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
      };
      startInfo.EnvironmentVariables[ "TMPDIR" ] = tmpDir;
      // CallerFilePath is filled in at compile time with this source file's path, so pathFolder is
      // taken relative to tests/ and not the build output folder. Since ':' is the Unix PATH
      // separator, the given folder is searched before the inherited PATH.
      startInfo.EnvironmentVariables[ "PATH" ] = Path.Combine( Path.GetDirectoryName( sourcePath ), pathFolder ) + ":" + Environment.GetEnvironmentVariable( "PATH" );
      using ( Process process = Process.Start( startInfo ) )
      {
        // Output is read to the end before WaitForExit, so a full redirected pipe can't stall the
        // child. Splitting on '\n' with RemoveEmptyEntries drops the trailing empty entry, so
        // output.Length equals the number of printed lines.
        output = process.StandardOutput.ReadToEnd().Split( new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries );
        process.WaitForExit();
        return process.ExitCode;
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
      string[] output;
      RunSetup( tmpDir, "../stubs", out output );
      Assert.Equal( "vcredist /q /norestart", output[ 0 ] );
      Assert.Empty( Directory.GetFiles( tmpDir, "*.exe" ) );
    }

    [Fact]
    public void PackageGoesToWindowsInstallerAfterTheRuntime()
    {
      string tmpDir = NewTempFolder( "temp folder" );
      string[] output;
      Assert.Equal( 0, RunSetup( tmpDir, "../stubs", out output ) );
      Assert.Equal( 2, output.Length );
      Assert.Equal( "vcredist /q /norestart", output[ 0 ] );
      Assert.Matches( "^MsiExec /I " + Regex.Escape( tmpDir ) + "/[0-9a-f-]{36}\\.msi$", output[ 1 ] );
      Assert.Empty( Directory.GetFiles( tmpDir, "*.msi" ) );
    }

    [Fact]
    public void SetupFailsWhenWindowsInstallerFailsOrIsMissing()
    {
      string tmpDir = NewTempFolder( "tmp" );
      string[] output;
      Assert.NotEqual( 0, RunSetup( tmpDir, "FailingInstaller", out output ) );
      // tests/ holds no MsiExec.exe, so starting Windows Installer throws.
      Assert.NotEqual( 0, RunSetup( tmpDir, ".", out output ) );
      Assert.Empty( Directory.GetFiles( tmpDir ) );
    }
  }
}
