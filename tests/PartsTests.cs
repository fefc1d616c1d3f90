/*
 * Drives three parts of the program from tests. The console installer is started under mono in a
 * detached tmux session, and its login and password are typed at its prompts while the pane is
 * polled for text. The updater's login form and update button are called through reflection on the
 * shared UI thread from Ui, which answers their message boxes and returns their texts. Update
 * tests first set the database's version function, then run in a temp directory holding copies of
 * the build's script files, and then read the dump and update.log left there. One more test checks
 * a class's ToString.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The Installer run in a pseudo-terminal, the Updater's login and update, and ElvoZoFENNOVEX.
/// </summary>
public class PartsTests {
    /// <summary>
    /// Build output directory; TempDir copies files from it and RunInstaller finds Installer.exe in
    /// it.
    /// </summary>
    static string Here = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Each call makes a fresh directory named with a new GUID, so runs never share files;
    /// File.Copy throws if a named file is absent from the output, and with no names the directory
    /// stays empty.
    /// </summary>
    internal static string TempDir(params string[] files) {
        var dir = Path.Combine(Path.GetTempPath(), "elvozo-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (var f in files) File.Copy(Path.Combine(Here, f), Path.Combine(dir, f));
        return dir;
    }

    /// <summary>
    /// Standard output is read to its end before WaitForExit, so a large pane capture cannot fill
    /// the pipe and block tmux.
    /// </summary>
    static string Tmux(string args) {
        var si = new ProcessStartInfo("tmux", args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
        // tmux passes "ł" on only under a locale that the C library has.
        si.EnvironmentVariables["LC_ALL"] = "C.UTF-8";
        var p = Process.Start(si);
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>The Installer in a tmux terminal, its answers typed at its prompts.</summary>
    static string RunInstaller(string password) {
        // The session starts in dir through -c, so the installer finds this cmd.sql with its two
        // statements; the success test expects the count 2.
        var dir = TempDir();
        File.WriteAllText(Path.Combine(dir, "cmd.sql"), "SELECT 1;\nCREATE TEMP TABLE t (a int);\n");
        var session = "installer" + Guid.NewGuid().ToString("N");
        // The pane is 100 by 20, and "sleep 30" keeps it open after the installer exits so its
        // last screen can still be captured.
        Tmux("new-session -d -s " + session + " -x 100 -y 20 -c " + dir + " \"mono '" + Path.Combine(Here, "Installer.exe") + "'; sleep 30\"");
        string screen = "";
        // Polls the pane every 100 ms, at most 100 times (about 10 s), and keeps the last capture
        // in screen so a failed Assert prints it.
        Func<string, bool> waitFor = text => {
            for (int i = 0; i < 100 && !(screen = Tmux("capture-pane -p -t " + session)).Contains(text); i++) System.Threading.Thread.Sleep(100);
            return screen.Contains(text);
        };
        try {
            Assert.True(waitFor("Login:"), screen);
            Tmux("send-keys -t " + session + " elvozo Enter");
            Assert.True(waitFor("Hasło:"), screen);
            // The password goes into the tmux command line as one argument, so it must be a single
            // word; Enter is sent as a key name.
            Tmux("send-keys -t " + session + " " + password + " Enter");
            // Both the right and the wrong password tests expect this closing text, so the run is
            // awaited until it appears.
            Assert.True(waitFor("Zamykanie..."), screen);
            return screen;
        } finally {
            // Runs even after a failed Assert, so no installer is left waiting for input.
            Tmux("kill-session -t " + session);
        }
    }

    [Fact]
    public void Installer_RunsEachLineOfCmdSql() {
        var output = RunInstaller("elvozo");
        Assert.Contains("Połączono!", output);
        Assert.Contains("Pomyślnie zaktualizowano (2)", output);
    }

    [Fact]
    public void Installer_RefusesWrongLogin() {
        var output = RunInstaller("zle");
        Assert.Contains("Błędny login lub hasło!", output);
        Assert.DoesNotContain("Połączono!", output);
    }

    [Fact]
    public void Updater_LoginRefusesEmptyAndWrongAndLetsTheRightOneIn() {
        // Checked once outside the form, before the form's click handler is tried.
        Assert.True(Updater.PGCmd.TryLogin("elvozo", "elvozo"));
        Assert.Contains("PostgreSQL", Updater.PGCmd.PGVersion);
        Ui.Run(() => {
            var login = new Updater.Login();
            var tlogin = Ui.Field<TextBox>(login, "tlogin");
            var tpass = Ui.Field<TextBox>(login, "tpass");
            Action click = () => Ui.Call(login, "blogin_Click", null, EventArgs.Empty);
            // With both boxes empty, exactly one dialog opens; only its caption part is checked.
            Assert.Contains("Pusty Login/Hasło|", Ui.Answer(click).Single());
            tlogin.Text = "elvozo";
            tpass.Text = "zle";
            Assert.Contains("Nieudane logowanie|Błędny login lub hasło!", Ui.Answer(click).Single());
            // A wrong password leaves DialogResult Abort, and the right one gives no dialog and
            // OK.
            Assert.Equal(DialogResult.Abort, login.DialogResult);
            tpass.Text = "elvozo";
            Assert.Empty(Ui.Answer(click));
            Assert.Equal(DialogResult.OK, login.DialogResult);
        });
    }

    /// <summary>
    /// Replaces the SQL function elvozo() with one returning the given text; after an update the
    /// test expects it to return 1.7.0.0.
    /// </summary>
    static void SetVersion(string version) {
        ElvoZo.Server.Command("CREATE OR REPLACE FUNCTION elvozo() RETURNS text AS $$ SELECT '" + version + "'::text $$ LANGUAGE sql;").ExecuteNonQuery();
    }

    /// <summary>Clicks Update in a new Updater window working in dir; returns the dialogs' texts.</summary>
    static string[] Update(string dir, DialogResult answer) {
        string[] dialogs = null;
        // CurrentDirectory is process-wide: the updater works in dir, where it finds script and
        // clean and leaves the dump and update.log, and it is restored in finally.
        var cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        // The logger is cleared before each click and disposed after it, so update.log is closed
        // before the test reads it.
        Updater.Logger.logger = null;
        try {
            Ui.Run(() => {
                var u = new Updater.Updater();
                // Sets the private user and pass fields directly, skipping the login form.
                foreach (var f in new[] { "user", "pass" }) typeof(Updater.Updater).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(u, "elvozo");
                dialogs = Ui.Answer(() => Ui.Call(u, "bupdate_Click", null, EventArgs.Empty), answer).ToArray();
                Updater.Logger.logger.Dispose();
            });
        } finally {
            Environment.CurrentDirectory = cwd;
        }
        return dialogs;
    }

    [Fact]
    public void Updater_UpdatesAnOlderDatabaseWithoutAsking() {
        var dir = TempDir("script", "clean");
        // Each file prints more than a pipe holds; psql is stopped after a while if it isn't read.
        File.AppendAllText(Path.Combine(dir, "script"), "SELECT repeat('x', 100000);\n");
        File.AppendAllText(Path.Combine(dir, "clean"), "SELECT repeat('y', 100000);\n");
        // An older version, so the update runs with no question; Assert.Empty shows that no dialog
        // opened.
        SetVersion("1.6.0.0");
        // A one-shot timer (period -1) fires after 20 s and kills every process whose name ends in
        // psql; using disposes it once Update returns.
        using (new System.Threading.Timer(_ => { foreach (var p in Process.GetProcesses().Where(q => q.ProcessName.EndsWith("psql"))) p.Kill(); }, null, 20000, -1))
            Assert.Empty(Update(dir, DialogResult.No));
        Assert.Equal("1.7.0.0", ElvoZo.Server.Command("SELECT elvozo();").ExecuteScalar());
        var dump = Directory.GetFiles(dir, "*.dump").Single();
        Assert.Contains("CREATE TABLE tdb.\"TestRules\"", File.ReadAllText(dump));
        var log = File.ReadAllText(Path.Combine(dir, "update.log"));
        Assert.Contains("Baza ElvoZo 1.6.0.0", log);
        Assert.Contains("Utworzono kopie zapasową (" + Path.GetFileName(dump) + ")", log);
        Assert.Contains("Pomyślnie zaktualizowano", log);
        Assert.Contains("Zakończono", log);
        // The whole 100000-character output of clean has to reach the log.
        Assert.Contains(new string('y', 100000), log);
    }

    [Fact]
    public void Updater_AsksWhenTheVersionIsTheSame_AndNoStops() {
        var dir = TempDir("script", "clean");
        SetVersion("1.7.0.0");
        // With the same version one question appears; No leaves no dump and an aborted log, and
        // Yes then makes exactly one dump.
        Assert.Contains("Baza już zaktualizowana|", Update(dir, DialogResult.No).Single());
        Assert.Empty(Directory.GetFiles(dir, "*.dump"));
        Assert.Contains("Przerwano.", File.ReadAllText(Path.Combine(dir, "update.log")));
        Assert.Contains("Baza już zaktualizowana|", Update(dir, DialogResult.Yes).Single());
        Assert.Single(Directory.GetFiles(dir, "*.dump"));
        Assert.Contains("Zakończono", File.ReadAllText(Path.Combine(dir, "update.log")));
    }

    [Fact]
    public void FixedMessage_PrintsTheMessage() {
        Assert.Equal("A kto nie czytal ten tromba!", new ElvoZo.FENNOVEX.FixedMessage().ToString());
    }
}
