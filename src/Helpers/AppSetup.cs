/*
 * Startup helpers. Initialize creates the app folders and then applies pending EF Core migrations,
 * so the schema matches the model before any query runs. CheckForUpdates fetches a JSON release
 * description and compares its version with the running assembly's version. Only when the remote
 * version is newer does it download the installer to the temp folder, start it, tell the user and
 * return true; every other outcome returns false.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore.Storage;
using SierraStep.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace SierraStep.Helpers
{
    public static class AppSetup
    {
        public static void Initialize()
        {
            AppDirectories.EnsureCreated();
            SetupDatabase();
        }

        private static void SetupDatabase()
        {
            using var db = new SierraPropDBContext();
            // Migrate creates the database if needed and applies each pending migration, such as
            // the one that adds the AutoLogin column.
            db.Database.Migrate();
        }

        private static readonly string VersionJsonUrl = "https://update-service.example/checkupdates";

        public static async Task<bool> CheckForUpdates()
        {
            // Network errors, bad JSON, a null body or an unparsable version all end in the catch
            // and return false, so an update check cannot stop startup.
            try
            {
                using var http = new HttpClient();
                var remoteJson = await http.GetStringAsync(VersionJsonUrl);

                var release = JsonSerializer.Deserialize<ReleaseInfo>(remoteJson);

                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                if (Version.Parse(release.version) > currentVersion)
                {
                    // FileMode.Create overwrites an earlier download of the same version.
                    string tempInstaller = Path.Combine(Path.GetTempPath(), $"SierraStep_Update_{release.version}.exe");

                    using (var response = await http.GetStreamAsync(release.url))
                    using (var fs = new FileStream(tempInstaller, FileMode.Create))
                    {
                        await response.CopyToAsync(fs);
                    }

                    // Shell execution lets the OS run the downloaded executable as a separate
                    // process.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = tempInstaller,
                        UseShellExecute = true
                    });

                    MessageBox.Show($"A new version of SierraStep (v{release.version}) is available and will be installed now.\n\nChangelog:\n{release.changelog}",
                                    "Update Available", MessageBoxButton.OK, MessageBoxImage.Information);

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }
    }
}
