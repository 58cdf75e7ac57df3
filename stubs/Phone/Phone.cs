// Stand-in for the phone itself: it starts App as a phone would, shows the page in front as
// text and takes typed taps on it, one command a line (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CognitiveServices.Speech;
using Segments = SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;
using speaktome;
using speaktome.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone
    {
        readonly PhonePlatform platform;
        readonly TextWriter output;
        readonly Microphone microphone = new Microphone();

        public Phone(string runtimePlatform, TextWriter output)
        {
            this.output = output;
            platform = new PhonePlatform(runtimePlatform);
            Device.PlatformServices = platform;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(platform));
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IMicrophoneService>(microphone);
            // No user answers the alert here: it resolves at once with the accept button when
            // there is one (true), else with cancel (false), whereas on a phone the alert waits
            // for the user's choice.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                output.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                alert.SetResult(alert.Accept != null);
            });

            App = new App();
            App.ModalPushed += (sender, e) =>
            {
                Beneath(e.Modal).SendDisappearing();
                e.Modal.IsPlatformEnabled = true;
                e.Modal.SendAppearing();
            };
            App.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                // On iOS the page beneath a closed modal gets no Appearing.
                if (runtimePlatform == Device.Android)
                    Front.SendAppearing();
            };
            // A phone's platform renderer marks a page platform-enabled and sends Appearing when
            // it shows the page; here both are done by hand, for the main page now and for modals
            // in the handlers above.
            App.MainPage.IsPlatformEnabled = true;
            App.MainPage.SendAppearing();
            platform.RunQueue();
        }

        public App App { get; }

        /// <summary>
        /// The page in front: the top of the modal stack, else the main page.
        /// </summary>
        public Page Front => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        Page Beneath(Page modal)
        {
            var stack = App.MainPage.Navigation.ModalStack.ToList();
            int index = stack.IndexOf(modal);
            return index > 0 ? stack[index - 1] : App.MainPage;
        }

        /// <summary>
        /// Runs one typed command on the page in front, then the main-thread work it queued.
        /// </summary>
        public void Do(string command)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string verb = words.FirstOrDefault() ?? "";
            object view = words.Length > 1 ? Front.FindByName<object>(words[1]) : null;
            if (verb == "say")
                SpeechRecognizer.Hear(string.Join(" ", words.Skip(1))).Wait();
            else if (verb == "back")
            {
                if (!Front.SendBackButtonPressed())
                    output.WriteLine("The page does not handle the back button.");
            }
            else if (verb == "mic" && words.Length == 2 && (words[1] == "allow" || words[1] == "deny"))
                microphone.Allowed = words[1] == "allow";
            else if (words.Length > 1 && view == null && (verb == "tap" || verb == "pick" || verb == "slide" || verb == "segment"))
                output.WriteLine($"No view named {words[1]} on {Front.GetType().Name}.");
            else if (verb == "tap" && view is ImageButton button)
                button.SendClicked();
            else if (verb == "tap" && view is View tapped && tapped.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
                gesture.SendTapped(tapped);
            else if (verb == "pick" && view is Picker picker && Number(words, out double item) && item >= 0 && item < picker.Items.Count)
                picker.SelectedIndex = (int)item;
            else if (verb == "slide" && view is Slider slider && Number(words, out double value))
                slider.Value = value;
            else if (verb == "segment" && view is Segments segments && Number(words, out double segment) && segment >= 0 && segment < segments.Children.Count)
                segments.SelectedSegment = (int)segment;
            else
                output.WriteLine($"Cannot do that: {command}");
            platform.RunQueue();
        }

        static bool Number(string[] words, out double number)
        {
            number = 0;
            return words.Length == 3 && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Prints the page in front: its type and background, and what a user sees of each named view.
        /// </summary>
        public void Show()
        {
            Page page = Front;
            output.WriteLine($"== {page.GetType().Name}, background {Name(page.BackgroundColor)}");
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                string seen = field.GetValue(page) switch
                {
                    Label label => $"\"{label.Text?.Replace("\n", "\\n")}\", size {label.FontSize}, {Name(label.TextColor)}",
                    Picker picker => $"{picker.SelectedItem ?? "nothing"} picked",
                    Slider slider => $"{slider.Value}",
                    Segments segments => $"segment {segments.SelectedSegment} ({segments.Children[segments.SelectedSegment].Text})",
                    ActivityIndicator indicator => indicator.IsRunning ? "running" : "stopped",
                    ImageButton button => Icon(button.Source),
                    _ => null
                };
                if (seen != null)
                    output.WriteLine($"  {field.Name}: {seen}");
            }
        }

        static string Name(Color color) =>
            typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(Color) && color.Equals(f.GetValue(null)))?.Name ?? color.ToHex();

        /// <summary>
        /// The app's image resource whose bytes the button shows.
        /// </summary>
        public static string Icon(ImageSource source)
        {
            if (!(source is StreamImageSource image))
                return "no icon";
            byte[] shown = Bytes(image.Stream(CancellationToken.None).Result);
            Assembly app = typeof(App).Assembly;
            return app.GetManifestResourceNames()
                .FirstOrDefault(name => Bytes(app.GetManifestResourceStream(name)).SequenceEqual(shown)) ?? "unknown icon";
        }

        static byte[] Bytes(Stream stream)
        {
            using (stream)
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        static void Main(string[] args)
        {
            string runtimePlatform = args.Length == 2 && args[0] == "--platform" ? args[1] : Device.Android;
            var phone = new Phone(runtimePlatform, Console.Out);
            phone.Show();
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                phone.Do(command);
                phone.Show();
            }
        }
    }
}
