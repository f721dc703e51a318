/*
 * Covers the TelteBex key-file coder from several sides. A key list written with the built-in key
 * is read back with its product ID, version and key pairs. A file with no header, a wrong key and
 * truncated cipher text each give their TaltaLinStatus code. Each encoder type is checked against
 * the framework's own algorithm, and a set of helpers is pinned down: encoding detection by byte
 * order mark, MD5 hex, error messages, version comparison, header sorting and log filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TelteBex;
using Xunit;
using EncoderType = TelteBex.CoderDecoder.EncoderType;

public class TelteBexTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("telte").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// iv and key are Base64 strings. Tests pass null for both when the coder supplies its own key,
    /// which is the built-in one for DEFAULT or a generated pair for RSA.
    /// </summary>
    private static EncryptDecryptObj Init(EncoderType type, string iv = null, string key = null)
    {
        var crypto = new EncryptDecryptObj();
        crypto.init(type, iv, key, null);
        return crypto;
    }

    /// <summary>
    /// Returns Base64 of count consecutive byte values starting at first. For example,
    /// FixedBytes(32, 1) is bytes 1..32 and FixedBytes(32, 2) is bytes 2..33, so the two keys
    /// differ.
    /// </summary>
    private static string FixedBytes(int count, int first) =>
        Convert.ToBase64String(Enumerable.Range(first, count).Select(i => (byte)i).ToArray());

    [Fact]
    public void KeyListWrittenWithBuiltInKeyIsReadBackByAFreshObject()
    {
        string plain = Path.Combine(folder, "keys.txt"), enc = Path.Combine(folder, "keys.enc");
        // A key is separated from its second value by spaces or a tab, and a line holding one key
        // gives a null key2, as the asserts below expect.
        File.WriteAllText(plain, "KEY-ONE  second\r\nKEY-TWO\tother\r\nKEY-THREE\r\n");

        var writer = Init(EncoderType.DEFAULT);
        Assert.Equal(0, writer.encryptFile(plain, "PPKey for MS Bing TTS", "1.0.2.5", out string encrypted, null).RetCode);
        Assert.Equal(0, writer.WriteEncryptedStrToFile(enc, encrypted).RetCode);

        // A fresh object with the same built-in key reads the file, so nothing is carried over
        // from the writer.
        var reader = Init(EncoderType.DEFAULT);
        ServiceResult result = reader.decryptFile(enc, out string text, null, true);
        Assert.Equal((int)TaltaLinStatus.SUCCESS, result.RetCode);
        Assert.Equal("PPKey for MS Bing TTS", reader.ProductID);
        Assert.Equal("1.0.2.5", reader.Version);
        Assert.Equal(new[] { "KEY-ONE", "KEY-TWO", "KEY-THREE" }, reader.KeyList.Select(k => k.key1));
        Assert.Equal(new[] { "second", "other", null }, reader.KeyList.Select(k => k.key2));

        string output = Path.Combine(folder, "out.txt");
        Assert.True(reader.WriteDecryptedStrToFile(output, text).Success);
        // The output puts Version and ProductID lines before the key lines as written. The
        // expected text is converted to the platform line ending that the output uses.
        Assert.Equal("Version : 1.0.2.5\r\nProductID : PPKey for MS Bing TTS\r\nKEY-ONE  second\r\nKEY-TWO\tother\r\nKEY-THREE\r\n".Replace("\r\n", Environment.NewLine), File.ReadAllText(output));
    }

    [Fact]
    public void FileWithoutHeaderGivesInvalidFileFormat()
    {
        string enc = Path.Combine(folder, "plain.enc");
        var crypto = Init(EncoderType.DEFAULT);
        // encryptBuffer protects the raw bytes without the version and product header that
        // encryptFile adds, so decryptFile finds no header.
        Assert.True(crypto.encryptBuffer(Encoding.UTF8.GetBytes("KEY-ONE\nKEY-TWO\n"), out string encrypted, null).Success);
        crypto.WriteEncryptedStrToFile(enc, encrypted);

        Assert.Equal((int)TaltaLinStatus.InvalidFileFormat, Init(EncoderType.DEFAULT).decryptFile(enc, out _, null, true).RetCode);
    }

    [Fact]
    public void WrongKeyGivesCryptographicExceptionCode()
    {
        string plain = Path.Combine(folder, "keys.txt"), enc = Path.Combine(folder, "keys.enc");
        File.WriteAllText(plain, "KEY-ONE\nKEY-TWO\n");
        // Both sides use the same IV and only the key differs, so reading fails inside the cipher
        // itself rather than at the header check.
        string iv = FixedBytes(16, 0);
        var writer = Init(EncoderType.AES, iv, FixedBytes(32, 1));
        writer.encryptFile(plain, "P", "1.0.0.0", out string encrypted, null);
        writer.WriteEncryptedStrToFile(enc, encrypted);

        ServiceResult result = Init(EncoderType.AES, iv, FixedBytes(32, 2)).decryptFile(enc, out _, null, true);
        Assert.False(result.Success);
        Assert.Equal((int)TaltaLinStatus.CryptographicException, result.RetCode);
    }

    [Theory]
    [InlineData(EncoderType.AES)]
    [InlineData(EncoderType.DES)]
    [InlineData(EncoderType.RC2)]
    [InlineData(EncoderType.TripleDES)]
    [InlineData(EncoderType.RSA)]
    public void EachEncoderTypeEncryptsWithItsOwnAlgorithmAndRoundTrips(EncoderType type)
    {
        byte[] data = Encoding.UTF8.GetBytes("buffer to protect");
        // The framework object makes a random IV and key. They are handed to the coder so its
        // output can be decrypted independently here.
        SymmetricAlgorithm algorithm = type switch
        {
            EncoderType.AES => Aes.Create(),
            EncoderType.DES => DES.Create(),
            EncoderType.RC2 => RC2.Create(),
            EncoderType.TripleDES => TripleDES.Create(),
            _ => null,
        };
        // A symmetric coder gets its IV and key from the caller; RSA makes its own key pair.
        var crypto = algorithm == null ? Init(type)
            : Init(type, Convert.ToBase64String(algorithm.IV), Convert.ToBase64String(algorithm.Key));

        Assert.True(crypto.encryptBuffer(data, out string encrypted, null).Success);
        byte[] cipher = Convert.FromBase64String(encrypted);
        // The framework decryptor uses its default mode and padding, so a match shows the coder
        // encrypts with that same algorithm and settings.
        if (algorithm != null)
            Assert.Equal(data, algorithm.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
        else
            Assert.True(cipher.Length >= 128);

        Assert.True(crypto.decryptBuffer(cipher, out byte[] decrypted, null).Success);
        Assert.Equal(data, decrypted);
    }

    [Fact]
    public void EncoderReportsProgressAndThrowsTaltaLinOnBadInput()
    {
        var encoder = new CoderDecoder.Encoder(EncoderType.AES, null, null);
        encoder.GenerateKey(EncoderType.AES);
        var steps = new List<int>();
        // One encryption reports progress four times, at 0, 30, 70 and 100.
        byte[] cipher = encoder.Encrypt(EncoderType.AES, new byte[] { 1, 2, 3 }, (main, sub, value) => steps.Add(value.ToInt32()));
        Assert.Equal(new[] { 0, 30, 70, 100 }, steps);

        // Five bytes are less than one 16-byte AES block, so Decrypt fails and wraps the failure
        // in TaltaLin with the cryptographic status.
        var error = Assert.Throws<TaltaLin>(() => encoder.Decrypt(EncoderType.AES, cipher.Take(5).ToArray()));
        Assert.Equal(TaltaLinStatus.CryptographicException, error.ResponseStatus);
        Assert.StartsWith("密碼編譯服務供應者", ((Exception)error).Message);
    }

    [Fact]
    public void EncodingIsDetectedByByteOrderMark()
    {
        // The rows cover the UTF-8 mark EF BB BF, UTF-32 little-endian FF FE 00 00, UTF-32
        // big-endian 00 00 FE FF, and the UTF-16 marks FF FE and FE FF. FF FE 00 00 must be told
        // apart from UTF-16's FF FE, and with no mark the result is UTF-8 with the flag cleared.
        var cases = new (byte[] bytes, Encoding expected, bool bom)[]
        {
            (new byte[] { 0xef, 0xbb, 0xbf, 0x41 }, Encoding.UTF8, true),
            (new byte[] { 0xff, 0xfe, 0x00, 0x00 }, new UTF32Encoding(false, true), true),
            (new byte[] { 0x00, 0x00, 0xfe, 0xff }, new UTF32Encoding(true, true), true),
            (new byte[] { 0xff, 0xfe, 0x41, 0x00 }, Encoding.Unicode, true),
            (new byte[] { 0xfe, 0xff, 0x00, 0x41 }, Encoding.BigEndianUnicode, true),
            (new byte[] { 0x41, 0x42, 0x43, 0x44 }, Encoding.UTF8, false),
        };
        string file = Path.Combine(folder, "bom.txt");
        foreach (var (bytes, expected, bom) in cases)
        {
            File.WriteAllBytes(file, bytes);
            // Each flag starts opposite to its expected value, so the asserts prove GetEncoding
            // wrote it.
            bool fileBom = !bom, streamBom = !bom;
            var stream = new MemoryStream(bytes);
            Assert.Equal(expected.WebName, Utility.GetEncoding(file, ref fileBom).WebName);
            Assert.Equal(expected.WebName, Utility.GetEncoding(stream, ref streamBom).WebName);
            // The stream overload leaves the stream at its start, so the first byte can be read
            // again.
            Assert.Equal(bytes[0], stream.ReadByte());
            Assert.Equal(bom, fileBom);
            Assert.Equal(bom, streamBom);
        }
    }

    [Fact]
    public void Md5IsLowerCaseHexAndErrorCodesHaveMessages()
    {
        using (MD5 md5 = MD5.Create())
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.GetMd5Hash(md5, Encoding.ASCII.GetBytes("abc")));
        Assert.Equal("找不到預期的文件標記, 這不是一個正確格式的文件", Utility.GetMessageByLastErrorCode((int)TaltaLinStatus.InvalidFileFormat));
        // A code with no message of its own gets the generic unknown-error text.
        Assert.Equal("未知的或者是內部錯誤", Utility.GetMessageByLastErrorCode(12345));
    }

    [Fact]
    public void VersionsCompareFieldByFieldAndHeadersSortByProductThenNewestAccess()
    {
        var v1025 = TelteBex.Version.FromString("1.0.2.5");
        // Fields compare as numbers, so 10 in the third field is above 2, where a string
        // comparison would put it below.
        Assert.True(v1025 < TelteBex.Version.FromString("1.0.10.0"));
        Assert.True(TelteBex.Version.FromString("2.0.0.0") > v1025);
        var same = new TelteBex.Version(1, 0, 2, 5);
        Assert.True(v1025 == same && v1025 >= same && v1025 <= same && !(v1025 != same));
        // Every comparison with null is false, including ==.
        Assert.False(v1025 > null || v1025 < null || v1025 == null);
        // FromString needs exactly four numeric fields, and anything else gives null.
        Assert.Null(TelteBex.Version.FromString("1.0.2"));
        Assert.Null(TelteBex.Version.FromString("1.0.x.5"));

        var older = new HeaderInfo { ProductID = "b", lastAccessDateTime = new DateTime(2020, 1, 1) };
        var newer = new HeaderInfo { ProductID = "B", lastAccessDateTime = new DateTime(2021, 1, 1) };
        var other = new HeaderInfo { ProductID = "a", lastAccessDateTime = new DateTime(2019, 1, 1) };
        var list = new List<HeaderInfo> { older, newer, other };
        list.Sort();
        // "a" sorts first. Of the two IDs that differ only in case, the one with the later last
        // access comes before the other.
        Assert.Equal(new[] { other, newer, older }, list);
    }

    [Fact]
    public void LogWritesOneDatedLineOnlyForLevelsThatPassTheFilter()
    {
        // With the filter at LL_NORMAL_LOG, the trace call writes nothing and the serious error is
        // written. LogPath carries its trailing separator because the file name is added straight
        // after it.
        var env = new EnviObj { LogPath = folder + Path.DirectorySeparatorChar, SystemLogLevel = LOG_LEVEL.LL_NORMAL_LOG };
        WSLog.WriteLog(env, "TelteBex", LOG_LEVEL.LL_TRACE_LOG, "hidden");
        WSLog.WriteLog(env, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR, "shown {0}", 1);

        // The log file name is the module name followed by today's date as yyyyMMdd.
        string[] lines = File.ReadAllLines(Path.Combine(folder, "TelteBex" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        Assert.Single(lines);
        // A line holds the timestamp with milliseconds in brackets, the level name in parentheses,
        // and the formatted message.
        Assert.Matches(@"^\[\d{4}/\d\d/\d\d \d\d:\d\d:\d\d:\d{3}\] \(LL_SERIUS_ERROR\) shown 1$", lines[0]);
    }
}
