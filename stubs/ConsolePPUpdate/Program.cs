// Stand-in for ConsolePPUpdate.exe, the update client program, and for the update server that it
// asks; it is neither. It plays the server from a local folder: the environment variable
// PPUPDATE_SERVER_FOLDER names it, else the folder UpdateServer next to this program. The folder
// offers a product in <folder>\<ProductID>\ with the update description Update.ini (JSON, as
// Class_Update_Ini reads it) and the setup Setup.exe.
//   ConsolePPUpdate.exe <ProductID> <Version> <DownloadFolder>
// It ends with a code of Sollano.Update.Class_PPLiveUpdate.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ConsolePPUpdate
{
    internal static class Program
    {
        private const int OK_NOUPDATE = 0;
        private const int OK_DOWNLOAD_OK = 1;
        private const int ERR_UNKNOW = 100;
        private const int ERR_CANT_CONNECT_TO_SVR = 103;

        private static int Main(string[] args)
        {
            if (args.Length != 3)
                return ERR_UNKNOW;
            string server = Environment.GetEnvironmentVariable("PPUPDATE_SERVER_FOLDER");
            if (string.IsNullOrEmpty(server))
                server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer");
            if (!Directory.Exists(server))
                return ERR_CANT_CONNECT_TO_SVR;

            string offer = Path.Combine(server, args[0]);
            string description = Path.Combine(offer, "Update.ini"), setup = Path.Combine(offer, "Setup.exe");
            if (!File.Exists(description) || !File.Exists(setup))
                return OK_NOUPDATE;
            Match version = Regex.Match(File.ReadAllText(description), "\"m_Version\"\\s*:\\s*\"([^\"]*)\"");
            if (!version.Success || VersionNumber(version.Groups[1].Value) <= VersionNumber(args[1]))
                return OK_NOUPDATE;

            Directory.CreateDirectory(args[2]);
            File.Copy(description, Path.Combine(args[2], "Update.ini"), true);
            File.Copy(setup, Path.Combine(args[2], "Setup.exe"), true);
            return OK_DOWNLOAD_OK;
        }

        // Versions are compared by their digits: "1.0.2.4" is 1024, below "1025".
        private static long VersionNumber(string version)
        {
            string digits = Regex.Replace(version, "[^0-9]", "");
            return digits.Length == 0 ? 0 : long.Parse(digits);
        }
    }
}
