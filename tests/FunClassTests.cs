/*
 * Tests for the launcher's helpers, each on its own temporary folder or child process. Tests that
 * touch static paths (ProcessHeard's pid file, PublicData's user data folder) save the old values,
 * point them at a fresh folder and restore them in finally, since those statics are shared by the
 * whole test process. FunBrowser is run as a separate mono process, and the private GetClientKey
 * is reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using FunClass;
using Xunit;

public class FunClassTests
{
    private static string TempDir()
    {
        // The "N" format gives 32 hex digits with no dashes, so each call gets a folder no other
        // test uses; callers delete it themselves.
        string dir = Path.Combine(Path.GetTempPath(), "funclass-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static Process EndedProcess()
    {
        // Runs `true` and waits for it, so the returned Id belongs to a process that has already
        // ended and serves as a stale pid.
        Process ended = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
        ended.WaitForExit();
        return ended;
    }

    /// <summary>FunBrowser.exe with 001/FunBrowserHost's six arguments stays open while its host lives and ends after it.</summary>
    [Fact]
    public void FunBrowserClosesOnceTheHostHasEnded()
    {
        // The host lives about six seconds; its pid is the browser's last argument, so the
        // browser's lifetime is tied to it.
        Process host = Process.Start(new ProcessStartInfo("sleep", "6") { UseShellExecute = false });
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FunBrowser.exe") + "\" 0 about:blank skey authcode 100 " + host.Id)
        {
            UseShellExecute = false,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        };
        // MONO_IOMAP=all lets Mono map file path case and separators when the browser opens its
        // files.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process browser = Process.Start(start))
        {
            try
            {
                // 4000 ms is well inside the host's six seconds, so an exit here means the browser
                // did not wait for its host.
                Assert.False(browser.WaitForExit(4000), "FunBrowser ended while its host was running");
                host.WaitForExit();
                Assert.True(browser.WaitForExit(30000), "FunBrowser still open after its host ended");
                Assert.Equal(0, browser.ExitCode);
            }
            finally
            {
                // Kills a browser left running by a failed assert, so it does not outlive the test
                // run.
                if (!browser.HasExited)
                {
                    browser.Kill();
                }
            }
        }
    }

    /// <summary>user.ini as 001 CheckAutoLogin writes it (EnCdoe of one line) and reads it back (desDecrypt of line 1).</summary>
    [Fact]
    public void FunEncodeRoundTripsTheUserIniLine()
    {
        // The line holds a non-ASCII character, so the round trip also covers multi-byte text
        // through the file.
        string line = "username=player01 password=s3cret!字 usertype=quick auto=1";
        string file = Path.GetTempFileName();
        File.WriteAllText(file, FunEncode.EnCdoe(line), Encoding.UTF8);

        string stored;
        using (StreamReader reader = new StreamReader(file))
        {
            stored = reader.ReadLine();
        }
        File.Delete(file);
        // The stored line must differ from the input, showing the file does not hold the plain
        // text.
        Assert.NotEqual(line, stored);
        Assert.Equal(line, FunEncode.desDecrypt(stored));
    }

    /// <summary>The pid file update.exe and a second launcher check: live only while its process runs.</summary>
    [Fact]
    public void ProcessHeardTellsALivePidFileFromAStaleOne()
    {
        string dir = TempDir();
        string appdateDir = ProcessHeard.AppdateDir, processfile = ProcessHeard.Processfile;
        ProcessHeard.AppdateDir = dir;
        ProcessHeard.Processfile = Path.Combine(dir, "UpdateProcess.ini");
        try
        {
            ProcessHeard heard = new ProcessHeard();
            // No pid file exists yet in the fresh folder, so the check is false.
            Assert.False(heard.ReadProcessIdFile());
            heard.CreateProcessIdFile();
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), File.ReadAllText(ProcessHeard.Processfile));
            Assert.True(heard.ReadProcessIdFile());

            // A pid whose process has ended, and then an empty file, must both read as not live.
            File.WriteAllText(ProcessHeard.Processfile, EndedProcess().Id.ToString());
            Assert.False(heard.ReadProcessIdFile());
            File.WriteAllText(ProcessHeard.Processfile, "");
            Assert.False(heard.ReadProcessIdFile());
        }
        finally
        {
            ProcessHeard.AppdateDir = appdateDir;
            ProcessHeard.Processfile = processfile;
            Directory.Delete(dir, true);
        }
    }

    /// <summary>The account store through the SQL of 001 MultiUser, BoxForm and OBJDictionary.</summary>
    [Fact]
    public void BSQLHandleAddsListsAndDeletesAccounts()
    {
        string userDataDir = PublicData.UserDataDir;
        // Sends the account database to a fresh folder so the test starts with no accounts.
        PublicData.UserDataDir = TempDir() + Path.DirectorySeparatorChar;
        try
        {
            BSQLHandle sql = new BSQLHandle();
            foreach (string name in new[] { "alice", "bob" })
            {
                // Before each insert, the name must not be in the table yet.
                Assert.Equal(0, sql.GetDataTable("SELECT * FROM multiUser WHERE username= \"" + name + "\"").Rows.Count);
                sql.SQLiteInsertUpdateDelete("INSERT INTO multiUser ( username , password , isauto , ps )" +
                    "VALUES ( '" + name + "' ,'" + FunEncode.EnCdoe("pw-" + name) + "', '0' ,\"可用\");");
            }

            // A new handle opens the same file in the user's data folder.
            DataTable list = new BSQLHandle().GetDataTable("SELECT * FROM multiUser WHERE username != \"alice\" ORDER BY id DESC;");
            // The query leaves out alice, so bob is the only row.
            Assert.Equal(1, list.Rows.Count);
            Assert.Equal("bob", list.Rows[0]["username"].ToString());
            Assert.Equal("pw-bob", FunEncode.desDecrypt(list.Rows[0]["password"].ToString()));
            Assert.Equal("可用", list.Rows[0]["ps"].ToString());

            // The return value is the number of rows changed: 1 here, because only bob matches.
            Assert.Equal(1, sql.SQLiteInsertUpdateDelete("UPDATE multiUser SET isauto =1 , ps =\"使用中\" WHERE username= \"bob\""));
            Assert.Equal(0, sql.GetDataTable("SELECT * FROM multiUser WHERE isauto =0 AND username= \"bob\"").Rows.Count);
            // With no WHERE clause both rows change, so the count is 2.
            Assert.Equal(2, sql.SQLiteInsertUpdateDelete("UPDATE multiUser SET isauto =0 ,  ps =\"可用\";"));
            Assert.Equal(1, sql.GetDataTable("SELECT * FROM multiUser WHERE isauto =0 AND username= \"bob\"").Rows.Count);

            Assert.Equal(1, sql.SQLiteInsertUpdateDelete("DELETE FROM multiUser WHERE username= \"bob\""));
            // After bob is deleted, only alice is left.
            Assert.Equal(1, sql.GetDataTable("SELECT * FROM multiUser ORDER BY id DESC;").Rows.Count);
        }
        finally
        {
            // The folder is deleted before the field is restored, because the path is read from
            // the field.
            Directory.Delete(PublicData.UserDataDir, true);
            PublicData.UserDataDir = userDataDir;
        }
    }

    /// <summary>The auto log-in code: Md5(Base64(Sha256(String_Generate(sign))) + key), as 001 Login's GetClientKey builds it.</summary>
    [Fact]
    public void LoginSignatureIsStableAndFollowsThePassword()
    {
        // Sets the static user name and password, then calls the private GetClientKey on a new
        // AutoLogin.
        Func<string, string> sign = password =>
        {
            ObraRo.CheckAutoLogin.userName = "player01";
            ObraRo.CheckAutoLogin.passWord = password;
            return (string)typeof(ObraRo.AutoLogin).GetMethod("GetClientKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new ObraRo.AutoLogin(), null);
        };
        // The code takes in the time in seconds: the three are made within one second.
        string first, again, other;
        long second;
        // The key takes in the current second, so the loop retries if the second changed during
        // the three calls; all three then share one timestamp.
        do
        {
            second = PublicData.GetCookieTime();
            first = sign("secret");
            again = sign("secret");
            other = sign("secret2");
        }
        while (second != PublicData.GetCookieTime());
        // The same password in the same second must give the same key, and a different password
        // must give a different one.
        Assert.Equal(first, again);
        Assert.NotEqual(first, other);
    }
}
