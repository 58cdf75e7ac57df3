/*
 * Shows live speech-to-text on one page, using continuous recognition from the Cognitive Services
 * Speech SDK. Tapping the speak button runs Sel_Speak, which checks network access and microphone
 * permission, builds the recognizer on first use from the stored settings row and then toggles
 * listening on or off. Each finished utterance raises Recognized, which goes to
 * UpdateTranscription; that method moves to the UI thread and clears, appends or prepends text
 * according to the same settings row. The recognizer, is_speaking, the activity indicator and the
 * button image are shared state that every start and stop path resets together.
 */
using System;
using Microsoft.CognitiveServices.Speech;
using Xamarin.Forms;
using System.Collections.Generic;
using speaktome.Model;
using speaktome.Resources;
using speaktome.Pages;
using speaktome.Services;

namespace speaktome
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Created lazily in Sel_Speak and set back to null only in OnDisappearing, so it keeps the
        /// language it was built with until the page disappears and a later tap rebuilds it.
        /// </summary>
        SpeechRecognizer recognizer;
        IMicrophoneService mic_service;
        /// <summary>
        /// True from a successful start until the next stop; Sel_Speak uses it to choose start or
        /// stop, and UpdateDisplayState uses it to choose the button colour.
        /// </summary>
        bool is_speaking;

        public MainPage()
        {
            InitializeComponent();

            // Gets the platform-specific microphone permission implementation registered with
            // DependencyService.
            mic_service = DependencyService.Resolve<IMicrophoneService>();

            //Botones inicio
            btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_green.png");
            btn_delete.Source = ImageSource.FromResource("speaktome.Images.btn_delete.png");

            //Animación de activacion
            ai_speak.IsRunning = false;

            // Only on iOS does the page also reapply settings and colours when an
            // "Update_Settings" message arrives; elsewhere only OnAppearing reapplies them.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Subscribe<Object>(this, "Update_Settings", (sender) =>
                {
                    apply_settings();
                    Apply_Color();
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Aplica configuracion
            apply_settings();
            Apply_Color();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Nulling the recognizer after disposal makes the next Sel_Speak create a fresh one
            // from the current language setting.
            if (recognizer != null)
            {
                try
                {
                    await recognizer.StopContinuousRecognitionAsync();
                    recognizer.Dispose();
                    recognizer = null;
                }
                catch (Exception ex)
                {
                    UpdateTranscription(ex.Message);
                }

                // Runs whether or not the stop threw, so the page always returns to the idle look.
                is_speaking = false;
                ai_speak.IsRunning = false;
                btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_green.png");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so it does not navigate away from
            // this page.
            return true;
        }

        void apply_settings()
        {

            // Clears the transcript each time settings are applied, which includes every
            // OnAppearing.
            text_written.Text = "";

            // Settings live in a single row with id '10001'; if there is no row, the language
            // label keeps its current text.
            List<App_Settings> _settings = App.db.Query<App_Settings>("select * from App_Settings where settings_id = '10001'");

            if (_settings.Count > 0)
            {
                App_Settings _apply = _settings[0];

                // Looks up the stored language code, such as "en-US", to show its display name.
                List<Languages> _apply_language = App.db.Query<Languages>("select * from Languages where language = ?", _apply.language);

                if (_apply_language.Count > 0)
                {
                    lbl_language.Text = _apply_language[0].lang_name;
                }
            }
        }

        async void Sel_Speak(object sender, EventArgs e)
        {
            //Verifica si hay acceso a Internet
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.internet_connection, AppResources.no_internet, AppResources.accept);
                return;
            }

            // A refused permission is reported in the transcript area rather than in an alert.
            if (!await mic_service.GetPermissionAsync())
            {
                UpdateTranscription(AppResources.access_microphone);
                return;
            }

            if (recognizer == null)
            {
                text_written.Text = "";
                // Used only when no settings row exists; otherwise the stored language and font
                // size replace it.
                string language = "en-US";

                List<App_Settings> _settings = App.db.Query<App_Settings>("select * from App_Settings where settings_id = '10001'");
                if (_settings.Count > 0)
                {
                    App_Settings _apply = _settings[0];

                    //Asigna
                    language = _apply.language;
                    text_written.FontSize = _apply.fontsize;
                }

                var config = SpeechConfig.FromSubscription(Constants.CognitiveServicesApiKey, Constants.CognitiveServicesRegion);

                var sourceLanguageConfig = SourceLanguageConfig.FromLanguage(language);

                recognizer = new SpeechRecognizer(config, sourceLanguageConfig);

                // Fires once per finished utterance; UpdateTranscription moves the UI work onto
                // the main thread.
                recognizer.Recognized += (obj, args) =>
                {
                    UpdateTranscription(args.Result.Text);
                };
            }

            // The same button both starts and stops listening, depending on the current state.
            if (is_speaking)
            {
                try
                {
                    await recognizer.StopContinuousRecognitionAsync();
                }
                catch (Exception ex)
                {
                    UpdateTranscription(ex.Message);
                }

                is_speaking = false;
                ai_speak.IsRunning = false;
            }
            else
            {
                try
                {
                    await recognizer.StartContinuousRecognitionAsync();
                    // Set only after the start succeeds, so a failed start leaves the page idle
                    // and the error is shown as text.
                    is_speaking = true;
                    ai_speak.IsRunning = true;
                }
                catch (Exception ex)
                {
                    UpdateTranscription(ex.Message);
                }
            }

            //Actualiza boton
            UpdateDisplayState();
        }

        void UpdateTranscription(string newText)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Results that are empty or only whitespace, such as silence, leave the transcript
                // untouched.
                if (!string.IsNullOrWhiteSpace(newText))
                {
                    int insert = 0;
                    int stop_input = 0;

                    //Busca Configuracion
                    List<App_Settings> _settings = App.db.Query<App_Settings>("select * from App_Settings where settings_id = '10001'");
                    if (_settings.Count > 0)
                    {
                        App_Settings _apply = _settings[0];

                        // With clear_text set to 1, only the latest utterance stays on screen.
                        if (_apply.clear_text == 1)
                        {
                            text_written.Text = "";
                        }

                        insert = _apply.insert_text;
                        stop_input = _apply.stop_input;
                    }

                    // insert_text 0 appends and scrolls to the bottom; any other value puts the
                    // newest text on top. For example, with "A\n\n" shown and "B" recognized,
                    // appending gives "A\n\nB\n\n" and prepending gives "B\n\nA\n\n".
                    if (insert == 0)
                    {
                        text_written.Text += newText + "\n\n";
                        sv_text.ScrollToAsync(0, text_written.Height, false);
                    }
                    else
                    {
                        text_written.Text = newText + "\n\n" + text_written.Text;
                    }

                    // With stop_input set to 1, listening ends after the first utterance. The stop
                    // call is not awaited, so the flags and the button reset at once.
                    if (stop_input == 1)
                    {
                        try
                        {
                            recognizer?.StopContinuousRecognitionAsync();
                        }
                        catch (Exception ex)
                        {
                            UpdateTranscription(ex.Message);
                        }

                        is_speaking = false;
                        ai_speak.IsRunning = false;
                        btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_green.png");
                    }

                }
            });
        }

        void UpdateDisplayState()
        {
            // Marshalled to the main thread because callers may run off the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (is_speaking)
                {
                    //Boton rojo
                    btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_red.png");
                }
                else
                {
                    //Boton verde
                    btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_green.png");
                }
            });
        }

        void Sel_Delete(object sender, EventArgs e)
        {
            //Borra el texto
            text_written.Text = "";
        }

        /// <summary>
        /// Stops listening before the settings page opens, but keeps the recognizer, so its
        /// language stays as it was.
        /// </summary>
        async void Sel_Settings(object sender, EventArgs e)
        {
            //Detiene el microfono
            if (recognizer != null)
            {
                try
                {
                    await recognizer.StopContinuousRecognitionAsync();
                }
                catch (Exception ex)
                {
                    UpdateTranscription(ex.Message);
                }

                is_speaking = false;
                ai_speak.IsRunning = false;
                btn_speak.Source = ImageSource.FromResource("speaktome.Images.btn_micro_green.png");
            }

            // The navigation task is discarded and the modal opens without animation.
            _ = Navigation.PushModalAsync(new SettingsPage(), false);
        }

        void Apply_Color()
        {
            List<App_Settings> _settings = App.db.Query<App_Settings>("select * from App_Settings where settings_id = '10001'");

            if (_settings.Count > 0)
            {
                // fontcolor 0 selects the light scheme; any other value selects the dark scheme
                // with the white settings icon.
                if (_settings[0].fontcolor == 0)
                {
                    //Normal
                    cp_main.BackgroundColor = Color.White;

                    text_written.TextColor = Color.Black;
                    btn_settings.Source = ImageSource.FromResource("speaktome.Images.btn_settings.png");
                    lbl_language.TextColor = Color.Black;
                    ai_speak.Color = Color.Black;

                }
                else
                {
                    cp_main.BackgroundColor = Color.Black;

                    text_written.TextColor = Color.White;
                    btn_settings.Source = ImageSource.FromResource("speaktome.Images.btn_settings_white.png");
                    lbl_language.TextColor = Color.White;
                    ai_speak.Color = Color.White;
                }
            }
        }
    }
}
