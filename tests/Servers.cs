/*
 * Test fixture and helpers that run the built programs as child processes. The constructor starts
 * a dotnet program from stubs/SqlServer with a database file in a fresh temporary folder, then
 * starts the web service under mono. Each start blocks until that process prints "listening".
 * Output is collected through locked StringBuilders, and Dispose kills both processes. The static
 * helpers locate binaries under the repository root, run a mono program to completion with given
 * input, and create temporary folders of files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ResourceLoadBalancer.Tests
{
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }

    /// <summary>
    /// Starts the SQL Server stand-in on a new database and the service, as the README starts them.
    /// </summary>
    public class Servers : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The name of the base directory's parent folder, used as the configuration segment that
        /// Program places before the framework folder.
        /// </summary>
        public static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;

        private readonly Process sqlServer;
        private readonly Process service;
        private readonly StringBuilder serviceOutput = new StringBuilder();

        public Servers()
        {
            string database = Path.Combine(Folder(), "ResourceLoadBalancer.db");
            // The database lives in a new empty folder, so each fixture run starts on a fresh
            // database.
            sqlServer = Start("dotnet", Program("stubs/SqlServer", "net10.0", "SqlServer.dll") + " 14330 " + database, new StringBuilder());
            // Starts only after the database process has reported ready, because Start blocks
            // until then.
            service = Start("mono", Program("ResourceLoadBalancer.WebServices", "net48", "ResourceLoadBalancer.WebServices.exe"), serviceOutput);
        }

        public string ServiceOutput
        {
            // Takes the same lock as the output handler, so reading never races with appends from
            // the reader threads.
            get { lock (serviceOutput) return serviceOutput.ToString(); }
        }

        public void Dispose()
        {
            service.Kill();
            sqlServer.Kill();
        }

        public static string Program(string folder, string framework, string file)
        {
            // Program("stubs/SqlServer", "net10.0", "SqlServer.dll") gives
            // Root/stubs/SqlServer/bin/<Configuration>/net10.0/SqlServer.dll.
            return Path.Combine(Root, folder, "bin", Configuration, framework, file);
        }

        /// <summary>
        /// Runs a program to its end with the given standard input; returns what it printed.
        /// </summary>
        public static string Run(string file, string arguments, string input = "")
        {
            StringBuilder output = new StringBuilder();
            // A null ready string skips the startup wait and redirects standard input.
            using (Process process = Start("mono", file + " " + arguments, output, null))
            {
                process.StandardInput.Write(input);
                // Closing input signals end of stream, so a program that reads all of its input
                // can finish.
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(180000), "timed out: " + arguments);
                // The untimed wait also lets the asynchronous output readers drain, so the
                // returned text is complete.
                process.WaitForExit();
                return output.ToString();
            }
        }

        /// <summary>
        /// A new folder holding the given files, each given as a path and its content.
        /// </summary>
        public static string Folder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "rlb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Arguments alternate between path and content. Folder("a/b.txt", "x") writes a/b.txt
            // containing x.
            for (int i = 0; i < files.Length; i += 2)
            {
                string path = Path.Combine(folder, files[i]);
                // Creates any subfolders that the relative path names.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            return folder;
        }

        private static Process Start(string file, string arguments, StringBuilder output, string ready = "listening")
        {
            ManualResetEvent started = new ManualResetEvent(false);
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo(file, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = ready == null,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                },
            };
            DataReceivedEventHandler received = (sender, e) =>
            {
                // e.Data is null at end of stream, which appends an empty line.
                lock (output) output.AppendLine(e.Data);
                // A line on either standard output or standard error that contains the ready text
                // signals the start.
                if (e.Data != null && ready != null && e.Data.Contains(ready)) started.Set();
            };
            process.OutputDataReceived += received;
            process.ErrorDataReceived += received;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(ready == null || started.WaitOne(60000), file + " did not start: " + output);
            return process;
        }

        private static string FindRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks upward from the test binaries until a folder holds the solution file.
            while (!File.Exists(Path.Combine(folder.FullName, "ResourceLoadBalancer.slnx")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }
}
