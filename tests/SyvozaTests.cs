/*
 * Drives syvoza_Class against a temporary folder. The tests cover speaking a known language into a
 * WAV file, refusing an unknown language ID or an empty argument before any file exists, reporting
 * an output file that another handle locks, and a lookup failing after Uninitialize. Every test
 * starts with Initialize, and the tests share one class because the language table is static.
 */
using System;
using System.IO;
using syvoza;
using Xunit;

// syvoza's language table is static, so its tests stay in one class and run one after another.
public class SyvozaTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("syvoza").FullName;
    private readonly syvoza_Class tts = new syvoza_Class();

    public SyvozaTests() => tts.Initialize();

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void KnownLanguageSpeaksTextIntoWaveFile()
    {
        string wav = Path.Combine(folder, "out.wav");
        // Language ID 14 is in the table. The output must begin with "RIFF" and be longer than the
        // 44-byte header, so it holds some audio.
        Assert.Equal(syvoza_Class.Err_Succeed, tts.TTSToAudioFile(14, "Guten Tag", wav));
        byte[] bytes = File.ReadAllBytes(wav);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        Assert.True(bytes.Length > 44);
    }

    [Fact]
    public void UnknownLanguageAndEmptyArgumentsAreRefusedBeforeTheFileIsTouched()
    {
        string wav = Path.Combine(folder, "none.wav");
        Assert.Equal(syvoza_Class.Err_OutOfRange_LangId, tts.TTSToAudioFile(7, "text", wav));
        // ID 11 is known, so only the empty text can produce the null-or-empty code. The next call
        // shows a null path is refused the same way.
        Assert.Equal(syvoza_Class.Err_NullOrEmptyParameter, tts.TTSToAudioFile(11, "", wav));
        Assert.Equal(syvoza_Class.Err_NullOrEmptyParameter, tts.TTSToAudioFile(7, "text", null));
        Assert.False(File.Exists(wav));
    }

    [Fact]
    public void WaveFileHeldByAnotherGivesFileInUse()
    {
        string wav = Path.Combine(folder, "held.wav");
        // FileShare.None keeps the file locked while TTSToAudioFile tries to open it.
        using (new FileStream(wav, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            Assert.Equal(syvoza_Class.Err_SomeAppUsingCannotAccessTheWaveFile, tts.TTSToAudioFile(11, "text", wav));
    }

    [Fact]
    public void UninitializeEmptiesTheTable()
    {
        // After Initialize, language ID 4 is found at index 0.
        Assert.Equal(0, tts.GetLangInfoIndex(4));
        tts.Uninitialize();
        // After Uninitialize the lookup throws NullReferenceException instead of returning an
        // index.
        Assert.Throws<NullReferenceException>(() => tts.GetLangInfoIndex(4));
    }
}
