using System.Diagnostics;
using Microsoft.Data.Sqlite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyleLia.Tests
{
    /// <summary>
    /// Starts the app through the Windows-platform stand-in, as the program starts, and the
    /// attendance service stand-in; makes the sample attendance database.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("sylelia").FullName;
        private readonly List<string> _stored = new List<string>();
        private Process _server;

        public Harness()
        {
            // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the app's data
            // folder lands at Folder/SyleLia.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        public static string Repo(string path)
        {
            var folder = AppContext.BaseDirectory;
            // Climbs from the test output folder to the folder that holds SyleLia.slnx; past the
            // root, GetDirectoryName gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(folder, "SyleLia.slnx")))
                folder = Path.GetDirectoryName(folder);
            return Path.Combine(folder, path);
        }

        /// <summary>Runs the app on the given commands and returns each "show" as one section.</summary>
        public string[] RunApp(params string[] commands)
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            // quit is appended so that Run's loop ends even when the commands don't include it.
            Console.SetIn(new StringReader(string.Join("\n", commands) + "\nquit\n"));
            Console.SetOut(output);
            try
            {
                SyleLia.WindowsPlatform.Program.Main(Array.Empty<string>());
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Show prints this title line first, so Skip(1) drops the output before the first
            // show, and section i holds the i-th show plus any lines printed before the next one.
            return output.ToString().Split("== ralsaBex Exchange ==").Skip(1).ToArray();
        }

        public string MakeDatabase()
        {
            var path = Path.Combine(Folder, "att2000.mdb");
            using var connection = new SqliteConnection($"Data Source={path}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = File.ReadAllText(Repo("stubs/AccessOdbc/sample.sql"));
            command.ExecuteNonQuery();
            return path;
        }

        /// <summary>Starts the service stand-in and points the app's two addresses at it.</summary>
        public void StartServer(string username, string password)
        {
            // Port 0 lets the OS choose a free port; the last word of the server's first output
            // line is taken as its address.
            _server = Process.Start(new ProcessStartInfo("python3") { ArgumentList = { Repo("stubs/AttendanceServer/server.py"), "127.0.0.1:0", username, password }, RedirectStandardOutput = true });
            var url = _server.StandardOutput.ReadLine().Split(' ').Last();
            // Later lines are gathered in the background, under the same lock that Stored takes.
            Task.Run(() =>
            {
                string line;
                while ((line = _server.StandardOutput.ReadLine()) != null)
                {
                    lock (_stored)
                    {
                        _stored.Add(line);
                    }
                }
            });
            Environment.SetEnvironmentVariable("SYLELIA_BIOLOGS_URL", url + "/mobilescripts/insertbiologs.php");
            Environment.SetEnvironmentVariable("SYLELIA_API_URL", url);
        }

        public string[] Stored()
        {
            // The pause gives the reader time to collect lines the server printed just before.
            Thread.Sleep(200);
            lock (_stored)
            {
                return _stored.ToArray();
            }
        }

        public void Dispose()
        {
            _server?.Kill();
            _server?.WaitForExit();
        }
    }
}
