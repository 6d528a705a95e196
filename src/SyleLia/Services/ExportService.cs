/*
 * Posts collected rows as JSON to an upload API and reports the outcome as a bool. Also supplies
 * the file picker's per-platform filter for Access databases. The request body is an object whose
 * records property holds the list of row dictionaries, and the path is resolved against a base
 * address fixed when the service is constructed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SyleLia.Services
{
    /// <summary>
    /// Handles exporting ODBC data to the upload API.
    /// </summary>
    public class ExportService
    {
        private readonly HttpClient _client;

        public ExportService()
        {
            // SYLELIA_API_URL overrides the base address. It is read only once, so a later change
            // to the variable needs a new instance.
            _client = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("SYLELIA_API_URL") ?? "https://webapps.attendance.example")
            };
        }

        /// <summary>
        /// Sends clock logs to the upload API endpoint.
        /// </summary>
        /// <param name="logs">Clock log entries.</param>
        /// <returns>True if export was successful; otherwise, false.</returns>
        public async Task<bool> SendClockLogsAsync(List<Dictionary<string, object>> logs)
        {
            try
            {
                var response = await _client
                    .PostAsJsonAsync("/api/upload-logs", new
                    {
                        records = logs
                    });

                // A non-success status throws here and becomes false below, the same as a network
                // failure.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Upload failed: " + ex.ToString());
                return false;
            }
        }
    }
}

namespace SyleLia.Helpers
{
    public static class MyFileTypes
    {
        /// <summary>
        /// Builds a new filter on every access. The Android and Apple lists end in broad types, so
        /// callers still check the extension.
        /// </summary>
        public static FilePickerFileType AccessDb => new FilePickerFileType(
            new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, new[] { "application/vnd.ms-access", "*/*" } },
                { DevicePlatform.iOS, new[] { "com.microsoft.access.mdb", "public.data" } },
                { DevicePlatform.WinUI, new[] { ".mdb", ".accdb" } },
                { DevicePlatform.MacCatalyst, new[] { "com.microsoft.access.mdb", "public.data" } }
            });
    }
}
