/*
 * Starts one SQL server process for the test fixture and runs Export.exe under mono inside script,
 * so that the program sees a terminal. Each run gets a fresh HOME folder and a registry folder. A
 * run's result is a ProgramRun holding the captured output, the exit code and HOME/PELVAVIOExport.
 * Lines reads the exported files from that folder. Dispose kills the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once for the tests (it holds UDP 1434) and runs the built
    /// program under a pseudo-terminal, with the keys typed ahead and HOME a fresh folder.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        private readonly Process server;

        public int Port { get; }

        public StandIn()
        {
            // Binding to port 0 lets the operating system choose a free loopback port. The
            // listener is stopped at once so that the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Runs from Root because the script path is relative to it.
            server = Process.Start(new ProcessStartInfo("python3", "stubs/sqlserver/sqlserver.py --port " + Port)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });

            // The stand-in prints its one line once it listens.
            if (server.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start.");
            }
        }

        public ProgramRun RunProgram(string keys, string registryPath = null)
        {
            var home = TempFolder();
            var exe = Path.Combine(AppContext.BaseDirectory, "Export.exe");
            // The script flags: -q quiet, -f flush, -e return the child's exit code, -c the
            // command to run. The typescript goes to /dev/null.
            var start = new ProcessStartInfo("script", string.Format("-qfec \"mono '{0}'\" /dev/null", exe))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["TERM"] = "xterm";
            // Mono reads the Registry from this folder. Without an argument, runs use the shipped
            // stubs/registry.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath ?? Path.Combine(Root, "stubs", "registry");

            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(keys);
                // Closing stdin after writing all keys marks the end of input.
                process.StandardInput.Close();
                // Reading starts before waiting, so a full output pipe cannot block the child
                // while WaitForExit waits.
                var output = process.StandardOutput.ReadToEndAsync();
                // The wait is 120000 ms, which is two minutes.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("The program did not end: " + output.Result);
                }
                return new ProgramRun(output.Result, process.ExitCode, Path.Combine(home, "PELVAVIOExport"));
            }
        }

        public static string TempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every folder name is new.
            var path = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static string FindRoot(string folder)
        {
            while (!Directory.Exists(Path.Combine(folder, "stubs", "sqlserver")))
            {
                // TrimEnd removes a trailing separator, so GetDirectoryName returns the parent.
                // For example, "/a/b/" becomes "/a/b" and then "/a".
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    public sealed class ProgramRun
    {
        public ProgramRun(string output, int exitCode, string outputFolder)
        {
            Output = output;
            ExitCode = exitCode;
            OutputFolder = outputFolder;
        }

        public string Output { get; }
        public int ExitCode { get; }
        public string OutputFolder { get; }

        public string[] Lines(string fileName)
        {
            // Returns the lines without their line endings. File.ReadAllLines throws if the file
            // was never written.
            return File.ReadAllLines(Path.Combine(OutputFolder, fileName));
        }
    }
}
