// Speaks a text into a WAV file: <langId> <text> <out.wav>, and prints syvoza's result code.
using System;
using syvoza;

if (args.Length != 3 || !int.TryParse(args[0], out int langId))
{
    Console.Error.WriteLine("usage: <langId> <text> <out.wav>");
    return 2;
}
var tts = new syvoza_Class();
tts.Initialize();
int result = tts.TTSToAudioFile(langId, args[1], args[2]);
Console.WriteLine(result);
tts.Uninitialize();
return result == syvoza_Class.Err_Succeed ? 0 : 1;
