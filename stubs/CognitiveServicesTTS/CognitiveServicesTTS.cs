// Stand-in for the online speech service and its client library (CognitiveServicesTTS), which no
// registry serves and which can't be reached from here; it is neither. It holds only the members
// welvitra calls and uses no network: Authentication makes a token from the key, and Speak writes
// the text as tones (stubs/ToneWave.cs) in RIFF 16 kHz 16-bit mono PCM. A text longer than the
// service takes is refused as the service's HTTP 413 would be.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace CognitiveServicesTTS
{
    public enum Gender
    {
        Female,
        Male
    }

    public enum AudioOutputFormat
    {
        Riff16Khz16BitMonoPcm
    }

    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T eventData)
        {
            EventData = eventData;
        }

        public T EventData { get; private set; }
    }

    public class Authentication
    {
        private readonly string apiKey;

        public Authentication(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public string GetAccessToken()
        {
            if (string.IsNullOrEmpty(apiKey))
                throw new HttpRequestException("Response status code does not indicate success: 401 (Unauthorized).");
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(apiKey + DateTime.UtcNow.Ticks)));
        }
    }

    public class Synthesize
    {
        public const int MaxTextLength = 1024;

        public event EventHandler<GenericEventArgs<Stream>> OnAudioAvailable;

        public event EventHandler<GenericEventArgs<Exception>> OnError;

        public class InputOptions
        {
            public Uri RequestUri { get; set; }
            public string Text { get; set; }
            public Gender VoiceType { get; set; }
            public string Locale { get; set; }
            public string VoiceName { get; set; }
            public AudioOutputFormat OutputFormat { get; set; }
            public string AuthorizationToken { get; set; }
        }

        public Task Speak(CancellationToken cancellationToken, InputOptions inputOptions)
        {
            string text = inputOptions.Text ?? "";
            if (text.Length > MaxTextLength)
            {
                OnError?.Invoke(this, new GenericEventArgs<Exception>(new HttpRequestException("Response status code does not indicate success: 413 (RequestEntityTooLarge).")));
                return Task.CompletedTask;
            }
            var audio = new MemoryStream();
            ToneWave.Write(audio, text);
            audio.Position = 0;
            OnAudioAvailable?.Invoke(this, new GenericEventArgs<Stream>(audio));
            return Task.CompletedTask;
        }
    }
}
