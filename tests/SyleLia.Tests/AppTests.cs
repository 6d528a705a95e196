using Microsoft.Data.Sqlite;

namespace SyleLia.Tests
{
    public class AppTests : IDisposable
    {
        private readonly Harness _harness = new Harness();

        public void Dispose()
        {
            _harness.Dispose();
        }

        [Fact]
        public void SetupShowsTheCardAndSavedSettingsLoadAtTheNextStart()
        {
            // The three show commands give shows[0] before Setup, shows[1] with the settings card
            // open and shows[2] after Close; Save Settings is clicked once before the password is
            // set and once after.
            var shows = _harness.RunApp("show", "click Setup", "show",
                "set TextMDB /data/att2000.mdb", "set TextEmail clerk@example.test", "click Save Settings", "set TextPassword first",
                "click Save Settings", "click Close", "show");
            Assert.Contains("Label ResultLabel: Ready", shows[0]);
            Assert.DoesNotContain("SETTINGS", shows[0]);
            Assert.Contains("Label: SETTINGS", shows[1]);
            Assert.DoesNotContain("Unhandled", shows[1]);
            Assert.DoesNotContain("SETTINGS", shows[2]);

            // This second run uses the same folder, so the values in its shows[0] can only come
            // from what the first run saved.
            shows = _harness.RunApp("click Setup", "show", "set TextPassword second", "click Save Settings");
            Assert.Contains("Entry TextMDB: /data/att2000.mdb", shows[0]);
            Assert.Contains("Entry TextEmail: clerk@example.test", shows[0]);
            Assert.Contains("Entry TextPassword: first", shows[0]);

            using var connection = new SqliteConnection($"Data Source={Path.Combine(_harness.Folder, "SyleLia", "syleliadb.db")}");
            connection.Open();
            using var command = connection.CreateCommand();
            // SQLite's || joins the count and the largest password into one string, so one scalar
            // checks both: three saves over two runs leave one row, which holds the last password.
            command.CommandText = "SELECT COUNT(*) || ' ' || MAX(userpassword) FROM settings";
            Assert.Equal("1 second", command.ExecuteScalar());
        }

        [Fact]
        public void PickerTakesAccessFilesOnly()
        {
            var text = Path.Combine(_harness.Folder, "notes.txt");
            var access = Path.Combine(_harness.Folder, "att2000.mdb");
            File.WriteAllText(text, "");
            File.WriteAllText(access, "");
            // Run hands the line after each click ↵ to the waiting picker: first a .txt path, then
            // an empty line that cancels, then the .mdb path; the trailing \n in the checks means
            // the first two only match an empty field.
            var shows = _harness.RunApp("click Setup", "click ↵", text, "show", "click ↵", "", "show", "click ↵", access, "show");
            Assert.Contains("Entry TextMDB: \n", shows[0]);
            Assert.Contains("Entry TextMDB: \n", shows[1]);
            Assert.Contains($"Entry TextMDB: {access}\n", shows[2]);
        }

        /// <summary>
        /// Each upload test starts from a fresh sample database and these settings, then adds its
        /// own commands, which run before the quit that RunApp appends.
        /// </summary>
        private string[] SaveSettingsAndUpload(string password, string start, string end, params string[] then)
        {
            return _harness.RunApp(new[] { "click Setup", $"set TextMDB {_harness.MakeDatabase()}", "set TextEmail clerk@example.test",
                $"set TextPassword {password}", "click Save Settings", "click Close", $"set StartDate {start}", $"set EndDate {end}",
                "click Upload Attendance" }.Concat(then).ToArray());
        }

        [Fact]
        public void UploadPostsOneRowPerBadgePerDayWithTheSavedAccount()
        {
            _harness.StartServer("clerk@example.test", "secret");
            // Days 5 to 8 give 6 rows, as 2 badges have punches on 3 of the days; wait 15 gives
            // the upload time to finish before show.
            var shows = SaveSettingsAndUpload("secret", "2026-01-05", "2026-01-08", "wait 15", "show");
            Assert.Contains("Label ResultLabel: ✅ Upload complete. 6 of 6 records processed.", shows[0]);
            Assert.Contains("ProgressBar UploadProgressBar: 1\n", shows[0]);
            var stored = _harness.Stored();
            Assert.Equal(6, stored.Length);
            Assert.Contains(stored, row => row.Contains("\"clockin\": \"08:02\", \"clockout\": \"17:30\", \"emp_id\": \"101\"") && row.Contains("\"tdate\": \"2026-01-05\""));
            // Badge 101 has no out punch on the 7th, and the app sends 00:00:00 in its place.
            Assert.Contains(stored, row => row.Contains("\"clockin\": \"08:00\", \"clockout\": \"00:00:00\", \"emp_id\": \"101\"") && row.Contains("\"tdate\": \"2026-01-07\""));
            Assert.All(stored, row => Assert.Contains("\"username\": \"clerk@example.test\", \"userpass\": \"secret\"", row));
        }

        [Fact]
        public void UploadReportsAnEmptyRangeAndFailedRows()
        {
            _harness.StartServer("clerk@example.test", "secret");
            // The wrong password makes the server refuse every row. The 2025 range has no punches.
            // The single day 2026-01-06 has 2 rows: after the short wait the screen shows the
            // failure, and after the longer wait it shows 2 of 2 processed, so failed rows still
            // count.
            var shows = SaveSettingsAndUpload("wrong", "2025-01-01", "2025-01-02", "wait 2", "show",
                "set StartDate 2026-01-06", "set EndDate 2026-01-06", "click Upload Attendance", "wait 1.5", "show", "wait 4", "show");
            Assert.Contains("Label ResultLabel: No records found.", shows[0]);
            Assert.Contains("Label ResultLabel: ❌ Failed: 101 on 2026-01-06 — Unauthorized", shows[1]);
            Assert.Contains("Label ResultLabel: ✅ Upload complete. 2 of 2 records processed.", shows[2]);
            Assert.Empty(_harness.Stored());
        }
    }
}
