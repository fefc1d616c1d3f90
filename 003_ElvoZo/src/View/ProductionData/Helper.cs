/*
 * Keeps a static cache of one production day's targets and test counts, read from and written to
 * PostgreSQL. Load switches the day, loads the default targets and forces a Refresh. Refresh
 * reloads that day's targets and then recomputes the per-hour and per-product counts, at most once
 * per five minutes unless forced. Period rows live both in a dictionary keyed by time of day on
 * 0001-01-01 and in the Periods binding list, which inserts keep in time order. Products is
 * rebuilt whole on each refresh, and UpdateTargets writes the current targets back as one array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace ElvoZo.View.ProductionData {
    public class Helper {
        public static DateTime PeriodStart { get; private set; }
        public static DateTime PeriodEnd { get; private set; }
        public static TimeSpan PeriodLength { get; private set; }
        public static DateTime ProdDay { get; private set; }
        public static DateTime LastUpdate { get; private set; }
        public static TimeSpan UpdatePeriod { get; set; }

        /// <summary>
        /// Keys are time-of-day values on 0001-01-01, the same base that RefreshTargets and
        /// CalcPeriods use, so a target and the counts for the same slot meet on one entry.
        /// </summary>
        private static Dictionary<DateTime, ProdData> periods = new Dictionary<DateTime, ProdData>();
        public static BindingList<ProdData> Periods = new BindingList<ProdData>(), Products = new BindingList<ProdData>();
        public static ProdData Total = new ProdData("Total", 0);
        /// <summary>
        /// Shared query tail for CalcPeriods and CalcProducts: rows from the :day date with nr = 1,
        /// grouped and sorted by the first selected column.
        /// </summary>
        private static string fwgo = "FROM tdb.\"TestDatabase\" WHERE date(date) = :day AND nr = 1 GROUP BY 1 ORDER BY 1;";

        static Helper() {
            // Starting LastUpdate at yesterday's midnight means the first unforced Refresh is not
            // held back by the five-minute limit.
            LastUpdate = DateTime.Today.Subtract(TimeSpan.FromDays(1));
            UpdatePeriod = new TimeSpan(0, 4, 55);
        }

        public static bool Load(DateTime day) {
            // Asking for the day already loaded returns false and keeps the cache; otherwise both
            // period collections are emptied before the default targets fill them.
            if (day == ProdDay) return false;
            ProdDay = day;
            periods.Clear();
            Periods.Clear();
            RefreshTargets(null);
            return Refresh(true);
        }

        public static bool Refresh(bool force) {
            // Unforced calls within five minutes of the last query return false without touching
            // the database.
            if (!force && DateTime.Now.Subtract(LastUpdate).TotalMinutes < 5) return false;
            // Its result is ignored. The && below skips CalcProducts when CalcPeriods fails, and
            // the whole call then reports false.
            RefreshTargets(ProdDay);
            if (CalcPeriods(ProdDay) && CalcProducts(ProdDay)) {
                Session.Curr.Action("Zaktualizowano Dane Produkcyjne");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one entry per hour from 00:00 to 23:00 with no target; Dictionary.Add throws if
        /// any of those hours is already present, so both collections must be empty first.
        /// </summary>
        private static void ResetPeriods() {
            ProdData pd;
            DateTime b;
            for (int i = 0; i < 24; i++) {
                b = new DateTime(1, 1, 1, i, 0, 0);
                pd = new ProdData(b, null);
                periods.Add(b, pd);
                Periods.Add(pd);
            }
        }

        private static bool RefreshTargets(DateTime? day) {
            Server.Connect();
            NpgsqlDataReader dr = null;
            try {
                string q = "SELECT start_time, end_time, period, target::text FROM tdb.\"ProductionData\" ";
                NpgsqlCommand cmd;
                // A null day reads the default row, whose prodday is NULL; a date reads that day's
                // own row.
                if (!day.HasValue) cmd = Server.Command(q + "WHERE prodday IS NULL;");
                else {
                    cmd = Server.Command(q + "WHERE prodday = :day;");
                    cmd.Parameters.AddWithValue("day", day.Value);
                }
                dr = cmd.ExecuteReader();
                // With no row for the day, the default row is copied under that date and the
                // method returns whether the insert added a row, without reading any targets. With
                // no default row it returns false.
                if (!dr.HasRows) {
                    if (day.HasValue) {
                        dr.Close();
                        cmd = Server.Command("INSERT INTO tdb.\"ProductionData\" (prodday, start_time, end_time, period, target) " +
                                             "SELECT :day::date, start_time, end_time, period, target FROM tdb.\"ProductionData\" " +
                                             "WHERE prodday IS NULL;");
                        cmd.Parameters.AddWithValue("day", day.Value);
                        return cmd.ExecuteNonQuery() > 0;
                    } else return false;
                }
                // Only the first row is read; start and end times come back as TimeSpan and are
                // shifted onto 0001-01-01 to match the dictionary keys.
                dr.Read();
                PeriodStart = new DateTime(1, 1, 1) + (TimeSpan)dr["start_time"];
                PeriodEnd = new DateTime(1, 1, 1) + (TimeSpan)dr["end_time"];
                PeriodLength = (TimeSpan)dr["period"];

                DateTime tmr = PeriodStart;
                int idx;
                // Targets are laid out one per period starting at PeriodStart. An existing slot
                // takes the value even when it is null, and a missing slot is created only for a
                // non-null target.
                foreach (int? target in PSqlArrays.ParseInt(dr["target"], 1)) {
                    if (periods.ContainsKey(tmr)) periods[tmr].Target = target;
                    else if (target.HasValue) {
                        ProdData pd = new ProdData(tmr, target);
                        periods.Add(tmr, pd);
                        // The new entry's rank among the sorted keys is its place in Periods,
                        // which keeps the list in time order: with 08:00 and 10:00 present, a new
                        // 09:00 goes in at index 1.
                        idx = periods.OrderBy(kp => kp.Key)
                                     .Select((kp, n) => new { Obj = kp.Value, Idx = n })
                                     .First(o => o.Obj == pd).Idx;
                        Periods.Insert(idx, pd);
                    }
                    tmr += PeriodLength;
                }

            }
            catch (Exception e) {
                // Any failure is logged with the date or NULL, reported in a message box and
                // turned into false.
                Server.Log("Błąd ładowania listy celów dla daty: {0} - {1}", day.HasValue ? day.Value.ToShortDateString() : "NULL", e.Message);
                MessageBox.Show("Podczas ładowania Celów Produkcyjnych wystąpił nieznany błąd.\n"
                                + "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.", "Nieznany Błąd ładowania Celów Producyjnych",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            } finally {
                if (dr != null) dr.Close();
            }
            Session.Curr.Action("Załadowano Cele Produkcyjne dla Okresów");
            return true;
        }

        private static bool CalcPeriods(DateTime day) {
            Server.Connect();
            NpgsqlDataReader dr = null;
            try {
                // Counts rows per hour of the day; passed counts only the rows whose state has the
                // bit of value 2 set.
                NpgsqlCommand cmd = Server.Command("SELECT extract(hour from date)::int as period, " +
                                                   "count(CASE state & 2 WHEN 2 THEN 1 ELSE null END)::int as passed, " +
                                                   "count(*)::int as tested " + fwgo);
                cmd.Parameters.AddWithValue("day", day);
                dr = cmd.ExecuteReader();
                // Set once the query has run and before any rows are read, so a later read failure
                // still counts as an update for the five-minute limit.
                LastUpdate = DateTime.Now;
                DateTime tmp;
                int i, p, t, tp = 0, tt = 0;
                while (dr.Read()) {
                    // Hour buckets only line up with target slots that fall on whole hours, for
                    // example a 06:00 start with a one-hour period.
                    tmp = new DateTime(1, 1, 1, (int)dr["period"], 0, 0);
                    tp += p = (int)dr["passed"];
                    tt += t = (int)dr["tested"];
                    if (periods.ContainsKey(tmp)) {
                        periods[tmp].Passed = p;
                        periods[tmp].Count = t;
                    } else {
                        ProdData pd = new ProdData(tmp, p, t);
                        periods.Add(tmp, pd);
                        i = periods.OrderBy(kp => kp.Key)
                                   .Select((kp, n) => new { Obj = kp.Value, Idx = n })
                                   .First(o => o.Obj == pd).Idx;
                        Periods.Insert(i, pd);
                    }
                }
                // Total sums every hour returned, not only the hours that have targets.
                Total.Passed = tp;
                Total.Count = tt;
            }
            catch (Exception e) {
                Server.Log("Błąd obliczania danych dla przedział czasowych - {0}", e.Message);
                MessageBox.Show("Podczas obliczania Danych Produkcyjnych dla Przedziałów Czasowych wystąpił nieznany błąd.\n"
                                + "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.", "Nieznany Błąd obliczania Danych Producyjnych",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            } finally {
                if (dr != null) dr.Close();
            }
            return true;
        }

        private static bool CalcProducts(DateTime day) {
            Server.Connect();
            NpgsqlDataReader dr = null;
            try {
                NpgsqlCommand cmd = Server.Command("SELECT product, count(CASE state & 2 WHEN 2 THEN 1 ELSE null END)::int as passed, " +
                                                   "count(*)::int as tested " + fwgo);
                cmd.Parameters.AddWithValue("day", day);
                dr = cmd.ExecuteReader();
                // Cleared only after the query runs, so a failing query leaves the previous list
                // in place.
                Products.Clear();
                LastUpdate = DateTime.Now;
                while (dr.Read()) {
                    string prod = (string)dr["product"];
                    ProdData pd = new ProdData(prod, (int)dr["passed"], (int)dr["tested"]);
                    Products.Add(pd);
                }
            }
            catch (Exception e) {
                Server.Log("Błąd obliczania danych produktowych - {0}", e.Message);
                MessageBox.Show("Podczas obliczania Danych Produkcyjnych dla Produktów wystąpił nieznany błąd.\n"
                                + "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.", "Nieznany Błąd obliczania Danych Producyjnych",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            } finally {
                if (dr != null) dr.Close();
            }
            return true;
        }

        public static bool UpdateTargets() {
            // Only periods with a target take part, ordered by time; tn counts how many of them
            // still have to be written.
            var tot = periods.Where(kp => kp.Value.Target.HasValue).OrderBy(kp => kp.Key);
            int tn = tot.Count();

            List<int?> plist = new List<int?>(tn);
            DateTime first = PeriodStart, tmr = PeriodEnd + PeriodLength;
            // With no targets, the start stays PeriodStart, the array is empty, and the end sent
            // below works out to PeriodEnd.
            if (tn > 0) tmr = first = tot.First().Key;

            // Walks the grid from the first target until all tn targets have been seen, adding
            // null for gaps: targets at 08:00 and 10:00 with one-hour periods give [t8, null, t10]
            // and leave tmr at 11:00.
            while (tn > 0) {
                if (periods.ContainsKey(tmr)) {
                    if (periods[tmr].Target.HasValue) tn--;
                    plist.Add(periods[tmr].Target);
                } else plist.Add(null);
                tmr += PeriodLength;
            }
            Server.Connect();
            try {
                // Updates both the default row and the current day's row in one statement; the
                // start is sent as an HH:mm string and cast to time.
                NpgsqlCommand cmd = Server.Command("UPDATE tdb.\"ProductionData\" SET start_time = :start::time, end_time = :end, target = :target, updated = :updated "
                                                 + "WHERE prodday IS NULL OR prodday = :day;");
                cmd.Parameters.AddWithValue("start", first.ToString("HH:mm"));
                cmd.Parameters.AddWithValue("end", tmr - PeriodLength);
                cmd.Parameters.AddWithValue("updated", DateTime.Now);
                cmd.Parameters.AddWithValue("day", ProdDay);
                // The target column is an integer array, so its type is set explicitly and the
                // nullable list is sent as an int? array with its nulls included.
                cmd.Parameters.Add("target", NpgsqlDbType.Array | NpgsqlDbType.Integer);
                cmd.Parameters["target"].Value = plist.ToArray();

                int i = cmd.ExecuteNonQuery();
                // PeriodStart and PeriodEnd change only if at least one row was updated; zero rows
                // falls through to false with no message.
                if (i > 0) {
                    PeriodStart = first;
                    // PeriodEnd keeps the stored end_time, one period before tmr.
                    PeriodEnd = tmr - PeriodLength;
                    Session.Curr.Action("Załadowano Cele Produkcyjne");
                    return true;
                }
            } catch (Exception e) {
                Server.Log("Błąd aktualizacji listy celów dla daty: {0} - {1}", ProdDay, e.Message);
                MessageBox.Show("Podczas zapisywania Celów Producyjnych wystąpił nieznany błąd.\n"
                                + "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.", "Nieznany Błąd zapisywania Celów Producyjnych",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return false;
        }
    }
}
