using System;
using System.Globalization;
using System.IO;
using System.Linq;
using speaktome;
using speaktome.Model;
using speaktome.Pages;
using speaktome.Resources;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms' state is static: one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace speaktome.Tests
{
    /// <summary>
    /// Each test starts the app as stubs/Phone does, on a fresh app-data folder, and reads
    /// what the user sees and the settings row.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own empty folder
        /// and so a first start.
        /// </summary>
        readonly string data = Directory.CreateTempSubdirectory("speaktome").FullName;
        /// <summary>
        /// Saved so that Dispose can restore the culture that some tests change.
        /// </summary>
        readonly CultureInfo culture = CultureInfo.CurrentUICulture;
        readonly StringWriter output = new StringWriter();
        Phone.Phone phone;

        public AppTests()
        {
            // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so App's
            // speaktome.db3 is created in this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        public void Dispose()
        {
            // The connection is closed before the folder is deleted, so the database file is no
            // longer held open.
            App.db?.Close();
            CultureInfo.CurrentUICulture = culture;
            Directory.Delete(data, true);
        }

        void Start(string platform = "Android")
        {
            // A second Start in one test reopens the same database file, so the earlier connection
            // is closed first.
            App.db?.Close();
            phone = new Phone.Phone(platform, output);
        }

        void Do(params string[] commands)
        {
            foreach (string command in commands)
                phone.Do(command);
        }

        /// <summary>
        /// Searches only the page in front, so while SettingsPage is open the main page's views
        /// must be reached through MainPage directly.
        /// </summary>
        T View<T>(string name) where T : Element => phone.Front.FindByName<T>(name);

        string Text => View<Label>("text_written").Text;

        string Icon(string name) => Phone.Phone.Icon(View<ImageButton>(name).Source);

        /// <summary>
        /// The expected value of Speak: the button's image resource name followed by the
        /// indicator's state.
        /// </summary>
        const string Listening = "speaktome.Images.btn_micro_red.png running";
        const string Stopped = "speaktome.Images.btn_micro_green.png stopped";

        string Speak => Icon("btn_speak") + (View<ActivityIndicator>("ai_speak").IsRunning ? " running" : " stopped");

        /// <summary>
        /// Single throws unless there is exactly one row, so every read also checks that only one
        /// settings row exists.
        /// </summary>
        static App_Settings Settings => App.db.Table<App_Settings>().Single();

        [Fact]
        public void FirstStartSeedsLanguagesAndOneSettingsRowThatLaterStartsKeep()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
            Start();

            Assert.Equal(10, App.db.Table<Languages>().Count());
            // es-MX reduces to "es", whose default row is es-ES.
            Assert.Equal("es-ES", Settings.language);
            Assert.Equal(20, Settings.fontsize);
            Assert.Equal("Spanish (Spain)", View<Label>("lbl_language").Text);

            // The picker lists languages by lang_name, and "Chinese (Simplified, China)" sorts
            // first, so index 0 saves zh-CN. The restart then finds both tables filled and changes
            // neither.
            Do("tap btn_settings", "pick p_language 0", "tap btn_back");
            Start();

            Assert.Equal(10, App.db.Table<Languages>().Count());
            Assert.Equal("zh-CN", Settings.language);
            Assert.Equal("Chinese (Simplified, China)", View<Label>("lbl_language").Text);
        }

        [Fact]
        public void DeviceLanguageWithoutRecognitionLanguageStartsInUsEnglish()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
            Start();

            // No ru row exists, so the fallback en-US is used.
            Assert.Equal("en-US", Settings.language);
        }

        [Fact]
        public void TapToListenWritesPhrasesInOrderAndTapAgainStops()
        {
            Start();

            Do("tap btn_speak");
            Assert.Equal(Listening, Speak);

            Do("say hello world", "say how are you");
            // Each phrase is appended and followed by a blank line.
            Assert.Equal("hello world\n\nhow are you\n\n", Text);

            // The second tap stops listening, so the phrase said after it is not written.
            Do("tap btn_speak", "say not heard");
            Assert.Equal(Stopped, Speak);
            Assert.Equal("hello world\n\nhow are you\n\n", Text);
        }

        [Fact]
        public void RefusedMicrophoneWritesTheMessageAndDoesNotListen()
        {
            Start();

            // With the microphone refused, tapping writes the message once and listening never
            // starts.
            Do("mic deny", "tap btn_speak", "say not heard");

            Assert.Equal(AppResources.access_microphone + "\n\n", Text);
            Assert.Equal(Stopped, Speak);
        }

        [Fact]
        public void TranscriptOptionsPutNewestOnTopOrKeepOnlyTheLatest()
        {
            Start();

            // sc_insert 1 puts the newest phrase on top; in the next step sc_clear 1 keeps only
            // the latest one.
            Do("tap btn_settings", "segment sc_insert 1", "tap btn_back", "tap btn_speak", "say one", "say two");
            Assert.Equal("two\n\none\n\n", Text);

            Do("tap btn_settings", "segment sc_insert 0", "segment sc_clear 1", "tap btn_back", "tap btn_speak", "say one", "say two");
            Assert.Equal("two\n\n", Text);
        }

        [Fact]
        public void StopInputStopsListeningAfterOnePhraseAndIgnoresSilence()
        {
            Start();
            // The first tap is refused, so only the message is written. Because sc_clear is 1, the
            // next heard phrase replaces it.
            Do("tap btn_settings", "segment sc_stop 1", "segment sc_clear 1", "tap btn_back", "mic deny", "tap btn_speak");
            Assert.Equal(AppResources.access_microphone + "\n\n", Text);

            // "say" with no words hears an empty phrase, which neither stops listening nor writes
            // anything.
            Do("mic allow", "tap btn_speak", "say");
            Assert.Equal(Listening, Speak);

            Do("say one", "say two");
            // Stop input ends listening after "one", so "two" is not heard, and the clear setting
            // makes "one" replace the earlier message.
            Assert.Equal("one\n\n", Text);
            Assert.Equal(Stopped, Speak);
        }

        [Fact]
        public void DeleteEmptiesTheTranscript()
        {
            Start();
            Do("tap btn_speak", "say hello");

            Do("tap btn_delete");

            // After deletion the text is empty rather than null.
            Assert.Equal("", Text);
        }

        [Theory]
        [InlineData("tap btn_settings")]
        [InlineData("tap lbl_language")]
        public void OpeningSettingsStopsListeningAndShowsTheSavedLanguage(string open)
        {
            Start();
            // Both the settings button and a tap on the language label open settings; the phrase
            // said afterwards is not written, because opening settings stopped listening.
            Do("tap btn_speak", "say hello", open, "say not heard");

            Assert.IsType<SettingsPage>(phone.Front);
            Assert.Equal("hello\n\n", phone.App.MainPage.FindByName<Label>("text_written").Text);
            Picker picker = View<Picker>("p_language");
            Assert.Equal(App.db.Table<Languages>().OrderBy(l => l.lang_name).Select(l => l.lang_name), picker.ItemsSource.Cast<string>());
            // The picker starts on the saved language, which is en-US here.
            Assert.Equal("English (United States)", picker.SelectedItem);

            Do("tap btn_back");
            Assert.Equal(Stopped, Speak);
        }

        [Fact]
        public void SettingsAreSavedAndTheMainPageTakesThem()
        {
            Start();
            // In lang_name order, index 3 is French (France), so fr-FR is saved. The slider value
            // 23.7 is stored as 23, not rounded up to 24.
            Do("tap btn_speak", "tap btn_settings", "pick p_language 3", "slide s_fontsize 23.7", "segment sc_color 1");

            Assert.Equal("fr-FR", Settings.language);
            Assert.Equal(23, Settings.fontsize);
            Assert.Equal(23, View<Label>("sample_text").FontSize);
            // Colour scheme 1 takes effect on the settings page at once: black background, white
            // text.
            Assert.Equal(Color.Black, phone.Front.BackgroundColor);
            Assert.Equal(Color.White, View<Label>("lbl_language").TextColor);

            Do("segment sc_clear 1", "segment sc_insert 1", "segment sc_stop 1");
            Assert.Equal((1, 1, 1, 1), (Settings.fontcolor, Settings.clear_text, Settings.insert_text, Settings.stop_input));
            // Each segment is saved on its own; sc_color is set back to 1 last, so only fontcolor
            // stays 1.
            Do("segment sc_color 0", "segment sc_clear 0", "segment sc_insert 0", "segment sc_stop 0", "segment sc_color 1");
            Assert.Equal((1, 0, 0, 0), (Settings.fontcolor, Settings.clear_text, Settings.insert_text, Settings.stop_input));

            // After going back, the main page shows the saved language, size and colours, and the
            // settings button's icon switches to the white image.
            Do("tap btn_back", "tap btn_speak");
            Assert.Equal("French (France)", View<Label>("lbl_language").Text);
            Assert.Equal(23, View<Label>("text_written").FontSize);
            Assert.Equal(Color.Black, phone.Front.BackgroundColor);
            Assert.Equal(Color.White, View<Label>("text_written").TextColor);
            Assert.Equal("speaktome.Images.btn_settings_white.png", Icon("btn_settings"));
        }

        [Fact]
        public void OnIosGoingBackAppliesTheSettingsThroughUpdateSettings()
        {
            // On iOS the main page gets no Appearing when the modal closes, so this checks that
            // going back still applies the settings.
            Start("iOS");

            Do("tap btn_settings", "pick p_language 3", "segment sc_color 1", "tap btn_back");

            Assert.IsType<MainPage>(phone.Front);
            Assert.Equal("French (France)", View<Label>("lbl_language").Text);
            Assert.Equal(Color.Black, phone.Front.BackgroundColor);
        }

        [Fact]
        public void HardwareBackButtonIsSwallowedOnBothPages()
        {
            Start();

            Do("back");
            Assert.IsType<MainPage>(phone.Front);
            Do("tap btn_settings", "back");
            Assert.IsType<SettingsPage>(phone.Front);
            // Both pages report the back button as handled, so the phone never prints that the
            // page does not handle it.
            Assert.DoesNotContain("does not handle", output.ToString());
        }
    }
}
