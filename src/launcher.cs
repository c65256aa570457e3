/*
 * Starts the game executable next to this launcher, passing on its own arguments, after first
 * installing any pending package update. Main checks for the executable, lets Activate move a
 * downloaded .new package into place, then requires the package before launching. Every failure
 * goes through Fail, which shows an error box and returns exit code 1. Success returns 0 without
 * waiting for the game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal static class Launcher
{
    const string Core = "SolvaRaCore.exe";
    const string Pck = "SolvaRaCore.pck";

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern int MessageBoxW(IntPtr h, string text, string caption, uint type);

    static int Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string exe = Path.Combine(dir, Core);
        string pck = Path.Combine(dir, Pck);

        if (!File.Exists(exe))
            return Fail("Arquivos do jogo incompletos. Instale o SolvaRa de novo.");

        // Runs before the package check, so an install that holds only the .new file still
        // launches once the move succeeds.
        Activate(dir, pck);

        if (!File.Exists(pck))
            return Fail("Pacote do jogo não encontrado. Instale o SolvaRa de novo.");

        StringBuilder sb = new StringBuilder();
        foreach (string a in args)
            sb.Append(sb.Length > 0 ? " " : "").Append(Quote(a));
        ProcessStartInfo psi = new ProcessStartInfo(exe, sb.ToString());
        psi.WorkingDirectory = dir;
        psi.UseShellExecute = false;
        try { Process.Start(psi); return 0; }
        catch (Exception e) { return Fail("Não foi possível abrir o jogo.\n" + e.Message); }
    }

    static void Activate(string dir, string pck)
    {
        string pending = pck + ".new";
        string old = pck + ".old";
        try
        {
            // Deletes leftover partial downloads and skips any file that cannot be removed.
            foreach (string p in Directory.GetFiles(dir, "*.pck.part")) { try { File.Delete(p); } catch { } }
        }
        catch { }
        if (!File.Exists(pending)) return;
        // Retries up to 60 times at 250 ms, about 15 seconds, while another process may
        // still hold the package. If every attempt fails, the .new file stays for the next run.
        for (int i = 0; i < 60; i++)
        {
            try
            {
                if (File.Exists(pck))
                    File.Replace(pending, pck, old, true);
                else
                    File.Move(pending, pck);
                return;
            }
            catch { Thread.Sleep(250); }
        }
    }

    /// <summary>
    /// Quotes one argument so that it reaches the game unchanged. Backslashes before a quote are
    /// doubled and get one extra escape, so a\"b becomes "a\\\"b". Trailing backslashes are doubled
    /// before the closing quote.
    /// </summary>
    static string Quote(string s)
    {
        StringBuilder q = new StringBuilder("\"");
        int slashes = 0;
        foreach (char ch in s)
        {
            if (ch == '\\') slashes++;
            else { if (ch == '"') q.Append('\\', slashes + 1); slashes = 0; }
            q.Append(ch);
        }
        return q.Append('\\', slashes).Append('"').ToString();
    }

    static int Fail(string msg)
    {
        MessageBoxW(IntPtr.Zero, msg, "SolvaRa", 0x10);
        return 1;
    }
}
