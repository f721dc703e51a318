// Stand-in for the Microsoft Speech Platform runtime (assembly Microsoft.Speech), which no
// registry serves; it is not the runtime. It holds only the members syvoza calls. A voice counts
// as installed when its name has the runtime's form "Microsoft Server Speech Text to Speech Voice
// (<culture>, <name>)", and Speak writes the prompt's text as tones (stubs/ToneWave.cs).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Stubs;

namespace Microsoft.Speech.Synthesis
{
    public class PromptBuilder
    {
        internal readonly StringBuilder Text = new StringBuilder();

        public CultureInfo Culture { get; set; }

        public string Id { get; set; }

        public void AppendText(string textToSpeak)
        {
            Text.Append(textToSpeak);
        }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private const string VoiceNamePrefix = "Microsoft Server Speech Text to Speech Voice (";
        private Stream output;

        public void SetOutputToWaveFile(string path)
        {
            output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public void SelectVoice(string name)
        {
            if (name == null || !name.StartsWith(VoiceNamePrefix, StringComparison.Ordinal) || !name.EndsWith(")", StringComparison.Ordinal))
                throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        public void Speak(PromptBuilder prompt)
        {
            if (output == null)
                throw new InvalidOperationException("No output is set.");
            ToneWave.Write(output, prompt.Text.ToString());
        }

        public void Dispose()
        {
            if (output != null)
                output.Dispose();
            output = null;
        }
    }
}
