/*
 * Helpers that pick a text encoding from a byte order mark, hex-encode MD5 digests and turn status
 * codes into messages. Both GetEncoding overloads test the same marks in the same order. When no
 * mark is found, both fall back to a strict UTF-8 trial read. The encryptor uses the file overload
 * on plaintext sources and the stream overload on decrypted bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TelteBex
{
    public class Utility
    {
        /// <summary>
        /// Opens the file twice, once for the marker bytes and once for the trial read, so the file
        /// must exist and be readable; a missing file throws to the caller.
        /// </summary>
        public static Encoding GetEncoding(string filename, ref bool bHasBom)
        {
            bHasBom = false;
            Encoding r;

            // *** Detect byte order mark if any - otherwise assume default
            byte[] buffer = new byte[4];
            using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(buffer, 0, 4);
            }

            // The UTF-32 little-endian test must stay ahead of UTF-16 little-endian, since both
            // begin with FF FE; otherwise a UTF-32 LE file would be read as UTF-16.
            if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76) { bHasBom = true; r = Encoding.UTF7; }
            else if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf) { bHasBom = true; r = Encoding.UTF8; }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff) { bHasBom = true; r = new UTF32Encoding(true, true); }
            else if (buffer[2] == 0 && buffer[3] == 0 && buffer[1] == 0xfe && buffer[0] == 0xff) { bHasBom = true; r = new UTF32Encoding(false, true); }
            else if (buffer[0] == 0xff && buffer[1] == 0xfe) { bHasBom = true; r = new UnicodeEncoding(false, true); }
            else if (buffer[0] == 0xfe && buffer[1] == 0xff) { bHasBom = true; r = new UnicodeEncoding(true, true); }
            else
            {
                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        // throwOnInvalidBytes makes bad UTF-8 raise DecoderFallbackException,
                        // which derives from ArgumentException and selects Encoding.Default. Only
                        // the bytes the reader buffers to return the first line are checked, so
                        // invalid UTF-8 further in goes unnoticed.
                        using (StreamReader reader = new StreamReader(file, new UTF8Encoding(false, true)))
                        {
                            reader.ReadLine();
                            r = reader.CurrentEncoding;
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Encoding.Default is the system's active code page on .NET Framework but
                        // UTF-8 on .NET Core and later.
                        r = Encoding.Default;
                    }
                    catch (Exception)
                    {
                        r = new UTF8Encoding(false);
                    }
                }
            }
            return r;
        }


        /// <summary>
        /// Same detection on an open stream, which must be readable and seekable: it reads four
        /// bytes and rewinds. leaveOpen keeps the caller's stream open after the trial reader is
        /// disposed.
        /// </summary>
        public static Encoding GetEncoding(System.IO.Stream stream, ref bool bHasBom)
        {
            bHasBom = false;
            Encoding r;

            // *** Detect byte order mark if any - otherwise assume default
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, 4);
            stream.Seek(0, SeekOrigin.Begin);

            if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76) { bHasBom = true; r = Encoding.UTF7; }
            else if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf) { bHasBom = true; r = Encoding.UTF8; }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff) { bHasBom = true; r = new UTF32Encoding(true, true); }
            else if (buffer[2] == 0 && buffer[3] == 0 && buffer[1] == 0xfe && buffer[0] == 0xff) { bHasBom = true; r = new UTF32Encoding(false, true); }
            else if (buffer[0] == 0xff && buffer[1] == 0xfe) { bHasBom = true; r = new UnicodeEncoding(false, true); }
            else if (buffer[0] == 0xfe && buffer[1] == 0xff) { bHasBom = true; r = new UnicodeEncoding(true, true); }
            else
            {
                try
                {
                    using (StreamReader reader = new StreamReader(stream, new UTF8Encoding(false, true), true, 1024, true))
                    {
                        reader.ReadLine();
                        r = reader.CurrentEncoding;
                    }
                }
                catch (ArgumentException)
                {
                    r = Encoding.Default;
                }
                catch (Exception)
                {
                    r = new UTF8Encoding(false);
                }
                // Rewinds so the caller reads from the start, however far the trial reader
                // advanced.
                stream.Seek(0, SeekOrigin.Begin);
            }
            return r;
        }

        /// <summary>
        /// Returns the digest as lowercase hexadecimal, two characters per byte, so an MD5 result
        /// is always 32 characters.
        /// </summary>
        public static string GetMd5Hash(MD5 md5Hash, byte[] input)
        {

            // Compute the hash of the input bytes.
            byte[] data = md5Hash.ComputeHash(input);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Verify a hash against a string.
        static bool VerifyMd5Hash(MD5 md5Hash, byte[] input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Ordinal case-insensitive comparison accepts an uppercase hex digest as well as the
            // lowercase one produced above.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Maps a TaltaLinStatus value to a user-facing message. UNKNOWN (-9999), which the
        /// encryptor uses for unexpected exceptions, has no case of its own and gets the default
        /// text, as does any unlisted code.
        /// </summary>
        public static string GetMessageByLastErrorCode(int lastErrorCode)
        {
            string errMessage = "未知的或者是內部錯誤";
            switch (lastErrorCode)
            {
                // Literal 0 is TaltaLinStatus.SUCCESS.
                case 0:
                    errMessage = "成功";
                    break;
                case (int)TaltaLinStatus.ARG_ERROR:
                    errMessage = "參數錯誤";
                    break;
                case (int)TaltaLinStatus.NotSupportedPlatform:
                    errMessage = "目前平台沒有支援的金鑰大小";
                    break;
                case (int)TaltaLinStatus.CryptographicException:
                    errMessage = "密碼編譯服務供應者 (CSP) 無法取得-或-金鑰已損毀，可能產生無效的資料流填補";
                    break;
                case (int)TaltaLinStatus.InvalidOperationException:
                    errMessage = "找到不符合 FIPS 標準的演算法";
                    break;
                case (int)TaltaLinStatus.ArgumentOutOfRangeException:
                    errMessage = "加解密的串流 offset 參數小於零-或-count 參數小於零";
                    break;
                case (int)TaltaLinStatus.ArgumentException:
                    errMessage = "加解密的串流不能滿足預期的操作";
                    break;
                case (int)TaltaLinStatus.NotSupportedException:
                    errMessage = "目前的資料流無法寫入-或-最後的區塊已經轉換";
                    break;
                case (int)TaltaLinStatus.InvalidFileFormat:
                    errMessage = "找不到預期的文件標記, 這不是一個正確格式的文件";
                    break;
                default:
                    errMessage = "未知的或者是內部錯誤";
                    break;
            }

            return errMessage;
        }
    }
}
