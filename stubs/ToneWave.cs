// Part of the stand-ins in stubs/, not of the product: writes text as 16 kHz 16-bit mono PCM in
// a RIFF (WAV) container, one short tone per character and silence for white space, so that the
// audio's length follows the text. It is no speech engine.
using System;
using System.IO;
using System.Text;

namespace Stubs
{
    internal static class ToneWave
    {
        public const int SampleRate = 16000;
        public const int SamplesPerChar = SampleRate * 80 / 1000;

        public static void Write(Stream output, string text)
        {
            int dataBytes = text.Length * SamplesPerChar * 2;
            var writer = new BinaryWriter(output, Encoding.ASCII, true);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataBytes);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);             // PCM
            writer.Write((short)1);             // mono
            writer.Write(SampleRate);
            writer.Write(SampleRate * 2);       // bytes per second
            writer.Write((short)2);             // block align
            writer.Write((short)16);            // bits per sample
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataBytes);
            foreach (char c in text)
            {
                double frequency = char.IsWhiteSpace(c) ? 0 : 200 + (c % 40) * 20;
                for (int i = 0; i < SamplesPerChar; i++)
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * frequency * i / SampleRate)));
            }
            writer.Flush();
        }
    }
}
