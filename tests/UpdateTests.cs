using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// update.exe as a real process under Mono, started the way the launcher starts it (Login.UpdataProcess).
public class UpdateTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public void AppliesPatchesInVersionOrderAndRelaunches()
    {
        string tmp = Temp(), patch = "patch-" + Guid.NewGuid().ToString("N"), launcher = Path.Combine(Bin, patch, "launcher");
        Zip(tmp + "/dl/10_b.zip", patch + "/file.txt", "10");
        Zip(tmp + "/dl/9_a.zip", patch + "/launcher", "9", patch + "/file.txt", "9", patch + "/a.txt", "a");
        // The running launcher is a native program that the first patch replaces: its file cannot be
        // written (Text file busy) until it has ended, so the update goes on only once it has.
        Directory.CreateDirectory(Path.Combine(Bin, patch));
        File.Copy("/bin/sleep", launcher);
        try
        {
            string said = Run(tmp, launcher);
            Assert.InRange(said.IndexOf("LEAVE: System.Diagnostics.Process:Kill"), 0, said.IndexOf("LEAVE: update.RunProcese:UnzipReady"));
            Assert.Equal("9", File.ReadAllText(launcher));
            Assert.Equal("10", File.ReadAllText(Path.Combine(Bin, patch, "file.txt")));
            Assert.True(File.Exists(Path.Combine(Bin, patch, "a.txt")));
            Assert.Equal("10", File.ReadAllText(tmp + "/version"));
            Assert.True(File.Exists(tmp + "/relaunched"));
        }
        finally
        {
            Directory.Delete(tmp, true);
            if (Directory.Exists(Path.Combine(Bin, patch))) Directory.Delete(Path.Combine(Bin, patch), true);
        }
    }

    [Fact]
    public void EmptyDownloadFolderTellsAndCloses()
    {
        string tmp = Temp();
        try
        {
            Assert.Contains("001 沒有需要更新的文件！", Run(tmp));
            Assert.False(File.Exists(tmp + "/relaunched"));
            Assert.False(File.Exists(tmp + "/version"));
        }
        finally { Directory.Delete(tmp, true); }
    }

    static string Temp()
    {
        string tmp = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tmp + "/dl");
        return tmp;
    }

    static void Zip(string path, params string[] entries)
    {
        using (var zip = new ZipOutputStream(File.Create(path)))
            for (int i = 0; i < entries.Length; i += 2)
            {
                zip.PutNextEntry(new ZipEntry(entries[i]));
                byte[] data = Encoding.UTF8.GetBytes(entries[i + 1]);
                zip.Write(data, 0, data.Length);
            }
    }

    // Args: launcher pid (of running, a sleep), download folder, launcher path, version file. The
    // launcher path is a script that leaves a marker. Message boxes are answered with Return (xdotool)
    // until update.exe ends; Mono's --trace of MessageBox.Show tells what they said (and of the
    // launcher's Kill and UnzipReady, in what order they ended).
    static string Run(string tmp, string running = "sleep")
    {
        File.WriteAllText(tmp + "/launcher", "#!/bin/sh\ntouch '" + tmp + "/relaunched'\n");
        Process.Start("chmod", "+x " + tmp + "/launcher").WaitForExit();
        using (Process launcher = Process.Start(running, "120"))
        {
            var psi = new ProcessStartInfo("mono", "--trace=M:System.Windows.Forms.MessageBox:Show,M:System.Diagnostics.Process:Kill,M:update.RunProcese:UnzipReady "
                + Path.Combine(Bin, "update.exe") + " "
                + launcher.Id + " " + tmp + "/dl " + tmp + "/launcher " + tmp + "/version")
            { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = tmp; // no launcher's UpdateProcess.ini from this machine
            using (Process update = Process.Start(psi))
            {
                var said = update.StandardOutput.ReadToEndAsync();
                for (int i = 0; i < 60 && !update.WaitForExit(1000); i++)
                    Process.Start("xdotool", "mousemove --polar 0 0 key Return").WaitForExit();  // keys go to the window under the pointer
                bool ended = update.WaitForExit(0);
                if (!ended) update.Kill();
                if (!launcher.HasExited) launcher.Kill();
                Assert.True(ended, "update.exe did not close");
                return said.Result;
            }
        }
    }
}
