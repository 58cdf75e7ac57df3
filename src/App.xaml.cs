/*
 * Opens or creates the app's SQLite database in the local app-data folder, makes sure both tables
 * exist, seeds the recognition-language list when that table is empty, and adds the settings row
 * keyed 10001 when it is missing, choosing the device's language for it. The connection is kept in
 * the static field for the rest of the app. MainPage is built only after the seeding, so by then
 * the tables and the settings row already exist.
 */
using System;
using System.Globalization;
using System.IO;
using SQLite;
using Xamarin.Forms;
using speaktome.Model;

namespace speaktome
{
    public partial class App : Application
    {
        /// <summary>
        /// One connection per process, replaced by each new App; a second App opens the same file,
        /// so a caller starting again must close the previous connection first, as the tests do.
        /// </summary>
        public static SQLiteConnection db;

        public App()
        {
            InitializeComponent();

            //Base de datos
            db = new SQLiteConnection(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "speaktome.db3"));
            // CreateTable leaves an existing table and its rows in place, so later starts keep the
            // saved settings and the seeded languages.
            db.CreateTable<App_Settings>();
            db.CreateTable<Languages>();

            // Recognition languages of the speech service; for_default marks the variant a device
            // in that language starts with.
            if (db.Table<Languages>().Count() == 0)
            {
                // Runs only on an empty table, so a restart does not add the ten rows a second
                // time.
                db.InsertAll(new[]
                {
                    new Languages { language = "en-US", two_language = "en", lang_name = "English (United States)", for_default = 1 },
                    new Languages { language = "en-GB", two_language = "en", lang_name = "English (United Kingdom)", for_default = 0 },
                    new Languages { language = "es-ES", two_language = "es", lang_name = "Spanish (Spain)", for_default = 1 },
                    new Languages { language = "es-MX", two_language = "es", lang_name = "Spanish (Mexico)", for_default = 0 },
                    new Languages { language = "fr-FR", two_language = "fr", lang_name = "French (France)", for_default = 1 },
                    new Languages { language = "de-DE", two_language = "de", lang_name = "German (Germany)", for_default = 1 },
                    new Languages { language = "it-IT", two_language = "it", lang_name = "Italian (Italy)", for_default = 1 },
                    new Languages { language = "pt-BR", two_language = "pt", lang_name = "Portuguese (Brazil)", for_default = 1 },
                    new Languages { language = "ja-JP", two_language = "ja", lang_name = "Japanese (Japan)", for_default = 1 },
                    new Languages { language = "zh-CN", two_language = "zh", lang_name = "Chinese (Simplified, China)", for_default = 1 },
                });
            }

            // The single settings row, created on the first start with the device's language.
            if (db.Table<App_Settings>().Where(s => s.settings_id == 10001).Count() == 0)
            {
                string two_language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // Only the for_default row of a language family matches: an es-MX device gives
                // "es" and so starts in es-ES. A ru device matches nothing, FirstOrDefault gives
                // null, and the ?? below falls back to en-US.
                Languages device_language = db.Table<Languages>()
                    .Where(l => l.for_default == 1 && l.two_language == two_language).FirstOrDefault();

                db.Insert(new App_Settings
                {
                    settings_id = 10001,
                    language = device_language?.language ?? "en-US",
                    fontsize = 20
                });
            }

            MainPage = new MainPage();
        }
    }
}
