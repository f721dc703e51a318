/*
 * Runs the update check end to end: the ConsolePPUpdate program reads a server folder inside a
 * temporary folder made for each test instance, and Start and ProcessReturnEvent report the
 * outcome. The tests also cover the dialog strings for each language, the language-ID table and
 * nested folder copying. Each instance gets its own folder and its own mutex key, so checks in
 * different tests never share a key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PPUpdateProc;
using Sollano.Tools.Mlang;
using Sollano.Update;
using Xunit;

public class PPUpdateProcTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("ppupdate").FullName;
    /// <summary>
    /// A new GUID for each instance keeps the named mutex apart from any other check that runs at
    /// the same time.
    /// </summary>
    private readonly string key = "PPTest_" + Guid.NewGuid().ToString("N");

    // The stand-in ConsolePPUpdate plays the update server from this folder.
    public PPUpdateProcTests() => Environment.SetEnvironmentVariable("PPUPDATE_SERVER_FOLDER", Path.Combine(folder, "server"));

    public void Dispose() => Directory.Delete(folder, true);

    private Class_PPLiveUpdate NewCheck(string program = null) => new Class_PPLiveUpdate
    {
        m_ID = "PPTest",
        m_Version = "1.0.2.4",
        m_ConsolePPUpdateExe = program ?? Path.Combine(AppContext.BaseDirectory, "ConsolePPUpdate"),
        m_FilePath = Path.Combine(folder, "download"),
    };

    /// <summary>
    /// Call this before Start, because Run raises the event on its own thread and a quick check
    /// could finish before a later subscription. TrySetResult also ignores a second report.
    /// </summary>
    private static Task<int> Returned(Class_PPLiveUpdate check)
    {
        var returned = new TaskCompletionSource<int>();
        check.ProcessReturnEvent += (sender, code) => returned.TrySetResult(code);
        return returned.Task;
    }

    [Fact]
    public void CheckDownloadsANewerVersionAndReadsItsDescription()
    {
        // The offer folder is named after m_ID, the same way ConsolePPUpdate looks it up.
        string offer = Directory.CreateDirectory(Path.Combine(folder, "server", "PPTest")).FullName;
        File.WriteAllText(Path.Combine(offer, "Update.ini"),
            "{\"m_Version\":\"1025\",\"m_MessageLst\":{\"datas\":[{\"language_code\":\"1033\",\"memo\":\"Fixes\"},{\"language_code\":\"2052\",\"memo\":\"修复\"}]}}");
        File.WriteAllText(Path.Combine(offer, "Setup.exe"), "setup");

        Class_PPLiveUpdate check = NewCheck();
        Task<int> returned = Returned(check);
        // Start returns 1 as soon as the process is running, and the exit code arrives later
        // through the event, so the wait is bounded.
        Assert.Equal(1, check.Start(key));
        Assert.True(returned.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK, returned.Result);

        // A successful check copies Update.ini and Setup.exe into m_FilePath, which is where
        // GetIniFileName and GetUpdateFileName point.
        Class_Update_Ini ini = check.GetIniInfo(check.GetIniFileName());
        Assert.Equal("1025", ini.m_Version);
        Assert.Equal(new[] { "1033", "2052" }, ini.m_MessageLst.datas.Select(m => m.language_code));
        Assert.Equal("修复", ini.m_MessageLst.datas[1].memo);
        Assert.Equal("setup", File.ReadAllText(check.GetUpdateFileName()));
        // For a missing file, the read throws inside GetIniInfo, and GetIniInfo returns null.
        Assert.Null(check.GetIniInfo(Path.Combine(folder, "missing.ini")));
    }

    [Fact]
    public void StartRefusesAHeldKeyAndAMissingProgramAndFreesTheKeyAfterwards()
    {
        // While this thread owns the key, Run's WaitOne(0) fails at once. The key is released
        // before disposal so the later checks can take it.
        using (var held = new Mutex(true, key))
        {
            Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX, NewCheck().Start(key));
            held.ReleaseMutex();
        }
        // A path with no program makes Process.Start throw. Start then waits for the worker, which
        // has already released the key, and returns the unknown-error code.
        Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW, NewCheck(Path.Combine(folder, "missing")).Start(key));

        Class_PPLiveUpdate check = NewCheck();
        Task<int> returned = Returned(check);
        // No server folder was created in this test, so the update program ends with its
        // cannot-connect code.
        Assert.Equal(1, check.Start(key));
        Assert.True(returned.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR, returned.Result);
    }

    [Fact]
    public void StopEndsARunningCheckAndFreesItsKey()
    {
        string slow = Path.Combine(folder, "slow.sh");
        // The script sleeps so the check stays running until Stop, and it needs the execute bit
        // before it can be started.
        File.WriteAllText(slow, "#!/bin/sh\nsleep 30\n");
        File.SetUnixFileMode(slow, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        Class_PPLiveUpdate check = NewCheck(slow);
        Task<int> returned = Returned(check);
        Assert.Equal(1, check.Start(key));
        // The first check's worker thread still holds the key, so a second Start is refused.
        Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX, NewCheck().Start(key));
        // Stop sets m_Stopped before killing the process, so Run reports APP_ABOUT instead of the
        // killed process's exit code.
        check.Stop();
        Assert.True(returned.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT, returned.Result);
        // The key is free again because Run releases the mutex in its finally block, before it
        // raises the event.
        Assert.Equal(1, NewCheck().Start(key));
    }

    [Fact]
    public void EveryLanguageHasTheDialogStringsAndAnUnknownIdFallsBackToItself()
    {
        var i18n = new PPI18N();
        foreach (PPI18N.Lang lang in Enum.GetValues<PPI18N.Lang>())
        {
            i18n.SetLang(lang);
            // A text that still starts with "PP_" is the ID itself, which is what the lookup
            // returns for an ID or language it lacks, as the last two asserts show.
            foreach (string text in new[] { i18n.Update, i18n.NotNow, i18n.NeverShow, i18n.ReleaseNote, i18n.TheLastVersion, i18n.IsReady2InstallNow })
                Assert.False(text.StartsWith("PP_"), lang + " lacks " + text);
        }
        i18n.SetLang(PPI18N.Lang.GERMAN);
        Assert.Equal("Aktualisieren", i18n.Update);
        Assert.Equal("Nicht jetzt", i18n.NotNow);
        Assert.Equal("PP_UNKNOWN", new MLG_PPUPDATEPROCLANG("ENGLISH").GetStringByID("PP_UNKNOWN"));
        Assert.Equal("PP_UPDATE", new MLG_PPUPDATEPROCLANG("KLINGON").GetStringByID("PP_UPDATE"));
    }

    [Fact]
    public void LanguagesMapToWindowsLanguageIds()
    {
        // The expected values follow the enum's declared order, and ENGLISH has no case of its
        // own, so it falls to the default, 1033.
        Assert.Equal(new[] { 2052, 1028, 1033, 1042, 1041, 1036, 1031, 1040, 3082 },
            Enum.GetValues<PPI18N.Lang>().Select(PPI18N.LangEnumToLangID));
        Assert.Equal(1033, PPI18N.LangEnumToLangID((PPI18N.Lang)42));
    }

    [Fact]
    public void CopyFolderCopiesFilesInSubfoldersItHasToCreate()
    {
        // Parent is the source folder. Only source holds the nested folder, so CopyFolder has to
        // create dest/nested itself.
        string source = Directory.CreateDirectory(Path.Combine(folder, "source", "nested")).Parent.FullName;
        File.WriteAllText(Path.Combine(source, "nested", "a.txt"), "nested");
        string dest = Directory.CreateDirectory(Path.Combine(folder, "dest")).FullName;
        UserDataUtil.CopyFolder(source, dest);
        Assert.Equal("nested", File.ReadAllText(Path.Combine(dest, "nested", "a.txt")));
    }
}

// UserDataUtil takes the user data folder from the program's App class, which is WPF's.
namespace PPUpdateProc
{
    /// <summary>
    /// This type carries only the one field that UserDataUtil reads, under the same name, so the
    /// tests build without the WPF application.
    /// </summary>
    static class App
    {
        public static string UserDataFolder = "";
    }
}
