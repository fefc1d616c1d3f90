/*
 * Drives ElvoZo through Ui helpers against the live database. The tests cover the settings upgrade
 * and restored bounds of the main window, a start of ElvoZo.exe under mono with a config lacking
 * LabelHeaderMode, a view moved into a Second window, and the Reguły Testów grid adding, editing,
 * refusing and deleting rules. They also cover TestRule.Find's choice of rule, and the hash, flag
 * and PSqlArrays helpers. All tests share tdb."TestRules", so each one types its own patterns
 * (^QA, ^QB, ^QC and so on) and checks them with Count.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElvoZo;
using ElvoZo.Model;
using Xunit;
using Rules = ElvoZo.View.TestRules.Main;

/// <summary>
/// ElvoZo's main window, its Second windows and the Reguły Testów view, with the rules they rest on.
/// </summary>
public class ElvoZoTests {
    /// <summary>
    /// The condition is pasted into the SQL as given, quotes included. PostgreSQL's count(*) is a
    /// bigint, hence the long cast.
    /// </summary>
    static long Count(string where) {
        return (long)Server.Command("SELECT count(*) FROM tdb.\"TestRules\" WHERE " + where + ";").ExecuteScalar();
    }

    /// <summary>A rule stored before the view first lists the rules.</summary>
    static ElvoZoTests() {
        // A static constructor runs once, before the type is first used, so ^QL is stored before
        // any test opens the view.
        Server.Command("INSERT INTO tdb.\"TestRules\" (pattern, description) VALUES ('^QL', 'Pompy QL');").ExecuteNonQuery();
    }

    /// <summary>A pattern typed into the grid's last row; returns the row's index.</summary>
    static int Add(Rules view, string pattern) {
        var dgv = Ui.Field<DataGridView>(view, "dgv");
        // The last row is the grid's empty new row, and typing a pattern into its column 1 creates
        // the rule.
        int row = dgv.Rows.Count - 1;
        Ui.Type(dgv, 1, row, pattern);
        return row;
    }

    [Fact]
    public void MainWindow_OpensWithItsMenuWhereItClosed_AndUpgradesTheSettingsFirst() {
        Ui.Run(() => {
            var settings = ElvoZo.Properties.Settings.Default;
            // Upgrade set to true makes the next Main take the upgrade path. That path replaces
            // "Auto" in HeaderlMode with "AODP" and writes "Upgrade from" to the log.
            settings.Upgrade = true;
            settings.HeaderlMode = "Auto";
            var main = new ElvoZo.Sys.Main();
            main.Show();
            Assert.False(settings.Upgrade);
            Assert.Equal("AODP", settings.HeaderlMode);
            Assert.Contains("Upgrade from", File.ReadAllText("elvozo.log"));
            Assert.Equal(new[] { "Reguły Testów", "Baza Testów", "Dane Produkcyjne", "W osobnym oknie" },
                         Ui.Field<MenuStrip>(main, "menu").Items.Cast<ToolStripItem>().Select(i => i.Text));
            // The bounds set before closing must come back on the next Main.
            main.Location = new Point(40, 30);
            main.Size = new Size(950, 640);
            main.Close();
            main = new ElvoZo.Sys.Main();
            main.Show();
            Assert.Equal(new Rectangle(40, 30, 950, 640), main.Bounds);
            main.Close();
        });
    }

    [Fact]
    public void FirstStart_WithAnOlderConfigWithoutLabelHeaderMode_OpensTheWindow() {
        var here = AppDomain.CurrentDomain.BaseDirectory;
        var dir = PartsTests.TempDir(Directory.GetFiles(here, "*.dll").Select(Path.GetFileName).Concat(new[] { "ElvoZo.exe" }).ToArray());
        // The copy keeps every config line except those naming LabelHeaderMode.
        File.WriteAllLines(Path.Combine(dir, "ElvoZo.exe.config"), File.ReadAllLines(Path.Combine(here, "ElvoZo.exe.config")).Where(l => !l.Contains("LabelHeaderMode")));
        var si = new System.Diagnostics.ProcessStartInfo("mono", "ElvoZo.exe") { UseShellExecute = false, WorkingDirectory = dir };
        // New user settings, so the start takes the older config over.
        si.EnvironmentVariables["XDG_DATA_HOME"] = dir;
        var p = System.Diagnostics.Process.Start(si);
        try {
            // A false result means the process was still running after 8 seconds, so the start did
            // not end in a crash. The finally block kills it either way.
            Assert.False(p.WaitForExit(8000));
            Assert.Contains("Upgrade from", File.ReadAllText(Path.Combine(dir, "elvozo.log")));
        } finally {
            if (!p.HasExited) p.Kill();
        }
    }

    [Fact]
    public void ViewInItsOwnWindow_MarksItsItemUntilClosed_AndKeepsItsPlace() {
        Ui.Run(() => {
            Ui.Open<Rules>("mtestrules");
            var main = (Form)Helper.CreateView("TestRules").FindForm();
            var item = Ui.Field<ToolStripMenuItem>(main, "mtestrules");
            // The item is clicked between two clicks of mwindow, and after that exactly one Second
            // window is open.
            Ui.Field<ToolStripMenuItem>(main, "mwindow").PerformClick();
            item.PerformClick();
            Ui.Field<ToolStripMenuItem>(main, "mwindow").PerformClick();
            var second = Application.OpenForms.OfType<Second>().Single();
            Assert.NotNull(item.Image);
            // CreateView hands back the same view, so its form is now the Second window.
            Assert.Same(second, Helper.CreateView("TestRules").FindForm());
            second.Bounds = new Rectangle(60, 50, 910, 620);
            second.Close();
            Assert.Null(item.Image);
            // A new Second for the same view takes the bounds the closed one left.
            second = new Second(Helper.CreateView("TestRules"), null);
            second.Show();
            Assert.Equal(new Rectangle(60, 50, 910, 620), second.Bounds);
            second.Close();
        });
    }

    [Fact]
    public void Rules_ListsAddsEditsRefusesAndDeletes_AndKeepTheEmptyRow() {
        Ui.Run(() => {
            var view = Ui.Open<Rules>("mtestrules");
            var dgv = Ui.Field<DataGridView>(view, "dgv");
            // Only rows whose id cell holds an int are stored rules. The empty new row is left
            // out.
            var listed = dgv.Rows.Cast<DataGridViewRow>().Where(r => r.Cells[0].Value is int);
            Assert.Contains("^QL", listed.Select(r => r.Cells[1].Value));
            Assert.All(listed, r => Assert.True((int)r.Cells[0].Value > 100));
            int row = Add(view, "^QA");
            Ui.Type(dgv, 2, row, "Pompy QA");
            int second = Add(view, "^QB");
            Ui.Type(dgv, 2, second, "Pompy QB");
            Assert.Equal(1, Count("id = " + dgv[0, row].Value + " AND pattern = '^QA' AND description = 'Pompy QA'"));
            Assert.Equal(1, Count("id = " + dgv[0, second].Value + " AND pattern = '^QB' AND description = 'Pompy QB'"));
            // second + 2 rows means rows 0 to second plus the empty new row.
            Assert.Equal(second + 2, dgv.Rows.Count);

            dgv.CurrentCell = dgv[1, row];
            dgv.BeginEdit(true);
            // "QA(" is not a valid pattern. EndEdit must refuse it with a warning, and nothing may
            // reach the table.
            dgv.EditingControl.Text = "QA(";
            Assert.Contains("Błędny wzorzec|", Ui.Answer(() => Assert.False(dgv.EndEdit())).Single());
            dgv.CancelEdit();
            Assert.Equal(0, Count("pattern = 'QA('"));

            dgv.ClearSelection();
            // Delete on the empty new row removes nothing.
            dgv.Rows[dgv.Rows.Count - 1].Selected = true;
            Ui.Call(view, "dgv_KeyDown", dgv, new KeyEventArgs(Keys.Delete));
            Assert.Equal(second + 2, dgv.Rows.Count);
            dgv.ClearSelection();
            dgv.Rows[row].Selected = true;
            Ui.Call(view, "dgv_KeyDown", dgv, new KeyEventArgs(Keys.Delete));
            Assert.Equal(0, Count("pattern = '^QA'"));
            // After ^QA is gone, ^QB sits at third - 1 and the new row at third + 1. Deleting
            // these three removes two rules, so third + 2 rows drop to third, and the new row
            // stays.
            int third = Add(view, "^QE");
            dgv.ClearSelection();
            dgv.Rows[third - 1].Selected = dgv.Rows[third].Selected = dgv.Rows[third + 1].Selected = true;
            Ui.Call(view, "bdelete_Click", null, EventArgs.Empty);
            Assert.Equal(0, Count("pattern IN ('^QB', '^QE')"));
            Assert.DoesNotContain(dgv.Rows.Cast<DataGridViewRow>(), r => "^QB".Equals(r.Cells[1].Value));
            Assert.Equal(third, dgv.Rows.Count);
        });
    }

    [Fact]
    public void Rules_DeleteThatFailsKeepsItsRow() {
        Ui.Run(() => {
            var view = Ui.Open<Rules>("mtestrules");
            var dgv = Ui.Field<DataGridView>(view, "dgv");
            int row = Add(view, "^QC");
            // The row is removed behind the view's back, so the view's own delete fails and must
            // cancel the row's removal.
            Server.Command("DELETE FROM tdb.\"TestRules\" WHERE pattern = '^QC';").ExecuteNonQuery();
            var args = new DataGridViewRowCancelEventArgs(dgv.Rows[row]);
            Assert.Contains("Nieznany błąd usuwania Reguły Testów|", Ui.Answer(() => Ui.Call(view, "dgv_UserDeletingRow", dgv, args)).Single());
            Assert.True(args.Cancel);
        });
    }

    [Fact]
    public void Testuj_TellsWhichRuleMatches_AsTheRulesAreStored() {
        Ui.Run(() => {
            var view = Ui.Open<Rules>("mtestrules");
            var dgv = Ui.Field<DataGridView>(view, "dgv");
            Func<string, string> test = product => {
                Ui.Field<TextBox>(view, "tproduct").Text = product;
                return Ui.Answer(() => Ui.Call(view, "btest_Click", null, EventArgs.Empty)).Single();
            };
            int row = Add(view, "^QD");
            dgv.ClearSelection();
            dgv.Rows[row].Selected = true;
            // The rule has no description yet, so the message names an empty rule.
            Assert.Contains("Do frazy \"QD 100\" pasuje reguła \"\"", test("QD 100"));
            Ui.Type(dgv, 2, row, "Pompy QD");
            dgv.ClearSelection();
            dgv.Rows[row].Selected = true;
            // The empty new row is selected too, and it does not change the answer.
            dgv.Rows[row + 1].Selected = true;
            Assert.Contains("Do frazy \"QD 100\" pasuje reguła \"Pompy QD\"", test("QD 100"));
            Assert.Contains("Nie znaleziono reguły pasującej do frazy \"CTM 25\"", test("CTM 25"));
            // A rule whose INSERT failed is passed over; an edit then saves it.
            Server.Command("ALTER TABLE tdb.\"TestRules\" RENAME TO \"Rules\";").ExecuteNonQuery();
            int unsaved = 0;
            Assert.Contains("Nieznany błąd dodawania Reguły Testów|", Ui.Answer(() => unsaved = Add(view, "^QG")).Single());
            Server.Command("ALTER TABLE tdb.\"Rules\" RENAME TO \"TestRules\";").ExecuteNonQuery();
            dgv.ClearSelection();
            dgv.Rows[unsaved].Selected = true;
            Assert.Contains("Nie znaleziono", test("QG 1"));
            Ui.Type(dgv, 2, unsaved, "Pompy QG");
            // With cselected cleared, all rules are tried, and the built-in ones come in as well.
            Ui.Field<CheckBox>(view, "cselected").Checked = false;
            Assert.Contains("pasuje reguła \"Pompy odśrodkowe\" (wbudowana)", test("CTM 25"));
            Assert.Contains("pasuje reguła \"Pompy QD\"", test("QD 100"));
            // Changing the pattern changes what the rule matches as soon as the cell is typed.
            Ui.Type(dgv, 1, row, "^QF");
            Assert.Contains("Nie znaleziono", test("QD 100"));
            Assert.Contains("pasuje reguła \"Pompy QD\"", test("QF 1"));
            dgv.ClearSelection();
            dgv.Rows[row].Selected = dgv.Rows[unsaved].Selected = true;
            Ui.Call(view, "bdelete_Click", null, EventArgs.Empty);
            Assert.Contains("Nie znaleziono", test("QF 1"));
            Ui.Field<CheckBox>(view, "cselected").Checked = true;
        });
    }

    [Fact]
    public void TestRuleFind_TakesTheFirstMatchAndPassesOverBrokenPatterns() {
        // "ZQ 7" matches both ^ZQ (151) and ^Z (152), and the first one, 151, wins. The broken "("
        // at 150 is passed over without an exception.
        Assert.Equal(2, TestRule.Find("T50").ID);
        TestRule.Add(150, "(", "zły wzorzec", new int?[] { null });
        TestRule.Add(151, "^ZQ", "Pompy ZQ", new int?[] { null });
        TestRule.Add(152, "^Z", "Pompy Z", new int?[] { null });
        Assert.Equal("Pompy ZQ", TestRule.Find("ZQ 7").Description);
        Assert.Equal(152, TestRule.Find("ZX").ID);
        Assert.Null(TestRule.Find("XX"));
    }

    [Fact]
    public void Helpers_HashAndFlags() {
        // This is the SHA-256 of "abc", written as lowercase hex.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".SHA256());
        // IsSet is true when any flag of the mask is set: Top|Left shares Left with Left|Right,
        // and Top alone shares nothing.
        Assert.True((AnchorStyles.Top | AnchorStyles.Left).IsSet(AnchorStyles.Left | AnchorStyles.Right));
        Assert.False(AnchorStyles.Top.IsSet(AnchorStyles.Left | AnchorStyles.Right));
    }

    [Fact]
    public void PSqlArrays_PadToTheLengthAndParseEachKind() {
        // DBNull gives n nulls. Shorts are widened. A longer array is kept whole. Text such as
        // "{1,x,3}" is parsed with x as null. A lone value such as 5 gives null. A string given to
        // ParseString gives n nulls.
        Assert.Equal(new int?[3], PSqlArrays.ParseInt(DBNull.Value, 3));
        Assert.Equal(new int?[] { 3, 4, null, null }, PSqlArrays.ParseInt(new short[] { 3, 4 }, 4));
        Assert.Equal(new int?[] { 1, 2, 3 }, PSqlArrays.ParseInt(new[] { 1, 2, 3 }, 2));
        Assert.Equal(new int?[] { 1, null, 3, null }, PSqlArrays.ParseInt("{1,x,3}", 4));
        Assert.Equal(new int?[2], PSqlArrays.ParseInt("{}", 2));
        Assert.Equal(new int?[] { 1, 2, null }, PSqlArrays.ParseInt(new object[] { 1, "2", null }, 2));
        Assert.Null(PSqlArrays.ParseInt(5, 2));
        Assert.Equal(new[] { "a", null }, PSqlArrays.ParseString(new[] { "a" }, 2));
        Assert.Equal(new[] { "a", "b" }, PSqlArrays.ParseString(new[] { "a", "b" }, 1));
        Assert.Equal(new string[2], PSqlArrays.ParseString("a", 2));
    }
}
