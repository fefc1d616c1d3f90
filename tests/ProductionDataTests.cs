/*
 * Tests the production data view against the shared database. The static constructor deletes
 * earlier rows and stores units for serials 800001 to 800007 spread over four consecutive days, so
 * the counts each test expects are fixed. Each test opens the view from the main window's menu
 * through Ui, sets the day picker, and reads PD.Helper's static Periods and Products lists. It
 * also reads the stored target arrays, both the per-day ProductionData rows and the default row
 * whose prodday is NULL. Helper's lists are refilled by each Show, so every read follows the Show
 * of the day it checks. Tests that change the default row put its values back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElvoZo;
using Xunit;
using PD = ElvoZo.View.ProductionData;

/// <summary>
/// Dane Produkcyjne: a day's production per hour and per product, its targets and the CSV export.
/// </summary>
public class ProductionDataTests {
    /// <summary>
    /// Four consecutive days. Third and Fourth are each changed by a single test, Other by the
    /// typed-target test, and Day is shared by the read-only tests.
    /// </summary>
    static readonly DateTime Day = new DateTime(2020, 3, 2), Other = new DateTime(2020, 3, 3), Third = new DateTime(2020, 3, 4), Fourth = new DateTime(2020, 3, 5);

    static ProductionDataTests() {
        // A server that reads a date written as text month first; the view sends its days as dates.
        Server.Command("SET datestyle TO 'ISO, MDY';").ExecuteNonQuery();
        // Serials 800000–800099 are reserved for this class, so only rows from earlier runs are
        // removed.
        Server.Command("DELETE FROM tdb.\"TestDatabase\" WHERE sn BETWEEN 800000 AND 800099;").ExecuteNonQuery();
        var cmd = Server.Command("DELETE FROM tdb.\"ProductionData\" WHERE prodday BETWEEN :first AND :last;");
        cmd.Parameters.AddWithValue("first", Day);
        // The range ends one day past Fourth, which EveryTargetCleared also shows.
        cmd.Parameters.AddWithValue("last", Fourth.AddDays(1));
        cmd.ExecuteNonQuery();
        // On Day, hour 6 holds two units with states 2 and 0, which the view counts as 1 passed of
        // 2. Serial 800003 is stored twice, so the product line for it shows 2/2 rather than 3.
        Store(800001, 1, "CTM 25-160", Day.AddHours(6.2), 2);
        Store(800002, 1, "CTM 25-160", Day.AddHours(6.5), 0);
        Store(800003, 1, "T50", Day.AddHours(8.1), 3);
        Store(800003, 2, "T50", Day.AddHours(8.4), 2);
        Store(800004, 1, "T50", Day.AddHours(15.1), 2);
        Store(800005, 1, "T50", Third.AddHours(15.1), 2);
        Store(800007, 1, "T50", Fourth.AddHours(10.2), 2);
    }

    /// <summary>
    /// The time of date picks the period: AddHours(6.2) is 06:12 and falls in the 06:00 row.
    /// </summary>
    static void Store(int sn, short nr, string product, DateTime date, int state) {
        var cmd = Server.Command("INSERT INTO tdb.\"TestDatabase\" (sn, nr, product, date, state) VALUES (:sn, :nr, :product, :date, :state);");
        cmd.Parameters.AddWithValue("sn", sn);
        cmd.Parameters.AddWithValue("nr", nr);
        cmd.Parameters.AddWithValue("product", product);
        cmd.Parameters.AddWithValue("date", date);
        cmd.Parameters.AddWithValue("state", state);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// With a null day it reads the default row; ExecuteScalar gives null when no row matches.
    /// </summary>
    static object Row(string what, DateTime? day) {
        var cmd = Server.Command("SELECT " + what + " FROM tdb.\"ProductionData\" WHERE prodday " + (day.HasValue ? "= :day;" : "IS NULL;"));
        cmd.Parameters.AddWithValue("day", day ?? DateTime.Today);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// SingleOrDefault gives null for an hour with no period and throws if two periods share an
    /// hour.
    /// </summary>
    static PD.ProdData Hour(int hour) {
        return PD.Helper.Periods.SingleOrDefault(p => ((DateTime)p.Parameter).Hour == hour);
    }

    /// <summary>
    /// The menu item is chosen on every call; setting the picker must reload Helper at once, which
    /// the ProdDay check confirms.
    /// </summary>
    static PD.Main Show(DateTime day) {
        var view = Ui.Open<PD.Main>("mproddata");
        Ui.Field<DateTimePicker>(view, "dtday").Value = day;
        Assert.Equal(day, PD.Helper.ProdDay);
        return view;
    }

    [Fact]
    public void View_ShowsTheDayPerHourAndProduct_AndRefreshes() {
        Ui.Run(() => {
            var view = Show(Day);
            Assert.Equal(Row("target::text", null), Row("target::text", Day));
            // Hours 6–13 have default targets and 15 has a unit; hour 14 has neither, so it has no
            // row.
            Assert.Equal(new[] { 6, 7, 8, 9, 10, 11, 12, 13, 15 }, PD.Helper.Periods.Select(p => ((DateTime)p.Parameter).Hour));
            // Hour 6: states 2 and 0 give 1 passed of 2, and 10 is the target in the first slot.
            Assert.Equal(new object[] { 1, 2, 10 }, new object[] { Hour(6).Passed, Hour(6).Count, Hour(6).Target });
            Assert.Equal(0, Hour(7).Count);
            Assert.NotNull(Hour(7).Target);
            Assert.Null(Hour(15).Target);
            Assert.Equal(new[] { "CTM 25-160 1/2", "T50 2/2" }, PD.Helper.Products.Select(p => p.Parameter + " " + p.Passed + "/" + p.Count));
            Assert.Equal("06:00", Ui.Field<DataGridView>(view, "dgvperiods")[0, 0].FormattedValue);
            // Worked total: the first model 1 of 2 plus the second 2 of 2 is 3 of 4, or 75,0%,
            // written with a decimal comma.
            Assert.Equal("Razem: zdane 3 z 4, wydajność 75,0%", Ui.Field<Label>(view, "ltotal").Text);

            // The unit is added after the view is shown and appears only after the refresh click:
            // 4 of 5 gives 80,0%.
            Store(800006, 1, "CTM 25-160", Day.AddHours(9.5), 2);
            Ui.Field<Button>(view, "brefresh").PerformClick();
            Assert.Equal(1, Hour(9).Passed);
            Assert.Equal("Razem: zdane 4 z 5, wydajność 80,0%", Ui.Field<Label>(view, "ltotal").Text);
        });
    }

    [Fact]
    public void TargetTypedIn_IsStoredForTheDayAndAsDefault_AndReadBack() {
        Ui.Run(() => {
            var view = Show(Other);
            var dgv = Ui.Field<DataGridView>(view, "dgvperiods");
            // Writing the cell stores the value at once; hour 7 is slot 2 because PostgreSQL
            // arrays start at 1 and slot 1 is 06:00.
            dgv[Ui.Field<DataGridViewColumn>(view, "ctarget").Index, PD.Helper.Periods.IndexOf(Hour(7))].Value = 17;
            Assert.Equal(17, Row("target[2]", Other));
            Assert.Equal(17, Row("target[2]", null));
            // Showing another day and then Other again reloads from the database, so the 17 is
            // read back, not kept in memory.
            Show(Day);
            Show(Other);
            Assert.Equal(17, Hour(7).Target);
        });
    }

    [Fact]
    public void UpdateTargets_WritesGapsAsNulls_AndKeepsEndTimeWithoutTargets() {
        Ui.Run(() => {
            Show(Third);
            // Saved so that the loop at the end can restore Third's targets.
            var targets = PD.Helper.Periods.Select(p => p.Target).ToArray();
            Hour(15).Target = 5;
            Assert.True(PD.Helper.UpdateTargets());
            // Slots run from 06:00 to 15:00; hour 14 has no period, so its slot is written as
            // NULL.
            Assert.Equal("{10,17,12,12,12,12,10,8,NULL,5}", Row("target::text", Third));
            Assert.Equal(new TimeSpan(15, 0, 0), Row("end_time", null));
            Hour(15).Target = null;
            PD.Helper.UpdateTargets();
            // Once hour 15's target is cleared, the end time drops to 13:00, the last hour that
            // still has a target.
            Assert.Equal(new TimeSpan(13, 0, 0), Row("end_time", Third));

            foreach (var p in PD.Helper.Periods) p.Target = null;
            PD.Helper.UpdateTargets();
            PD.Helper.UpdateTargets();
            // With every target cleared, two updates in a row leave the default end time at 13:00
            // and Third's array empty.
            Assert.Equal(new TimeSpan(13, 0, 0), Row("end_time", null));
            Assert.Equal("{}", Row("target::text", Third));

            for (int i = 0; i < targets.Length; i++) PD.Helper.Periods[i].Target = targets[i];
            PD.Helper.UpdateTargets();
        });
    }

    [Fact]
    public void EveryTargetCleared_LoadsAsNoTargets_UntilOneIsTypedAgain() {
        Ui.Run(() => {
            // The default row's values are kept here and written back by the UPDATE at the end.
            object start = Row("start_time", null), end = Row("end_time", null), targets = Row("target::text", null);
            var view = Show(Fourth);
            var dgv = Ui.Field<DataGridView>(view, "dgvperiods");
            int column = Ui.Field<DataGridViewColumn>(view, "ctarget").Index;
            // ToArray takes a snapshot first, because clearing cells changes which periods have
            // targets.
            foreach (var hour in PD.Helper.Periods.Where(p => p.Target.HasValue).ToArray()) {
                Ui.Type(dgv, column, PD.Helper.Periods.IndexOf(hour), "");
            }
            Assert.Equal("{}", Row("target::text", null));
            Show(Fourth.AddDays(1));
            Show(Fourth);
            Assert.All(PD.Helper.Periods, p => Assert.Null(p.Target));
            // Typing 9 at hour 10 stores the array starting at that hour: start_time 10:00 and
            // target {9}.
            Ui.Type(dgv, column, PD.Helper.Periods.IndexOf(Hour(10)), "9");
            Assert.Equal("10:00:00 {9}", Row("concat_ws(' ', start_time, target)", Fourth));

            // The saved array text is cast back to int[] on the server.
            var cmd = Server.Command("UPDATE tdb.\"ProductionData\" SET start_time = :start, end_time = :end, target = :target::int[] WHERE prodday IS NULL;");
            cmd.Parameters.AddWithValue("start", start);
            cmd.Parameters.AddWithValue("end", end);
            cmd.Parameters.AddWithValue("target", targets);
            cmd.ExecuteNonQuery();
        });
    }

    /// <summary>
    /// Builds the dialog directly, sets its options, and answers the save file dialog with OK. Save
    /// writes on the BackgroundWorker bg, so messages are pumped until it is idle, and only then is
    /// the file read.
    /// </summary>
    static string Export(bool periods, bool headers, bool quotes, string separator) {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        var export = new PD.Export(PD.Helper.Periods.Count, PD.Helper.Products.Count);
        Ui.Field<RadioButton>(export, periods ? "rperiods" : "rproducts").Checked = true;
        Ui.Field<CheckBox>(export, "cheaders").Checked = headers;
        Ui.Field<CheckBox>(export, "cquotes").Checked = quotes;
        Ui.Field<TextBox>(export, "tseparator").Text = separator;
        Ui.Field<SaveFileDialog>(export, "save").FileName = path;
        Ui.Answer(() => Ui.Call(export, "bsave_Click", null, EventArgs.Empty), DialogResult.OK);
        Assert.Equal(DialogResult.OK, export.DialogResult);
        Assert.Equal(periods ? 1 : 2, export.Mode);
        export.Save((periods ? PD.Helper.Periods : PD.Helper.Products).ToArray());
        while (Ui.Field<System.ComponentModel.BackgroundWorker>(export, "bg").IsBusy) Application.DoEvents();
        return File.ReadAllText(path);
    }

    [Fact]
    public void Export_WritesTheChosenDataAsCsv() {
        Ui.Run(() => {
            Show(Day);
            // With quotes on, the headers and values are quoted, but the date in the first column
            // is not.
            var csv = Export(true, true, true, ";").Split('\n');
            Assert.Equal("\"Data\";\"Przedział\";\"Zdane\";\"Ilość\";\"Cel\"", csv[0].TrimEnd());
            Assert.StartsWith("02.03.2020;\"06:00\";\"1\";\"2\";\"", csv[1]);
            // Without quotes, the counts are bare but the product name is still quoted; the last
            // field is empty because that product has no target.
            csv = Export(false, false, false, ",").Split('\n');
            Assert.StartsWith("02.03.2020,\"CTM 25-160\",", csv[0]);
            Assert.Equal("02.03.2020,\"T50\",2,2,", csv[1].TrimEnd());
        });
    }

    /// <summary>Eksportuj clicked in the view, with the dialog that it opens handed to answer.</summary>
    static PD.Export OpenExport(PD.Main view, Action<PD.Export> answer) {
        // bexport_Click blocks in a modal loop. The 50 ms WinForms timer ticks inside that loop,
        // hands the first visible modal Export form to answer once, and the form is returned after
        // the click returns.
        PD.Export shown = null;
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) => {
            var export = Application.OpenForms.OfType<PD.Export>().FirstOrDefault(f => f.Modal && f.Visible);
            if (shown == null && export != null) {
                shown = export;
                answer(export);
            }
        };
        timer.Start();
        Ui.Call(view, "bexport_Click", null, EventArgs.Empty);
        timer.Stop();
        return shown;
    }

    [Fact]
    public void ExportDialog_IsDisposedWhenCancelled_AndOnceItsSaveHasFinished() {
        Ui.Run(() => {
            var view = Show(Day);
            // Cancelling disposes the dialog by the time the click returns.
            Assert.True(OpenExport(view, e => e.DialogResult = DialogResult.Cancel).IsDisposed);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            var export = OpenExport(view, e => {
                Ui.Field<RadioButton>(e, "rproducts").Checked = true;
                Ui.Field<SaveFileDialog>(e, "save").FileName = path;
                Ui.Answer(() => Ui.Call(e, "bsave_Click", null, EventArgs.Empty), DialogResult.OK);
            });
            // Right after the click the dialog still exists while its save runs, and it is
            // disposed within about 5 s (500 × 10 ms) of pumped messages.
            Assert.False(export.IsDisposed);
            for (int i = 0; i < 500 && !export.IsDisposed; i++) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(export.IsDisposed);
            Assert.StartsWith("02.03.2020;\"CTM 25-160\";", File.ReadAllText(path));
        });
    }

    [Fact]
    public void Export_RefusesNoDataOrNoSeparator() {
        Ui.Run(() => {
            // With no radio button chosen it refuses first; with an empty separator it refuses
            // next, and Mode stays -1.
            var export = new PD.Export(1, 1);
            Action save = () => Ui.Call(export, "bsave_Click", null, EventArgs.Empty);
            Assert.StartsWith("Nie wybrano danych do eksportu|", Ui.Answer(save).Single());
            Ui.Field<RadioButton>(export, "rproducts").Checked = true;
            Ui.Field<TextBox>(export, "tseparator").Text = "";
            Assert.StartsWith("Nie podano separatora kolumn|", Ui.Answer(save).Single());
            Assert.Equal(-1, export.Mode);
        });
    }
}
