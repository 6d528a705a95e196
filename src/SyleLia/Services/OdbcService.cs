using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Threading.Tasks;

namespace SyleLia.Services
{
    /// <summary>
    /// Handles ODBC communication with Access databases (for Windows/.NET MAUI).
    /// </summary>
    public class OdbcService
    {
        private string ConnectionString = "";

        public OdbcService( string connectionstring)
        {
            ConnectionString = connectionstring;
        }

        /// <summary>
        /// Reads data from an ODBC source (e.g., Access database).
        /// </summary>
        /// <param name="sql">The SQL query.</param>
        /// <param name="mdb">Path to the Access MDB file.</param>
        /// <param name="max">Optional limit on number of records.</param>
        /// <returns>List of rows represented as dictionaries.</returns>
        public async Task<List<Dictionary<string, object>>> ReadRowsAsync(string sql, string mdb, int? max)
        {
            return await Task.Run(() =>
            {
                var result = new List<Dictionary<string, object>>();

                try
                {
                    // Points the registered connection string at the given file by replacing its
                    // placeholder path; if the placeholder text is not found, the string is used
                    // unchanged.
                    using var conn = new OdbcConnection(ConnectionString.Replace("B:\\sample\\support stuff\\att2000.mdb", mdb));
                    conn.Open();

                    using var cmd = new OdbcCommand(sql, conn);
                    using var reader = cmd.ExecuteReader();

                    int count = 0;
                    while (reader.Read())
                    {
                        // A max of 0 or null means no limit. Past the limit the reader still runs
                        // to the end, counting rows but not storing them.
                        if (max is null or 0 || count < max)
                        {
                            var row = new Dictionary<string, object>();

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Duplicate column names keep only the last value.
                                row[reader.GetName(i)] = reader.GetValue(i);
                            }

                            result.Add(row);
                        }

                        count++;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[OdbcService] Read failed: {ex.Message}");
                    System.Diagnostics.Debug.WriteLine("Read failed: " + ex.ToString());
                    throw;
                }

                return result;
            });
        }
    }
}
