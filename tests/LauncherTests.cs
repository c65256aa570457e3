/*
 * Runs the launcher as a child process against a temporary game folder and checks its exit code
 * and combined output. Run builds each folder from files beside the test binaries. The tests then
 * check three behaviours: arguments reach the core unchanged, a pending package update is applied
 * first, and broken installs exit with code 1 and a Portuguese message.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class LauncherTests
{
    static readonly string Bin = AppContext.BaseDirectory;

    // Lays out a game folder with the launcher, the core stand-in (none when core is null, not
    // runnable when false) and the named files, each holding its name, then runs it from elsewhere.
    static (int Code, string Output, string Dir) Run(bool? core, string[] files, params string[] args)
    {
        // The trailing slash lets every later path be built by plain concatenation.
        string dir = Directory.CreateTempSubdirectory().FullName + "/";
        foreach (string f in new[] { "Launcher", "Launcher.dll", "Launcher.runtimeconfig.json", "user32.dll.so" })
            File.Copy(Bin + f, dir + f);
        if (core != null)
            File.Copy(Bin + "SolvaRaCore.exe", dir + "SolvaRaCore.exe");
        if (core == false)
            File.SetUnixFileMode(dir + "SolvaRaCore.exe", UnixFileMode.UserRead);
        foreach (string f in files)
            File.WriteAllText(dir + f, f + "\n");
        ProcessStartInfo psi = new ProcessStartInfo(dir + "Launcher", args);
        // The launcher is started from outside the game folder, so it must find its files without
        // relying on the current directory.
        psi.WorkingDirectory = Bin;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        using Process p = Process.Start(psi)!;
        // Reading stderr asynchronously while stdout is read avoids blocking if the child fills
        // one pipe. Stderr text always follows stdout text in the result.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd() + err.Result;
        p.WaitForExit();
        return (p.ExitCode, output, dir);
    }

    [Fact]
    public void StartsCoreInItsFolderWithArgumentsIntact()
    {
        // Each argument must arrive as exactly one argument. The expected output is the folder,
        // the package text, then each argument in brackets, including the empty one.
        var r = Run(true, new[] { "SolvaRaCore.pck" }, "a b", "say \"hi\"", @"c:\dir\", "");
        Assert.Equal(0, r.Code);
        Assert.Equal(r.Dir.TrimEnd('/') + "\nSolvaRaCore.pck\n[a b]\n[say \"hi\"]\n[c:\\dir\\]\n[]\n", r.Output);
    }

    [Fact]
    public void AppliesPendingUpdate()
    {
        // The .new file should replace the package, the old package should be kept as .pck.old,
        // and the .part leftovers should be removed.
        var r = Run(true, new[] { "SolvaRaCore.pck", "SolvaRaCore.pck.new", "x.pck.part" });
        Assert.EndsWith("\nSolvaRaCore.pck.new\n", r.Output);
        Assert.Equal("SolvaRaCore.pck\n", File.ReadAllText(r.Dir + "SolvaRaCore.pck.old"));
        Assert.False(File.Exists(r.Dir + "SolvaRaCore.pck.new") || File.Exists(r.Dir + "x.pck.part"));

        r = Run(true, new[] { "SolvaRaCore.pck.new" });
        Assert.EndsWith("\nSolvaRaCore.pck.new\n", r.Output);
        Assert.False(File.Exists(r.Dir + "SolvaRaCore.pck.new"));
    }

    [Fact]
    public void ReportsBrokenInstall()
    {
        var r = Run(null, new[] { "SolvaRaCore.pck" });
        Assert.Equal((1, "SolvaRa: Arquivos do jogo incompletos. Instale o SolvaRa de novo.\n"), (r.Code, r.Output));

        r = Run(true, new string[0]);
        Assert.Equal((1, "SolvaRa: Pacote do jogo não encontrado. Instale o SolvaRa de novo.\n"), (r.Code, r.Output));

        r = Run(false, new[] { "SolvaRaCore.pck" });
        Assert.Equal(1, r.Code);
        // Only the prefix is checked, because the rest of the message comes from the runtime.
        Assert.StartsWith("SolvaRa: Não foi possível abrir o jogo.\nAn error occurred", r.Output);
    }
}
