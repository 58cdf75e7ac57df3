// Stand-in for the Microsoft.CognitiveServices.Speech SDK, its cloud service and the phone's
// microphone, none of which can be had here. It recognises no audio: what the phone's user
// says is handed to Hear as text, and every started recognizer raises it as Recognized.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechConfig
    {
        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new SpeechConfig();
    }

    public class SourceLanguageConfig
    {
        public static SourceLanguageConfig FromLanguage(string language) => new SourceLanguageConfig();
    }

    public class SpeechRecognitionResult
    {
        public string Text { get; internal set; }
    }

    public class SpeechRecognitionEventArgs : EventArgs
    {
        public SpeechRecognitionResult Result { get; internal set; }
    }

    public class SpeechRecognizer : IDisposable
    {
        static readonly List<SpeechRecognizer> listening = new List<SpeechRecognizer>();

        public SpeechRecognizer(SpeechConfig speechConfig, SourceLanguageConfig sourceLanguageConfig)
        {
        }

        public event EventHandler<SpeechRecognitionEventArgs> Recognized;

        public Task StartContinuousRecognitionAsync()
        {
            lock (listening)
                if (!listening.Contains(this))
                    listening.Add(this);
            return Task.CompletedTask;
        }

        public Task StopContinuousRecognitionAsync()
        {
            lock (listening)
                listening.Remove(this);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            StopContinuousRecognitionAsync();
            Recognized = null;
        }

        /// <summary>
        /// The microphone hears a phrase. Each started recognizer raises it as Recognized off
        /// the calling thread, as the service does; the task ends when all have raised it.
        /// </summary>
        public static Task Hear(string phrase)
        {
            SpeechRecognizer[] started;
            lock (listening)
                started = listening.ToArray();
            var args = new SpeechRecognitionEventArgs { Result = new SpeechRecognitionResult { Text = phrase } };
            return Task.WhenAll(started.Select(r => Task.Run(() => r.Recognized?.Invoke(r, args))));
        }
    }
}
