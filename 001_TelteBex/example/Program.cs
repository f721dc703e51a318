// Protects a plain key list with the built-in key, or reads a protected one back.
//   encrypt <plain key list> <out.enc> <productId>
//   decrypt <file.enc>
using System;
using TelteBex;

var crypto = new EncryptDecryptObj();
crypto.init(CoderDecoder.EncoderType.DEFAULT, null, null, null);
ServiceResult result;
if (args.Length == 4 && args[0] == "encrypt")
{
    result = crypto.encryptFile(args[1], args[3], "1.0.0.0", out string encrypted, null);
    if (result.Success)
        result = crypto.WriteEncryptedStrToFile(args[2], encrypted);
}
else if (args.Length == 2 && args[0] == "decrypt")
{
    result = crypto.decryptFile(args[1], out _, null, true);
    if (result.Success)
    {
        Console.WriteLine("Version : " + crypto.Version);
        Console.WriteLine("ProductID : " + crypto.ProductID);
        foreach (AppliableKey key in crypto.KeyList)
            Console.WriteLine(key.key1 + "\t" + key.key2);
    }
}
else
{
    Console.Error.WriteLine("usage: encrypt <plain key list> <out.enc> <productId> | decrypt <file.enc>");
    return 2;
}
if (!result.Success)
    Console.Error.WriteLine("RetCode " + result.RetCode + ": " + result.RetMsg);
return result.Success ? 0 : 1;
