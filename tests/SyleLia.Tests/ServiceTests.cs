using SyleLia.Services;

namespace SyleLia.Tests
{
    public class ServiceTests : IDisposable
    {
        private const string PageQuery = @"
            SELECT 
                U.Badgenumber AS emp_id,
                Format(C.CHECKTIME,'yyyy-mm-dd') AS WorkDate,
                MIN(IIf(C.CHECKTYPE='I', Format(C.CHECKTIME,'hh:nn'), NULL)) AS clockin,
                MAX(IIf(C.CHECKTYPE='O', Format(C.CHECKTIME,'hh:nn'), NULL)) AS clockout
            FROM CHECKINOUT AS C
            INNER JOIN USERINFO AS U ON C.USERID=U.USERID
            WHERE C.CHECKTIME BETWEEN #2026-01-05# AND #2026-01-07 23:59:59#
            GROUP BY U.Badgenumber, Format(C.CHECKTIME,'yyyy-mm-dd')
            ORDER BY Format(C.CHECKTIME,'yyyy-mm-dd') ASC";

        private readonly Harness _harness = new Harness();

        public void Dispose()
        {
            _harness.Dispose();
        }

        [Fact]
        public async Task ReadRowsGivesFirstInAndLastOutPerBadgePerDay()
        {
            var odbc = MauiProgram.CreateMauiApp().Services.GetRequiredService<OdbcService>();
            var mdb = _harness.MakeDatabase();

            var rows = await odbc.ReadRowsAsync(PageQuery, mdb, null);
            // Values come in column order; DBNull prints as empty, which is why the row for badge
            // 101 on the 7th ends in a space.
            Assert.Equal(new[]
            {
                "101 2026-01-05 08:02 17:30", "102 2026-01-05 09:00 18:00", "101 2026-01-06 07:55 16:45",
                "102 2026-01-06 08:30 17:15", "101 2026-01-07 08:00 ", "102 2026-01-07 08:45 17:05"
            }, rows.Select(row => string.Join(" ", row.Values)));
            Assert.IsType<DBNull>(rows[4]["clockout"]);
            // A limit of 0 returns all 6 rows, as null does, and a limit of 2 returns only the
            // first 2.
            Assert.Equal(6, (await odbc.ReadRowsAsync(PageQuery, mdb, 0)).Count);
            Assert.Equal(2, (await odbc.ReadRowsAsync(PageQuery, mdb, 2)).Count);
            // A missing file fails with OdbcException, and the check after it shows the file is
            // not created along the way.
            await Assert.ThrowsAsync<System.Data.Odbc.OdbcException>(() => odbc.ReadRowsAsync(PageQuery, Path.Combine(_harness.Folder, "missing.mdb"), null));
            Assert.False(File.Exists(Path.Combine(_harness.Folder, "missing.mdb")));
        }

        [Fact]
        public async Task SendClockLogsIsTrueWhenStoredAndFalseOnAnError()
        {
            _harness.StartServer("clerk@example.test", "secret");
            // The server starts first, so its address variables are set before the service is
            // resolved.
            var export = MauiProgram.CreateMauiApp().Services.GetRequiredService<ExportService>();

            Assert.True(await export.SendClockLogsAsync(new List<Dictionary<string, object>> { new Dictionary<string, object> { ["emp_id"] = "101" } }));
            Assert.Equal(new[] { "records [{\"emp_id\": \"101\"}]" }, _harness.Stored());
            // A list holding null makes the send report false instead of throwing.
            Assert.False(await export.SendClockLogsAsync(new List<Dictionary<string, object>> { null }));
        }
    }
}
