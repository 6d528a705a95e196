/*
 * Runs a page that pulls per-day clock-in and clock-out times from an Access database over ODBC
 * and posts each day, one request at a time, as a form to an HTTP endpoint. Connection details and
 * credentials live in a local SQLite table, and the page only reads or writes its row with
 * settings_id 1. The constructor makes sure the table exists and copies that row into the entry
 * boxes, and the save button writes the boxes back. Export and save both read the entry boxes at
 * the moment they run, so edits take effect before they are saved.
 */
using SyleLia.Helpers;
using SyleLia.Services;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyleLia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Both services come from the app's container at construction; MauiProgram registers them
        /// as singletons, so each resolve returns the same instance.
        /// </summary>
        private readonly OdbcService _odbc;
        private readonly ExportService _export;
        /// <summary>
        /// Snapshot of the row last read by LoadSettings; after that, nothing else in this page
        /// reads these fields.
        /// </summary>
        public string uemail = "", upass = "", mdbloc = "";
        public MainPage()
        {
            InitializeComponent();
            _odbc = IPlatformApplication.Current.Services.GetRequiredService<OdbcService>();
            _export = IPlatformApplication.Current.Services.GetRequiredService<ExportService>();

            // The table must exist before LoadSettings reads from it; if it is missing that read
            // throws and is only logged.
            CreateSqliteTables();
            LoadSettings();
        }

        /// <summary>
        /// An async void event handler: the outer try keeps any exception, including one from the
        /// ODBC read, from escaping to the UI thread and turns it into label text.
        /// </summary>
        private async void OnExportClicked(object sender, EventArgs e)
        {
            try
            {
                ResultLabel.Text = "Reading from ODBC...";

                var start = StartDate.Date?.ToString("yyyy-MM-dd");
                // The end bound is the last second of the end date, so BETWEEN takes in that whole day.
                var end = EndDate.Date?.ToString("yyyy-MM-dd '23:59:59'");

                // Groups check records by badge number and calendar day. IIf yields NULL for the
                // other check type and MIN and MAX skip NULLs, so clockin is the earliest 'I' time
                // and clockout the latest 'O' time that day; a day with only 'I' records gets a
                // NULL clockout. The dates sit between # marks, Access's date literal syntax, and
                // 'hh:nn' is hours:minutes in Access formatting.
                var sql = $@"
            SELECT 
                U.Badgenumber AS emp_id,
                Format(C.CHECKTIME,'yyyy-mm-dd') AS WorkDate,
                MIN(IIf(C.CHECKTYPE='I', Format(C.CHECKTIME,'hh:nn'), NULL)) AS clockin,
                MAX(IIf(C.CHECKTYPE='O', Format(C.CHECKTIME,'hh:nn'), NULL)) AS clockout
            FROM CHECKINOUT AS C
            INNER JOIN USERINFO AS U ON C.USERID=U.USERID
            WHERE C.CHECKTIME BETWEEN #{start}# AND #{end}#
            GROUP BY U.Badgenumber, Format(C.CHECKTIME,'yyyy-mm-dd')
            ORDER BY Format(C.CHECKTIME,'yyyy-mm-dd') ASC";


                // Returns at most 1000 rows. A read failure is logged inside the service and thrown
                // on, so it shows here as "Error: ...".
                var rows = await _odbc.ReadRowsAsync(sql, TextMDB.Text, 1000);

                // An empty result ends the handler here, before the upload button is disabled or
                // any client is created.
                if (rows.Count == 0)
                {
                    ResultLabel.Text = "No records found.";
                    return;
                }

                ResultLabel.Text = $"Read {rows.Count} rows. Uploading...";

                int count = 0;
                int total = rows.Count;
                // The SYLELIA_BIOLOGS_URL environment variable overrides the endpoint; when it is
                // unset, the built-in address is used.
                string baseUrl = Environment.GetEnvironmentVariable("SYLELIA_BIOLOGS_URL") ?? "https://attendance.example/mobilescripts/insertbiologs.php";
                // A single client serves every row and is disposed when the handler returns.
                using var client = new HttpClient();

                BtnUpload.IsEnabled = false; // disable button during upload

                foreach (var row in rows)
                {
                    // A missing key and a null value both become an empty string.
                    string empid = row.ContainsKey("emp_id") ? row["emp_id"]?.ToString() ?? "" : "";
                    string tdate = row.ContainsKey("WorkDate") ? row["WorkDate"]?.ToString() ?? "" : ""; // yyyy-mm-dd
                    // A NULL column comes back as DBNull and is sent as "00:00:00", like a missing one.
                    string clockin = row.ContainsKey("clockin") && row["clockin"] is not DBNull ? row["clockin"]?.ToString() ?? "00:00:00" : "00:00:00";
                    string clockout = row.ContainsKey("clockout") && row["clockout"] is not DBNull ? row["clockout"]?.ToString() ?? "00:00:00" : "00:00:00";
                    // Break and overtime times never come from the query; every request sends them
                    // as 00:00:00.
                    string breakout = "00:00:00";
                    string breakin = "00:00:00";
                    string otclockin = "00:00:00";
                    string otclockout = "00:00:00";

                    // Credentials are read from the entry boxes for each row, so the current text,
                    // saved or not, goes with every request.
                    var values = new Dictionary<string, string>
            {
                { "emp_id", empid },
                { "tdate", tdate },
                { "clockin", clockin },
                { "clockout", clockout },
                { "otclockin", otclockin },
                { "otclockout", otclockout },
                { "username", TextEmail.Text },
                { "userpass", TextPassword.Text },
                { "breakout", breakout },
                { "breakin", breakin }
            };

                    // Errors are handled per row: a failed or thrown request only sets the label,
                    // and the loop moves on to the next row.
                    try
                    {
                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync(baseUrl, content);
                        var result = await response.Content.ReadAsStringAsync();

                        // The label is overwritten for every row, so only the latest outcome stays
                        // visible until the final summary replaces it.
                        if (response.IsSuccessStatusCode)
                            ResultLabel.Text = $"✔ Uploaded: {empid} on {tdate}";
                        else
                            ResultLabel.Text = $"❌ Failed: {empid} on {tdate} — {response.StatusCode}\n{result}";
                    }
                    catch (Exception ex)
                    {
                        ResultLabel.Text = $"⚠ Error: {empid} on {tdate} — {ex.Message}";
                    }

                    // count grows for every row, failed or not, so it measures progress rather
                    // than successful uploads.
                    count++;
                    // For example, after the 3rd of 12 rows the bar is at 3 / 12 = 0.25. The
                    // double cast avoids integer division, which would give 0.
                    UploadProgressBar.Progress = (double)count / total;

                    // A fixed two-second pause follows every row, so 100 rows take at least 200
                    // seconds on top of the request times.
                    await Task.Delay(2000);
                }

                BtnUpload.IsEnabled = true;
                // Every row increments count, so count equals total at this point.
                ResultLabel.Text = $"✅ Upload complete. {count} of {total} records processed.";
            }
            catch (Exception ex)
            {
                // Read failures, and anything else thrown outside the per-row try, end up here as
                // a single message.
                ResultLabel.Text = "Error: " + ex.Message;
            }
        }





        //SQLITE 
        public static void CreateSqliteTables()
        {
            // Creates the settings table in syleliadb.db under the app data directory. IF NOT
            // EXISTS makes repeat calls harmless, and SQLite creates the file on first open.
            try
            {
                string dbpath = Path.Combine(FileSystem.AppDataDirectory, "syleliadb.db");
                var connstring = $"Data Source={dbpath}";
                using (var connection = new SqliteConnection(connstring))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // settings_id is the integer primary key, so at most one row can have id
                        // 1, the only row the rest of the page reads or writes.
                        command.CommandText = @"
                CREATE TABLE IF NOT EXISTS settings (
                    settings_id INTEGER PRIMARY KEY,
                    mdb_location TEXT,
                    useremail TEXT,
                    userpassword TEXT
                );";

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so construction continues and the page
                // still loads.
                Console.WriteLine("SQLite error: " + ex.Message);
            }
        }



        /// <summary>
        /// Copies row 1 into the public fields and then into the entry boxes. When the row does not
        /// exist yet, nothing changes and the boxes keep their defaults.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                string dbpath = Path.Combine(FileSystem.AppDataDirectory, "syleliadb.db");
                var connstring = $"Data Source={dbpath}";

                using (var connection = new SqliteConnection(connstring))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT mdb_location, useremail, userpassword FROM settings WHERE settings_id = 1";

                        using (var reader = command.ExecuteReader())
                        {
                            // Only one read is needed, because the WHERE clause on the primary key
                            // allows at most one row.
                            if (reader.Read())
                            {
                                uemail = reader.GetString(reader.GetOrdinal("useremail"));
                                upass = reader.GetString(reader.GetOrdinal("userpassword"));
                                mdbloc = reader.GetString(reader.GetOrdinal("mdb_location"));

                                TextEmail.Text = uemail;
                                TextPassword.Text = upass;
                                TextMDB.Text = mdbloc;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SQLite error: " + ex.Message);
            }
        }


        /// <summary>
        /// Shows the settings card and raises its ZIndex so it draws above the other page content.
        /// </summary>
        private void BtnSetup_Clicked(object sender, EventArgs e)
        {
            cardSettings.ZIndex = 999;
            cardSettings.IsVisible = true;

        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            cardSettings.ZIndex = 999;
            cardSettings.IsVisible = false;
        }

      

        //SQLITE

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Saves the entry boxes as row 1: it first checks whether that row exists, then runs
            // UPDATE or INSERT on a fresh connection. No exception is caught in this handler, so a
            // failure such as a missing table ends it without an alert.
            string dbpath = Path.Combine(FileSystem.AppDataDirectory, "syleliadb.db");
            var connstring = $"Data Source={dbpath}";

            int? existingId = null;

            using (var connection = new SqliteConnection(connstring))
            {
                connection.Open();

                //  Enable WAL mode to allow concurrent reads/writes
                using (var pragma = connection.CreateCommand())
                {
                    // The WAL journal mode is stored in the database file, so once set it also
                    // applies to later connections opened by this and the other methods.
                    pragma.CommandText = "PRAGMA journal_mode = WAL;";
                    pragma.ExecuteNonQuery();
                }

                // Check if settings_id = 1 exists using a quick SELECT
                using (var checkCmd = connection.CreateCommand())
                {
                    // Only whether a row comes back matters: if one does, row 1 exists and is
                    // updated rather than inserted.
                    checkCmd.CommandText = "SELECT settings_id FROM settings WHERE settings_id = 1";
                    using (var reader = checkCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            existingId = reader.GetInt32(0);
                        }
                    }
                }
            }

            if (existingId != null)
            {
                // Update existing record
                using (var connection = new SqliteConnection(connstring))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"UPDATE settings 
                                  SET mdb_location = @mdb_location, 
                                      useremail = @useremail, 
                                      userpassword = @userpassword 
                                  WHERE settings_id = 1";

                        // Values are bound as parameters, so quotes or other SQL characters in a
                        // path or password are stored as text rather than parsed.
                        command.Parameters.AddWithValue("@mdb_location", TextMDB.Text);
                        command.Parameters.AddWithValue("@useremail", TextEmail.Text);
                        command.Parameters.AddWithValue("@userpassword", TextPassword.Text);

                        command.ExecuteNonQuery();

                        // DisplayAlert is not awaited because the handler is synchronous; the
                        // alert opens while the method returns.
                        DisplayAlert("Success", "Settings updated!", "OK");
                        
                    }
                }
            }
            else
            {
                // Insert new record
                using (var connection = new SqliteConnection(connstring))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // The id is fixed at 1 so that the next save finds this row and updates it
                        // instead of inserting again.
                        command.CommandText = @"INSERT INTO settings 
                                  (settings_id, mdb_location, useremail, userpassword) 
                                  VALUES (1, @mdb_location, @useremail, @userpassword)";

                        command.Parameters.AddWithValue("@mdb_location", TextMDB.Text);
                        command.Parameters.AddWithValue("@useremail", TextEmail.Text);
                        command.Parameters.AddWithValue("@userpassword", TextPassword.Text);

                        command.ExecuteNonQuery();

                        DisplayAlert("Success", "Settings saved!", "OK");

                    }
                }
            }
        }




        /// <summary>
        /// The picker filter comes from MyFileTypes.AccessDb. Some platforms' lists include
        /// catch-all types, so the file name is checked again below.
        /// </summary>
        async void PickAccessFileButton_Clicked(object sender, EventArgs e)
        {
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Select an Access Database File",
                FileTypes = MyFileTypes.AccessDb
            });

            if (result != null)
            {
                // Matches either extension regardless of case; for example, DATA.MDB passes.
                if (result.FileName.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase) ||
                    result.FileName.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the entry box is set here. The path reaches the settings table when
                    // Save is pressed, and reaches ODBC when export passes TextMDB.Text to
                    // ReadRowsAsync.
                    TextMDB.Text = result.FullPath;

                    using var stream = await result.OpenReadAsync();
                }
                else
                {
                    await DisplayAlert("Invalid", "Please select an .mdb or .accdb file.", "OK");
                }
            }
        }


    }



}
