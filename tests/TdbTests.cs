/*
 * Tests the test-database view against the shared database. The static constructor removes serials
 * 810000–810099, and each test uses its own serial so stored runs don't mix. The view is opened
 * from the menu and loaded by setting the serial box. Cells are edited through the grid's editing
 * controls, buttons are invoked through reflection with dialogs answered by Ui, and stored runs
 * are read back with Run. Other tests check how LabelPrinter chooses its header, reads positions
 * and draws its picture, and how TestRow maps six-slot database arrays onto four grid rows.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElvoZo;
using ElvoZo.View.TDB;
using Xunit;
using Settings = ElvoZo.Properties.Settings;
using Tdb = ElvoZo.View.TDB.Main;

/// <summary>
/// Baza Testów: a serial number's test results, their acceptance and the product label.
/// </summary>
public class TdbTests {
    static TdbTests() {
        Server.Command("DELETE FROM tdb.\"TestDatabase\" WHERE sn BETWEEN 810000 AND 810099;").ExecuteNonQuery();
    }

    /// <summary>The view from the main window's menu, with the serial entered.</summary>
    static Tdb Show(int sn) {
        var view = Ui.Open<Tdb>("mtdb");
        // Setting the serial loads that serial's runs into the grid.
        Ui.Field<NumericUpDown>(view, "nsn").Value = sn;
        return view;
    }

    static TestRow[] Rows(Tdb view) {
        return Ui.Field<DataGridView>(view, "dgv").Rows.Cast<TestRow>().ToArray();
    }

    /// <summary>
    /// Reads one run, chosen by serial and run number; nr is passed as a short.
    /// </summary>
    static object Run(string what, int sn, int nr) {
        var cmd = Server.Command("SELECT " + what + " FROM tdb.\"TestDatabase\" WHERE sn = :sn AND nr = :nr;");
        cmd.Parameters.AddWithValue("sn", sn);
        cmd.Parameters.AddWithValue("nr", (short)nr);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Calls the private handler named button + "_Click", answering its dialogs in turn.
    /// </summary>
    static string[] Click(Tdb view, string button, params DialogResult[] answers) {
        return Ui.Answer(() => Ui.Call(view, button + "_Click", null, EventArgs.Empty), answers).ToArray();
    }

    /// <summary>
    /// An item chosen in a combo cell's list, as a user does; returns the item the list opened at.
    /// </summary>
    static string Pick(DataGridView dgv, int column, int row, string item) {
        dgv.CurrentCell = dgv[column, row];
        dgv.BeginEdit(true);
        var combo = (ComboBox)dgv.EditingControl;
        // Read before the item is chosen, so a test can see what a loaded row showed.
        string opened = combo.Text;
        combo.SelectedIndex = combo.FindStringExact(item);
        return opened;
    }

    [Fact]
    public void Grid_TakesEachTestsResultFaultValueAndComment_AsChosen() {
        Ui.Run(() => {
            var view = Show(810001);
            var dgv = Ui.Field<DataGridView>(view, "dgv");
            Assert.Equal(new[] { "Kontrola wizualna", "Szczelność", "Ciśnienie [bar]", "Prąd [A]" }, Rows(view).Select(r => r.Cells[0].Value));
            Ui.Field<TextBox>(view, "tproduct").Text = "CTM 25-160";
            Pick(dgv, 1, 0, "OK");
            Pick(dgv, 1, 1, "OK");
            Pick(dgv, 2, 1, "Wyciek");
            // The fault is chosen, the result changed, and the fault chosen again; the saved row
            // shows the final pair.
            Pick(dgv, 1, 1, "NOK");
            Pick(dgv, 2, 1, "Głośna praca");
            dgv.CurrentCell = dgv[1, 2];
            dgv.BeginEdit(true);
            var number = (NumericUpDown)dgv.EditingControl;
            // The pressure editor allows two decimals from 0 to 10; 4.5 is stored as 4500.
            Assert.Equal(new object[] { 2, 0m, 10m }, new object[] { number.DecimalPlaces, number.Minimum, number.Maximum });
            number.Value = 4.5m;
            dgv.CurrentCell = dgv[1, 3];
            dgv.BeginEdit(true);
            ((IDataGridViewEditingControl)dgv.EditingControl).EditingControlFormattedValue = "20";
            dgv.CurrentCell = dgv[3, 1];
            dgv.BeginEdit(true);
            dgv.EditingControl.Text = "kapie";
            Assert.Empty(Click(view, "bsave"));
            Assert.Equal(new object[] { "NOK", "Głośna praca" }, new[] { dgv[1, 1].FormattedValue, dgv[2, 1].FormattedValue });
            // Grid rows fill slots 2, 3, 5 and 6, and slots 1 and 4 stay NULL; the comment lands
            // in slot 3 with the second row.
            Assert.Equal("CTM 25-160 0 {NULL,0,3,NULL,4500,16000} {NULL,NULL,kapie,NULL,NULL,NULL}",
                         Run("concat_ws(' ', product, state, results, comments)", 810001, 1));
        });
    }

    [Fact]
    public void Save_RefusesUnansweredTests_AndALoadedRunIsCorrectedAndStoredAgain() {
        Ui.Run(() => {
            var view = Show(810003);
            // With no answers a single dialog refuses the save, and LastIter stays 0.
            Assert.Contains("|Brak wyników 4 testów.", Click(view, "bsave").Single());
            Assert.Equal(0, TDB.LastIter(810003));

            Server.Command("INSERT INTO tdb.\"TestDatabase\" (sn, nr, product, state, results, comments) "
                           + "VALUES (810002, 1, 'CTM 25-160', 0, '{NULL,0,1,NULL,4500,1000}', '{NULL,NULL,kapie,NULL,NULL,NULL}');").ExecuteNonQuery();
            view = Show(810002);
            var dgv = Ui.Field<DataGridView>(view, "dgv");
            // The loaded run shows 4500 as "4,5" and slot 3's value 1 as NOK with its fault.
            Assert.Equal(new object[] { "OK", "NOK", "Wyciek", "4,5", "kapie" }, new[] { dgv[1, 0].Value, dgv[1, 1].Value, dgv[2, 1].Value, dgv[1, 2].Value, dgv[3, 1].Value });
            Assert.Equal("OK", Pick(dgv, 1, 0, "OK"));
            Assert.Equal("NOK", Pick(dgv, 1, 1, "OK"));
            Assert.Empty(Click(view, "bsave"));
            // Saving adds run 2 with state 2; changing NOK to OK turns slot 3 from 1 to 0.
            Assert.Equal("CTM 25-160 2 {NULL,0,0,NULL,4500,1000}", Run("concat_ws(' ', product, state, results)", 810002, 2));
            Assert.Equal("OK", dgv[1, 1].Value);
        });
    }

    [Fact]
    public void LastRun_IsAcceptedOrDeleted_OrTheViewSaysThereIsNone() {
        Ui.Run(() => {
            Server.Command("INSERT INTO tdb.\"TestDatabase\" (sn, nr, product, state) VALUES (810004, 1, 'T50', 2), (810004, 2, 'T50', 2);").ExecuteNonQuery();
            var view = Show(810004);
            Assert.Empty(Click(view, "baccept"));
            // Accept changes only the last run, from state 2 to 3.
            Assert.Equal(new object[] { 2, 3 }, new[] { Run("state", 810004, 1), Run("state", 810004, 2) });
            Assert.StartsWith("Usuwanie testu|", Click(view, "bdelete", DialogResult.No).Single());
            Assert.Equal(2, TDB.LastIter(810004));
            // A combo left open while the rows are loaded again.
            Pick(Ui.Field<DataGridView>(view, "dgv"), 1, 0, "NOK");
            // Delete removes the last run even while a combo is being edited.
            Click(view, "bdelete", DialogResult.Yes);
            Assert.Equal(1, TDB.LastIter(810004));

            view = Show(810005);
            Assert.StartsWith("Brak testu|", Click(view, "baccept").Single());
            // With no runs, a delete answered Yes still ends in the no-test dialog, which is the
            // last one shown.
            Assert.StartsWith("Brak testu|", Click(view, "bdelete", DialogResult.Yes).Last());
        });
    }

    [Fact]
    public void Label_HeaderFollowsTheModelAndTheChosenMode() {
        Ui.Run(() => {
            var cmode = Ui.Field<ComboBox>(Show(810006), "cmode");
            // In Auto the header follows the model, ignoring case, and is empty for an unknown
            // model.
            cmode.SelectedItem = "Auto";
            Assert.Equal("Magnetic driven centrifugal pump", new LabelPrinter("CTM 25-160", "1").Header);
            Assert.Equal("Air operated diaphragm pump", new LabelPrinter("t50", "1").Header);
            Assert.Equal("", new LabelPrinter("XYZ", "1").Header);
            cmode.SelectedItem = "AODP";
            // Choosing in the combo writes the setting, and setting LabelPrinter.Mode moves the
            // combo; Auto is put back at the end because settings are shared.
            Assert.Equal("AODP", Settings.Default.HeaderlMode);
            Assert.Equal("Air operated diaphragm pump", new LabelPrinter("CTM 25-160", "1").Header);
            LabelPrinter.Mode = "Brak";
            Assert.Equal("Brak", cmode.SelectedItem);
            Assert.Equal("", new LabelPrinter("CTM 25-160", "1").Header);
            cmode.SelectedItem = "Auto";
        });
    }

    [Fact]
    public void Label_TakesPositionsAndDrawsItsPicture() {
        Ui.Run(() => {
            Show(810007);
            float y = Settings.Default.HeaderPosition.Y;
            // "7,5" is parsed with a decimal comma into X only; bad text fails unless a fallback
            // value is given.
            Assert.True(LabelPrinter.LoadSetting("Header", "7,5", null));
            Assert.Equal(new PointF(7.5f, y), Settings.Default.HeaderPosition);
            Assert.False(LabelPrinter.LoadSetting("Header", "x", null));
            Assert.True(LabelPrinter.LoadSetting("Header", "x", y.ToString()));
            Assert.Equal(new PointF(7.5f, y), Settings.Default.HeaderPosition);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            new LabelPrinter("CTM 25-160", "810007").DebugPrint(file);
            using (var picture = new Bitmap(file)) Assert.Equal(new Size(10000, 2000), picture.Size);
        });
    }

    [Fact]
    public void TestRow_ReadsAndSetsResults_InTheDefinitionsSlots() {
        // Slots 1 and 4 are dropped; a comment of "NULL" or null reads as no comment.
        var rows = TestRow.Build(new int?[] { 9, 0, -2, 9, 1250, null }, new[] { "x", "NULL", "kapie", "y", null, null });
        Assert.Equal(new int?[] { 0, -2, 1250, null }, rows.Select(r => r.Value));
        Assert.Equal(new[] { null, "kapie", null, null }, rows.Select(r => r.Comment));
        // A value is shown divided by 1000: 1250 is "1,25", and "0,5" sets 500.
        Assert.Equal("1,25", rows[2].Cells[1].Value);
        rows[2].Cells[1].Value = "0,5";
        Assert.Equal(500, rows[2].Value);
        rows[1].Value = 3;
        // Setting 3 on a result row shows column 1 as 1 and column 2 as 3.
        Assert.Equal(new object[] { 1, 3, 3 }, new object[] { rows[1].Cells[1].Value, rows[1].Cells[2].Value, rows[1].Value });
        // Only the last row, which has no value, returns 1 from Check.
        Assert.Equal(new[] { 0, 0, 0, 1 }, rows.Select(r => r.Check()));
    }
}
