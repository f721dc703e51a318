/*
 * Encrypts and decrypts byte buffers and text files through a CoderDecoder.Encoder built by init,
 * and reports every failure in a ServiceResult instead of throwing. init must run first, because
 * each other operation calls the coder field; without it the NullReferenceException comes back as
 * RetCode -9999. encryptFile puts Version and ProductID lines in front of the text, encrypts it
 * and returns Base64. WriteEncryptedStrToFile decodes that Base64 to raw bytes on disk, which is
 * the form decryptFile reads back and parses into ProductID, Version and KeyList. FileEncoding is
 * shared state: WriteDecryptedStrToFile writes with the encoding found by the last file operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TelteBex
{
    /// <summary>
    /// Progress callback passed unchanged to the coder's Encrypt and Decrypt; this class never
    /// invokes it itself.
    /// </summary>
    public delegate void UpdateProgressEventHandler(string mainTitle, string subTitle, IntPtr ptrValue);

    /// <summary>
    /// One instance holds one coder plus the header values of the last file it encrypted or
    /// decrypted, so overlapping file operations on the same instance overwrite each other's
    /// results.
    /// </summary>
    public class EncryptDecryptObj : IDisposable
    {
        /// <summary>
        /// Used as the IV when init gets no IV/key pair and the encoder type is unchanged; replaced
        /// when init receives both values.
        /// </summary>
        private string IV = "AOFUi+gpai+fBgaATp4RmQ==";
        private string Key = "slD34wKROgM9tErROwIiCttCAN2EBdyInAJqa86oyMw=";
        /// <summary>
        /// Starts at the enum's default value, so init's second branch runs only when the requested
        /// type differs from it or from the type of an earlier init.
        /// </summary>
        private CoderDecoder.EncoderType Type;
        CoderDecoder.Encoder coder = null;
        private string _productId = null;
        private string _version = null;
        /// <summary>
        /// Header labels; encryptFile writes them as "Label : value", and the readers match them
        /// case-insensitively at the start of a line.
        /// </summary>
        private string _productIdLeading = "ProductID";
        private string _versionLeading = "Version";
        /// <summary>
        /// Filled by decryptFile with one AppliableKey per line that is not a recognized header.
        /// The KeyList property hands out this same list, so a later decrypt or Dispose clears what
        /// a caller holds.
        /// </summary>
        List<AppliableKey> _keyList = null;
        public Version HeaderStructVersion
        {
            get
            {
                return _headerStructVersion;
            }
        }

        private Version _headerStructVersion { get; set; }

        public string ProductID { get { return _productId; } }
        public string Version { get { return _version; } }
        public List<AppliableKey> KeyList { get { return _keyList; } }

        /// <summary>
        /// When null, failures are still reported in the ServiceResult but nothing is logged.
        /// </summary>
        EnviObj envirObj = null;

        public EncryptDecryptObj()
        {
            _headerStructVersion = new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// Set by encryptFile from the source file and by decryptFile from the decrypted bytes.
        /// WriteDecryptedStrToFile reuses it and falls back to UTF-8 without BOM only while it is
        /// still null.
        /// </summary>
        Encoding FileEncoding;

        /// <summary>
        /// Three cases. With both IV and key given, the coder uses them. With either one missing
        /// and a new encoder type, a coder is built without them and GenerateKey is called for that
        /// type. Otherwise the coder is rebuilt from the current IV and Key fields. The environment
        /// object is replaced even with null, which turns logging off.
        /// </summary>
        public void init(CoderDecoder.EncoderType encoderType, string InitialVector = null, string AppliedKey = null, EnviObj envobj = null)
        {
            if (!String.IsNullOrEmpty(InitialVector) && !String.IsNullOrEmpty(AppliedKey))
            {
                IV = InitialVector;
                Key = AppliedKey;
                Type = encoderType;
                coder = new CoderDecoder.Encoder(Type, IV, Key);
            }
            else if (encoderType != this.Type)
            {
                Type = encoderType;
                coder = new CoderDecoder.Encoder(Type,null,null);
                coder.GenerateKey(Type);
            }
            else
            {
                coder = new CoderDecoder.Encoder(Type, IV, Key);
            }
            envirObj = envobj;
        }

        /// <summary>
        /// Encrypts raw bytes and returns them as Base64. Check Success rather than the out value:
        /// it is null after a TaltaLin failure but an empty string after any other exception.
        /// </summary>
        public ServiceResult encryptBuffer(byte[] inputContent, out string encryptedStr, UpdateProgressEventHandler progress_reporter)
        {
            ServiceResult result = new ServiceResult();
            try
            {
                byte[] content = coder.Encrypt(Type, inputContent, progress_reporter);
                encryptedStr = Convert.ToBase64String(content);
                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;
                return result;
            }
            catch (TaltaLin ce)
            {
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("加密錯誤, 原因 : {0}\r\n{1}", ce.Message, ce.StackTrace)
                    );

                result.Reserved = "";
                result.RetMsg = ce.Message;
                // A TaltaLin exception supplies its own status as RetCode, so
                // Utility.GetMessageByLastErrorCode can translate it; every other exception maps
                // to -9999.
                result.RetCode = (int)ce.ResponseStatus;
                result.Success = false;
                encryptedStr = null;
                return result;
            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                       string.Format("加密錯誤, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                   );
                encryptedStr = "";
                return result;
            }

        }
        /// <summary>
        /// Decrypts raw bytes with no header parsing and no encoding detection; decryptedContent is
        /// null on any failure.
        /// </summary>
        public ServiceResult decryptBuffer(byte[] encryptedContent, out byte[] decryptedContent, UpdateProgressEventHandler progress_reporter)
        {
            ServiceResult result = new ServiceResult();
            try
            {
                decryptedContent = coder.Decrypt(Type, encryptedContent, progress_reporter);

                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;
                return result;
            }
            catch (TaltaLin ce)
            {
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("解密錯誤, 原因 : {0}\r\n{1}", ce.Message, ce.StackTrace)
                    );

                result.Reserved = "";
                result.RetMsg = ce.Message;
                result.RetCode = (int)ce.ResponseStatus;
                result.Success = false;
                decryptedContent = null;
                return result;
            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                    string.Format("解密錯誤, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                );

                decryptedContent = null;
                return result;
            }

        }

        /// <summary>
        /// Header values are cleared first, so a failure leaves ProductID and Version null rather
        /// than showing an earlier file's values.
        /// </summary>
        public ServiceResult encryptFile(string sourceFile, string productName, string versionCode, out string encryptedStr, UpdateProgressEventHandler progress_reporter)
        {
            _productId = null;
            _version = null;

            ServiceResult result = new ServiceResult();
            encryptedStr = null;
            try
            {
                bool bHasBom = false;
                byte[] data = null;

                // The encoding comes from the file's byte order mark or from a trial UTF-8 read,
                // and the rewritten text is written back in that same encoding.
                FileEncoding = Utility.GetEncoding(sourceFile, ref bHasBom);

                using (FileStream fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long numBytes = fs.Length;
                    data = new byte[numBytes];
                    fs.Read(data, 0, (int)numBytes);
                    fs.Close();
                }

                _productId = productName;
                _version = versionCode;
                using (MemoryStream stream = new MemoryStream())
                {
                    using (MemoryStream sourceMemFile = new MemoryStream(data, false))
                    {
                        using (StreamReader reader = new StreamReader(sourceMemFile, FileEncoding))
                        {
                            // StreamWriter emits the encoding's preamble when it has one. A file
                            // read as UTF-8 with BOM therefore gets a BOM before the header, and
                            // decryptFile later uses that BOM to detect the encoding again.
                            using (StreamWriter writer = new StreamWriter(stream, FileEncoding))
                            {
                                if (HeaderStructVersion >= new Version(1, 0, 0, 0))
                                {
                                    writer.WriteLine(_versionLeading + " : " + _version);
                                    writer.WriteLine(_productIdLeading + " : " + _productId);
                                }

                                int lineNo = 0;
                                while (true)
                                {
                                    string line = reader.ReadLine();
                                    if (line == null) break;
                                    lineNo++;
                                    // Existing Version or ProductID lines among the first two
                                    // input lines are dropped, so re-encrypting a file that
                                    // already carries a header does not produce a second header.
                                    // Lines further down are kept even if they look like header
                                    // lines.
                                    if (lineNo < 3 && HeaderStructVersion >= new Version(1, 0, 0, 0))
                                    {
                                        if (line.StartsWith(_versionLeading + " : ", StringComparison.OrdinalIgnoreCase))
                                            continue;
                                        else if (line.StartsWith(_productIdLeading + " : ", StringComparison.OrdinalIgnoreCase))
                                            continue;
                                    }
                                    // Every line is trimmed and rewritten with the writer's line
                                    // ending, so leading and trailing whitespace and the original
                                    // line-break style are not kept.
                                    writer.WriteLine(line.Trim());
                                }

                                writer.Flush();
                            }
                        }
                    }
                    // Taken after the writer has been flushed and disposed, so the array holds the
                    // complete re-encoded text.
                    data = stream.ToArray();
                }

                byte[] encryptedData = coder.Encrypt(Type, data, progress_reporter);
                encryptedStr = Convert.ToBase64String(encryptedData);
                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;

            }
            catch (TaltaLin ce)
            {
                result.Reserved = "";
                result.RetMsg = ce.Message;
                result.RetCode = (int)ce.ResponseStatus;
                result.Success = false;

                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("加密錯誤, 原因 : {0}\r\n{1}", ce.Message, ce.StackTrace)
                    );
            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;

                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("加密錯誤, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                    );

            }

            return result;
        }

        private string ExtractContentFromBinData(byte[] inputData, Encoding FileEncoding, bool bCheckHeader)
        {
            if (_keyList == null) _keyList = new List<AppliableKey>();
            else _keyList.Clear();

            StringBuilder allContent = new StringBuilder();
            string productId = null;
            string version = null;
            using (MemoryStream sourceMemFile = new MemoryStream(inputData, false))
            {
                sourceMemFile.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(sourceMemFile, FileEncoding))
                {
                    String line = reader.ReadLine();

                    if (HeaderStructVersion >= new Version(1, 0, 0, 0))
                    {
                        // A blank or missing first line is neither parsed nor copied to the
                        // output.
                        if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
                        {
                            string[] splitted = line.Split(new char[] { ':' });
                            if (splitted.Length == 2 && splitted[0].Trim().IndexOf(_versionLeading, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                version = splitted[1].Trim();
                            }
                            else
                            {
                                AppliableKey ak = new AppliableKey(line);
                                _keyList.Add(ak);
                            }

                            allContent.AppendLine(line.Trim());
                        }

                        line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
                        {
                            string[] splitted = line.Split(new char[] { ':' });
                            if (splitted.Length == 2 && splitted[0].Trim().IndexOf(_productIdLeading, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                productId = splitted[1].Trim();
                            }
                            else
                            {
                                AppliableKey ak = new AppliableKey(line);
                                _keyList.Add(ak);
                            }

                            allContent.AppendLine(line.Trim());
                        }
                    }

                    // With checking on, a missing or blank version or product value aborts with a
                    // TaltaLin carrying InvalidFileFormat, which decryptFile reports in its
                    // ServiceResult.
                    if (bCheckHeader)
                    {
                        if (string.IsNullOrEmpty(productId) || string.IsNullOrWhiteSpace(productId)
                            || string.IsNullOrEmpty(version) || string.IsNullOrWhiteSpace(version))
                        {
                            throw new TaltaLin(TaltaLinStatus.InvalidFileFormat,
                                    "找不到預期的文件標記, 這不是一個正確格式的文件"
                                );
                        }
                    }
                    _productId = productId;
                    _version = version;

                    // Remaining lines go to the output trimmed, but each AppliableKey is built
                    // from the untrimmed line.
                    while (true)
                    {
                        line = reader.ReadLine();
                        if (line == null) break;
                        allContent.AppendLine(line.Trim());
                        AppliableKey ak = new AppliableKey(line);
                        _keyList.Add(ak);
                    }
                }
            }

            // Without header checking, the parsed values and keys are discarded and only the text
            // is returned; ProductID and Version end up null and KeyList empty.
            if (!bCheckHeader)
            {
                _productId = null;
                _version = null;
                if (_keyList != null)
                {
                    _keyList.Clear();
                }
            }

            return allContent.ToString();
        }

        /// <summary>
        /// Reads the file as raw ciphertext bytes, the layout WriteEncryptedStrToFile produces, not
        /// Base64 text. Decryption comes before encoding detection because the byte order mark sits
        /// inside the encrypted content. The detected encoding stays in FileEncoding for a later
        /// WriteDecryptedStrToFile.
        /// </summary>
        public ServiceResult decryptFile(string encryptFile, out string decryptedStr, UpdateProgressEventHandler progress_reporter, bool bCheckHeader=true)
        {
            ServiceResult result = new ServiceResult();
            decryptedStr = "";
            try
            {
                bool bHasBom = false;
                byte[] data = null;

                using (FileStream fs = new FileStream(encryptFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long numBytes = fs.Length;
                    data = new byte[numBytes];
                    fs.Read(data, 0, (int)numBytes);
                    fs.Close();
                }

                byte[] decryptedData = coder.Decrypt(Type, data, progress_reporter);

                using (MemoryStream decryptedMemFile = new MemoryStream(decryptedData, false))
                {
                    // The stream is only a probe that reads the first bytes and rewinds; the byte
                    // array itself is parsed afterwards.
                    FileEncoding = Utility.GetEncoding(decryptedMemFile, ref bHasBom);
                }

                decryptedStr = ExtractContentFromBinData(decryptedData, FileEncoding, bCheckHeader);

                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;

            }
            catch (TaltaLin ce)
            {
                result.Reserved = "";
                result.RetMsg = ce.Message;
                result.RetCode = (int)ce.ResponseStatus;
                result.Success = false;

                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("解密錯誤, 原因 : {0}\r\n{1}", ce.Message, ce.StackTrace)
                    );
            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;

                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("解密錯誤, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                    );

            }

            return result;
        }

        public ServiceResult encryptFile(string sourceFile, out string encryptedStr, UpdateProgressEventHandler progress_reporter)
        {
            return encryptFile(sourceFile, "Phone2PC", "1.0.0.0", out encryptedStr, progress_reporter);
        }

        /// <summary>
        /// Writes the text in the encoding of the last file operation, creating or truncating the
        /// output. With no earlier operation it uses UTF-8 without BOM.
        /// </summary>
        public ServiceResult WriteDecryptedStrToFile(string outputFileName, string decryptedStr)
        {
            ServiceResult result = new ServiceResult();
            try
            {
                using (FileStream outputFile = new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    if (FileEncoding == null)
                    {
                        FileEncoding = new UTF8Encoding(false);
                    }
                    using (StreamWriter writer = new StreamWriter(outputFile, FileEncoding))
                    {
                        writer.Write(decryptedStr);
                        writer.Flush();
                        outputFile.Flush();
                    }
                    outputFile.Close();
                }

                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;

            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;

                //寫檔錯誤
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("無法寫出解密內容, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                    );
            }

            return result;
        }

        /// <summary>
        /// Decodes the Base64 from encryptFile or encryptBuffer and writes the raw bytes. Malformed
        /// Base64 throws FormatException, which ends up as RetCode -9999.
        /// </summary>
        public ServiceResult WriteEncryptedStrToFile(string outputFileName, string encryptedStr)
        {
            ServiceResult result = new ServiceResult();
            try
            {
                byte[] all = Convert.FromBase64String(encryptedStr);
                using (FileStream outputFile = new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    outputFile.Write(all, 0, all.Length);
                    outputFile.Close();
                }

                result.Reserved = "";
                result.RetMsg = "";
                result.RetCode = 0;
                result.Success = true;

            }
            catch (Exception ex)
            {
                result.Reserved = "";
                result.RetMsg = ex.Message;
                result.RetCode = -9999;
                result.Success = false;

                //寫檔錯誤
                if (envirObj != null) WSLog.WriteLog(envirObj, "TelteBex", LOG_LEVEL.LL_SERIUS_ERROR,
                        string.Format("無法寫出加密內容, 原因 : {0}\r\n{1}", ex.Message, ex.StackTrace)
                    );

            }

            return result;
        }

        /// <summary>
        /// After Dispose the coder is gone, so any further operation fails with RetCode -9999 until
        /// init runs again. Header handling stays off for the rest of the instance's life because
        /// the header version is null, and a KeyList handed out earlier is emptied.
        /// </summary>
        public void Dispose()
        {
            if (coder != null)
            {
                coder = null;
            }
            if (_keyList != null)
            {
                _keyList.Clear();
                _keyList = null;
            }
            if (_headerStructVersion != null)
            {
                _headerStructVersion = null;
            }
        }
    }

}
