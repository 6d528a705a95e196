/*
 * Builds the app host: it registers the App type, two fonts, debug logging, the ODBC and export
 * services as singletons, and the HTTP client factory.
 */
using SyleLia.Services;
using Microsoft.Extensions.Logging;

namespace SyleLia
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            builder.Logging.AddDebug();

            // ReadRowsAsync swaps this exact Dbq path text for the file chosen on the page, so the
            // path here and the one in OdbcService must stay identical.
            string connectionString = "Driver={Microsoft Access Driver (*.mdb, *.accdb)};Dbq=B:\\sample\\support stuff\\att2000.mdb;";
            builder.Services.AddSingleton<OdbcService>(new OdbcService(connectionString));
            builder.Services.AddSingleton<ExportService>();
            builder.Services.AddHttpClient();

            return builder.Build();
        }
    }
}
