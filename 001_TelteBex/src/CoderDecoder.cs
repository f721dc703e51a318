/*
 * Encrypts and decrypts byte arrays with AES, DES, RC2, TripleDES or RSA, picked by the
 * EncoderType argument of each call. An Encoder keeps a key and an IV as strings, either given to
 * its constructor or replaced by GenerateKey. Encrypt and Decrypt decode those strings again on
 * every call, so both directions need the same strings and the same type. Block ciphers push the
 * input through a write-mode CryptoStream into a MemoryStream, while RSA handles the whole array
 * in one call. Progress goes to an optional callback, and listed framework exceptions are rethrown
 * as TaltaLin with a status and a message.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace TelteBex {
    /// <summary>
    /// Only a container: the enum and the nested Encoder hold all the behaviour, and CoderDecoder
    /// itself has no state.
    /// </summary>
    public class CoderDecoder {

        // Enum Type
        public enum EncoderType {
            /// <summary>
            /// DEFAULT has the same value as AES, so passing DEFAULT takes every AES branch. MD5
            /// through SHA512 have no case in any switch below, so GenerateKey leaves the key
            /// unchanged for them and Encrypt or Decrypt throws TaltaLin with ARG_ERROR.
            /// </summary>
            AES, DES, RC2, TripleDES, RSA, MD5, SHA1, SHA256, SHA384, SHA512, DEFAULT = AES
        }

        // To Encrypt or Decrypt
        public class Encoder {

            // Variables
            string Key { get; set; }
            /// <summary>
            /// For the four block ciphers, Key and IV are Base64 text of raw bytes. For RSA, Key
            /// holds the XML key string and IV is not read. Neither property has an accessor
            /// outside the class, so a key made by GenerateKey can only be used through the same
            /// instance.
            /// </summary>
            string IV { get; set; }
            EncoderType encoderType { get; set; }

            // Initializetion
            public Encoder(EncoderType type, string InitialVector, string UsingKey) {
                // The constructor stores the strings without checking them. A bad value only shows
                // up later in Encrypt or Decrypt: null reaches the ArgumentException handler
                // there, and malformed Base64 raises a FormatException that no handler catches.
                encoderType = type;
                IV = InitialVector;
                Key = UsingKey;
            }

            // 產生亂碼金鑰
            public void GenerateKey(EncoderType type) {
                // Overwrites both Key and IV with fresh values from the provider's default sizes.
                // AES gives a 32-byte key (44 Base64 characters) and a 16-byte IV (24 characters).
                switch (type) {
                    case EncoderType.AES:
                        using (var myAes = new AesCryptoServiceProvider() { }) {
                            myAes.GenerateIV(); // 產生亂碼初始向量
                            this.IV = Convert.ToBase64String(myAes.IV);
                            myAes.GenerateKey();// 產生亂碼金鑰
                            this.Key = Convert.ToBase64String(myAes.Key);
                        }
                        break;
                    case EncoderType.DES:
                        // DES uses an 8-byte key and an 8-byte IV, which encode to 12 Base64
                        // characters each.
                        using (var myDes = new DESCryptoServiceProvider() { }) {
                            myDes.GenerateIV(); // 產生亂碼初始向量
                            this.IV = Convert.ToBase64String(myDes.IV);
                            myDes.GenerateKey();// 產生亂碼金鑰
                            this.Key = Convert.ToBase64String(myDes.Key);
                        }
                        break;
                    case EncoderType.RC2:
                        // The RC2 provider defaults to a 128-bit key (16 bytes, 24 characters) and
                        // an 8-byte IV.
                        using (var myRC2 = new RC2CryptoServiceProvider() { }) {
                            myRC2.GenerateIV(); // 產生亂碼初始向量
                            this.IV = Convert.ToBase64String(myRC2.IV);
                            myRC2.GenerateKey();// 產生亂碼金鑰
                            this.Key = Convert.ToBase64String(myRC2.Key);
                        }
                        break;
                    case EncoderType.TripleDES:
                        // TripleDES defaults to a 24-byte key, which is 32 Base64 characters, and
                        // an 8-byte IV.
                        using (var myTripleDes = new TripleDESCryptoServiceProvider() { }) {
                            myTripleDes.GenerateIV(); // 產生亂碼初始向量
                            this.IV = Convert.ToBase64String(myTripleDes.IV);
                            myTripleDes.GenerateKey();// 產生亂碼金鑰
                            this.Key = Convert.ToBase64String(myTripleDes.Key);
                        }
                        break;
                    case EncoderType.RSA:
                        using (var myRSA = new RSACryptoServiceProvider() { }) {
                            // ToXmlString(true) includes the private parameters, so this one
                            // string serves both Encrypt and Decrypt. The provider's default key
                            // is 1024 bits.
                            this.IV = "";
                            this.Key = myRSA.ToXmlString(true);
                        }
                        break;
                    // For the hash types nothing is generated, and the previous Key and IV stay as
                    // they were.
                    default:
                        break;
                }
            }

            // 加密
            public byte[] Encrypt(EncoderType type, byte[] inputByteArray, UpdateProgressEventHandler progress_reporter = null) {
                // Every branch that does not throw assigns result, so a normal return never yields
                // null.
                byte[] result = null;
                // The callback receives 0, 30, 70 and 100 as IntPtr values. Only AES reports 30;
                // DES, RC2 and TripleDES report 0, 70 and 100, and RSA reports 0 and then 100.
                // Only this first call passes a non-null first argument.
                if (progress_reporter != null)
                    progress_reporter("加密中 ... ", "準備工作 ... ", new IntPtr(0));
                try {
                    // The algorithm comes from the type argument of this call. Decrypt must get
                    // the same type, or the key bytes will not fit the provider.
                    switch (type) {
                        case EncoderType.AES:
                            System.Security.Cryptography.AesCryptoServiceProvider AES = new System.Security.Cryptography.AesCryptoServiceProvider();
                            using (AES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                if (progress_reporter != null)
                                    progress_reporter(null, "相關數據完成 ... ", new IntPtr(30));
                                using (MemoryStream msEncrypt = new MemoryStream()) {
                                    // These providers default to CBC mode with PKCS7 padding, so
                                    // the output is rounded up to whole 16-byte blocks. For
                                    // example, 20 input bytes give 32, 32 give 48 because a full
                                    // padding block is added, and 0 give 16.
                                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, AES.CreateEncryptor(key, IV), CryptoStreamMode.Write)) {
                                        csEncrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        // Writes the padded last block now, so the 70 report comes
                                        // only after all the ciphertext is in msEncrypt.
                                        csEncrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "加密數據完成 ... ", new IntPtr(70));
                                    }
                                    // Disposing the CryptoStream also closes msEncrypt, but
                                    // MemoryStream.ToArray still works on a closed stream, so the
                                    // bytes can be read here.
                                    result = msEncrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "加密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.DES:
                            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                            using (DES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msEncrypt = new MemoryStream()) {
                                    // This is the same write-then-flush pattern with 8-byte
                                    // blocks, so 20 input bytes give 24. It sends no 30 report.
                                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, DES.CreateEncryptor(key, IV), CryptoStreamMode.Write)) {
                                        csEncrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        csEncrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "加密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msEncrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "加密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.RC2:
                            System.Security.Cryptography.RC2CryptoServiceProvider RC2 = new System.Security.Cryptography.RC2CryptoServiceProvider();
                            using (RC2) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msEncrypt = new MemoryStream()) {
                                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, RC2.CreateEncryptor(key, IV), CryptoStreamMode.Write)) {
                                        csEncrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        csEncrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "加密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msEncrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "加密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.TripleDES:
                            System.Security.Cryptography.TripleDESCryptoServiceProvider TripleDES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                            using (TripleDES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msEncrypt = new MemoryStream()) {
                                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, TripleDES.CreateEncryptor(key, IV), CryptoStreamMode.Write)) {
                                        csEncrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        csEncrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "加密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msEncrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "加密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.RSA:
                            var RSA = new RSACryptoServiceProvider();
                            using (RSA) {
                                // The XML string supplies the modulus and exponent and, if
                                // present, the private parameters.
                                RSA.FromXmlString(this.Key);
                                // false selects PKCS#1 v1.5 padding. With the default 1024-bit
                                // key, at most 128 − 11 = 117 input bytes fit, and the output is
                                // always 128 bytes. Longer input raises a CryptographicException,
                                // which is rethrown below.
                                result = RSA.Encrypt(inputByteArray, false);
                                if (progress_reporter != null)
                                    progress_reporter(null, "加密工作完成 ... ", new IntPtr(100));
                            }
                            break;
                        default:
                            // TaltaLin derives from Exception and matches none of the catch
                            // clauses below, so this exception leaves the method unchanged.
                            throw new TaltaLin(TaltaLinStatus.ARG_ERROR, "參數錯誤");
                    }
                } catch (System.PlatformNotSupportedException emsg) {
                    // The clauses go from most to least specific. PlatformNotSupportedException
                    // must come before NotSupportedException, and ArgumentOutOfRangeException
                    // before ArgumentException, because each is a subclass and C# rejects a
                    // base-type catch placed before its derived type. Only the original message
                    // text is carried into the TaltaLin.
                    throw new TaltaLin(TaltaLinStatus.NotSupportedPlatform, "目前平台沒有支援的金鑰大小 : " + emsg.Message);
                } catch (System.Security.Cryptography.CryptographicException emsg) {
                    // This catches bad key or IV sizes from the provider and RSA input that is too
                    // long; in Decrypt it also catches bad padding.
                    throw new TaltaLin(TaltaLinStatus.CryptographicException, "密碼編譯服務供應者 (CSP) 無法取得-或-金鑰已損毀，可能產生無效的資料流填補 : " + emsg.Message);
                } catch (System.InvalidOperationException emsg) {
                    throw new TaltaLin(TaltaLinStatus.InvalidOperationException, "找到不符合 FIPS 標準的演算法 : " + emsg.Message);
                } catch (System.ArgumentOutOfRangeException emsg) {
                    throw new TaltaLin(TaltaLinStatus.ArgumentOutOfRangeException, "加解密的串流 offset 參數小於零-或-count 參數小於零 : " + emsg.Message);
                } catch (System.ArgumentException emsg) {
                    // This also covers ArgumentNullException, for example when Key or IV is null
                    // and Convert.FromBase64String rejects it.
                    throw new TaltaLin(TaltaLinStatus.ArgumentException, "加解密的串流不能滿足預期的操作 : " + emsg.Message);
                } catch (System.NotSupportedException emsg) {
                    throw new TaltaLin(TaltaLinStatus.NotSupportedException, "目前的資料流無法寫入-或-最後的區塊已經轉換 : " + emsg.Message);
                }
                return result;
            }

            // 解密
            public byte[] Decrypt(EncoderType type, byte[] inputByteArray, UpdateProgressEventHandler progress_reporter = null) {
                // Mirrors Encrypt but uses CreateDecryptor. The input must be Encrypt's output for
                // the same type, Key and IV.
                byte[] result = null;
                if (progress_reporter != null)
                    progress_reporter("解密中 ...", "準備工作 ... ", new IntPtr(0));
                try {
                    switch (type) {
                        case EncoderType.AES:
                            System.Security.Cryptography.AesCryptoServiceProvider AES = new System.Security.Cryptography.AesCryptoServiceProvider();
                            using (AES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                if (progress_reporter != null)
                                    progress_reporter(null, "相關數據完成 ... ", new IntPtr(30));
                                using (MemoryStream msDecrypt = new MemoryStream()) {
                                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, AES.CreateDecryptor(key, IV), CryptoStreamMode.Write)) {
                                        csDecrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        // Checks and strips the PKCS7 padding, so the 32 bytes
                                        // from a 20-byte AES plaintext come back as 20 bytes. A
                                        // wrong key or IV usually fails here as a
                                        // CryptographicException about invalid padding.
                                        csDecrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "解密數據完成 ... ", new IntPtr(70));
                                    }
                                    // As in Encrypt, ToArray reads the plaintext after the
                                    // CryptoStream has closed the stream.
                                    result = msDecrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "解密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.DES:
                            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
                            using (DES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msDecrypt = new MemoryStream()) {
                                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, DES.CreateDecryptor(key, IV), CryptoStreamMode.Write)) {
                                        csDecrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        // DES, RC2 and TripleDES decrypt in 8-byte blocks, so
                                        // their input length has to be a multiple of 8.
                                        csDecrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "解密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msDecrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "解密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.RC2:
                            System.Security.Cryptography.RC2CryptoServiceProvider RC2 = new System.Security.Cryptography.RC2CryptoServiceProvider();
                            using (RC2) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msDecrypt = new MemoryStream()) {
                                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, RC2.CreateDecryptor(key, IV), CryptoStreamMode.Write)) {
                                        csDecrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        csDecrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "解密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msDecrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "解密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.TripleDES:
                            System.Security.Cryptography.TripleDESCryptoServiceProvider TripleDES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                            using (TripleDES) {
                                byte[] key = Convert.FromBase64String(this.Key);
                                byte[] IV = Convert.FromBase64String(this.IV);
                                using (MemoryStream msDecrypt = new MemoryStream()) {
                                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, TripleDES.CreateDecryptor(key, IV), CryptoStreamMode.Write)) {
                                        csDecrypt.Write(inputByteArray, 0, inputByteArray.Length);
                                        csDecrypt.FlushFinalBlock();
                                        if (progress_reporter != null)
                                            progress_reporter(null, "解密數據完成 ... ", new IntPtr(70));
                                    }
                                    result = msDecrypt.ToArray();
                                    if (progress_reporter != null)
                                        progress_reporter(null, "解密工作完成 ... ", new IntPtr(100));
                                }
                            }
                            break;
                        case EncoderType.RSA:
                            var RSA = new RSACryptoServiceProvider();
                            using (RSA) {
                                // Decryption needs the private parameters; a key string made by
                                // GenerateKey contains them because it was exported with true.
                                RSA.FromXmlString(this.Key);
                                // The input must be one RSA block, which is 128 bytes for a
                                // 1024-bit key, and the padding flag must match Encrypt's false.
                                result = RSA.Decrypt(inputByteArray, false);
                                if (progress_reporter != null)
                                    progress_reporter(null, "解密工作完成 ... ", new IntPtr(100));
                            }
                            break;
                        default:
                            // The hash types and any other value end here, as in Encrypt.
                            throw new TaltaLin(TaltaLinStatus.ARG_ERROR, "參數錯誤");
                    }
                } catch (System.PlatformNotSupportedException emsg) {
                    throw new TaltaLin(TaltaLinStatus.NotSupportedPlatform, "目前平台沒有支援的金鑰大小 : " + emsg.Message);
                } catch (System.Security.Cryptography.CryptographicException emsg) {
                    throw new TaltaLin(TaltaLinStatus.CryptographicException, "密碼編譯服務供應者 (CSP) 無法取得-或-金鑰已損毀，可能產生無效的資料流填補 : " + emsg.Message);
                } catch (System.InvalidOperationException emsg) {
                    throw new TaltaLin(TaltaLinStatus.InvalidOperationException, "找到不符合 FIPS 標準的演算法 : " + emsg.Message);
                } catch (System.ArgumentOutOfRangeException emsg) {
                    throw new TaltaLin(TaltaLinStatus.ArgumentOutOfRangeException, "加解密的串流 offset 參數小於零-或-count 參數小於零 : " + emsg.Message);
                } catch (System.ArgumentException emsg) {
                    throw new TaltaLin(TaltaLinStatus.ArgumentException, "加解密的串流不能滿足預期的操作 : " + emsg.Message);
                } catch (System.NotSupportedException emsg) {
                    throw new TaltaLin(TaltaLinStatus.NotSupportedException, "目前的資料流無法寫入-或-最後的區塊已經轉換 : " + emsg.Message);
                }
                // Returns the plaintext produced by whichever branch ran.
                return result;
            }
        }
    }
}
