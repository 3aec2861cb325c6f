/*
 * Extracts two installers embedded in the executing assembly to uniquely named temp files and runs
 * them one after the other with hidden windows. The runtime redistributable runs first with quiet,
 * no-restart switches, and the package is then passed to MsiExec with /I. The package run's exit
 * code becomes the process exit code. Each extracted file is deleted once its run ends or fails,
 * and the static error buffer collects MsiExec's stderr lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace QuickBidSetup
{
  class Program
  {
    static int Main( string[] args )
    {
      // The runtime installer is waited on before the package step starts, so the product installs
      // only after the runtime installer has exited, and not at all when it could not be run.
      if ( InstallRedist() != 0 )
        return -1;
      return InstallQuickBid();
    }

    private static int InstallRedist()
    {

      Assembly assembly = Assembly.GetExecutingAssembly();
      string resource = "QuickBidSetup.InstallFiles.vcredist.exe";
      string tmpDir = Path.GetTempPath();
      // A new GUID per run gives a name that does not clash with files already in the temp folder.
      string exePath = tmpDir + Guid.NewGuid().ToString() + ".exe";
      string commandLine = " /q /norestart";
      ProcessStartInfo processStartInfo = new ProcessStartInfo
      {
        WindowStyle = ProcessWindowStyle.Hidden,
        FileName = exePath,
        Arguments = commandLine
      };
      using ( Stream stream = assembly.GetManifestResourceStream( resource ) )
      {
        // The exception is thrown outside any try block, so it escapes Main rather than becoming
        // -1.
        if ( stream == null )
          throw new Exception( "Unable to read EXE from manifest" );

        // FileMode.Create overwrites any existing file with this name.
        using ( FileStream outStream = new FileStream( exePath, FileMode.Create, FileAccess.Write ) )
        {
          stream.CopyTo( outStream );
        }
      }

      if ( File.Exists( exePath ) )
      {
        try
        {
          Process p = Process.Start( processStartInfo );
          p.OutputDataReceived += Process_OutputDataReceived;
          p.ErrorDataReceived += Process_ErrorDataReceived;
          p.WaitForExit();

          // The redistributable's own exit code is not read, so this returns 0 once it has exited.
          return 0;
        }
        catch ( Exception )
        {
          return -1;
        }
        finally
        {
          // This runs after the return value is chosen, so the file is removed on both paths.
          File.Delete( exePath );
        }
      }

      return -1;
    }

    private static int InstallQuickBid()
    {

      Assembly assembly = Assembly.GetExecutingAssembly();
      string resource = "QuickBidSetup.InstallFiles.QBInstaller.msi";
      string tmpDir = Path.GetTempPath();
      string msiPath = tmpDir + Guid.NewGuid().ToString() + ".msi";
      using ( Stream stream = assembly.GetManifestResourceStream( resource ) )
      {
        if ( stream == null )
          throw new Exception( "Unable to read MSI from manifest" );

        using ( FileStream outStream = new FileStream( msiPath, FileMode.Create, FileAccess.Write ) )
        {
          stream.CopyTo( outStream );
        }
      }

      if ( File.Exists( msiPath ) )
      {
        try
        {
          // Quoting keeps a temp path that contains spaces as one argument.
          return RunMsiExec( "/I \"" + msiPath + "\"" );
        }
        catch ( Exception )
        {
          return -1;
        }
        finally
        {
          File.Delete( msiPath );
        }
      }

      return -1;
    }

    private static StringBuilder errors;
    private static int RunMsiExec( string command )
    {
      // Replaced on each call, so it holds only the latest run's stderr lines.
      errors = new StringBuilder();
      Process p = Process.Start( new ProcessStartInfo()
      {
        WindowStyle = ProcessWindowStyle.Hidden,
        FileName = "MsiExec.exe",
        Arguments = command,
        UseShellExecute = false,
        RedirectStandardError = true
      } );
      p.OutputDataReceived += Process_OutputDataReceived;
      p.ErrorDataReceived += Process_ErrorDataReceived;
      // ErrorDataReceived fires only after asynchronous reading starts, and stderr can be
      // redirected only because UseShellExecute is false.
      p.BeginErrorReadLine();
      p.WaitForExit();
      return p.ExitCode;
    }

    private static void Process_ErrorDataReceived( object sender, DataReceivedEventArgs args )
    {
      // Data is null when the stream closes, and AppendLine then adds only a line break.
      errors.AppendLine( args.Data );
    }

    private static void Process_OutputDataReceived( object sender, DataReceivedEventArgs args )
    {
    }
  }
}
