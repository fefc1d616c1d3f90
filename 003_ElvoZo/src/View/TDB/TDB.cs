/*
 * Loads the list of test definitions from the database once and turns each non-header definition
 * into an editable grid row. The static constructor of TDB fills TestDef and Tests before any
 * member is used, and TestRow builds its cells from those definition rows. Each TestRow converts
 * between its cells and a single nullable integer result. TDB's other methods read and change
 * stored results by sn and nr.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace ElvoZo.View.TDB {
    public class TDB {
        public static List<string> Tests { get; private set; }
        public static DataTable TestDef { get; private set; }

        /// <summary>
        /// Runs once before the first use of TDB. Connect and Close wrap only the definition load,
        /// so the later query methods rely on Server being usable on its own.
        /// </summary>
        static TDB() {
            Server.Connect();

            TestDef = new DataTable();
            Server.DataAdapter("SELECT * FROM tdb.\"TestDefinition\" ORDER BY id;").Fill(TestDef);

            Server.Close();

            // Tests holds the names in the same id order as TestDef rows, headers included.
            Tests = new List<string>();
            foreach (DataRow r in TDB.TestDef.Rows) {
                Tests.Add((string)r["name"]);
            }
        }

        /// <summary>
        /// Returns the highest stored nr for the serial number. max() gives DBNull when no row
        /// matches, so 0 means no iteration yet; otherwise the short is widened to int.
        /// </summary>
        public static int LastIter(int sn) {
            var cmd = Server.Command("SELECT max(nr) FROM tdb.\"TestDatabase\" WHERE sn = :sn;");
            cmd.Parameters.AddWithValue("sn", sn);

            object obj = cmd.ExecuteScalar();
            if (!(obj is DBNull)) {
                return (short)obj;
            }

            return 0;
        }

        public static bool Accept(int sn, short nr) {
            // The bitwise OR sets the lowest state bit and keeps the other bits. It returns true
            // when at least one row was updated.
            var cmd = Server.Command("UPDATE tdb.\"TestDatabase\" SET state = state | 1 WHERE sn = :sn AND nr = :nr;");
            cmd.Parameters.AddWithValue("sn", sn);
            cmd.Parameters.AddWithValue("nr", nr);

            return cmd.ExecuteNonQuery() > 0;
        }

        public static bool Delete(int sn, short nr) {
            var cmd = Server.Command("DELETE FROM tdb.\"TestDatabase\" WHERE sn = :sn AND nr = :nr;");
            cmd.Parameters.AddWithValue("sn", sn);
            cmd.Parameters.AddWithValue("nr", nr);

            return cmd.ExecuteNonQuery() > 0;
        }
    }

    public class TestRow : DataGridViewRow {
        public int Id { get; private set; }
        public TestType Type { get; private set; }
        /// <summary>
        /// Pass/fail encoding: null means no choice, 0 means column 1 holds 0, and any other choice
        /// gives the fault ID from column 2, or -2 when no fault is picked. A value range is stored
        /// as thousandths, so "1.234" becomes 1234.
        /// </summary>
        public int? Value {
            get {
                if (this.Cells[1].Value == null) {
                    return null;
                }

                if (this.Type == TestType.PassFail) {
                    if ((int)this.Cells[1].Value == 0) {
                        return 0;
                    } else {
                        return this.Cells[2].Value == null ? -2 : (int)this.Cells[2].Value;
                    }
                } else { // Value Range
                    return (int) ((decimal.Parse((string) this.Cells[1].Value))*1000m);
                }
            }

            set {
                if (this.Type == TestType.PassFail) {
                    // -1 clears the row just like null. Negative values other than -1 and -2 leave
                    // the cells unchanged.
                    if (value == null || value == -1) {
                        this.Cells[1].Value = null;
                        this.Cells[2].Value = null;
                    } else if (value == -2) {
                        this.Cells[1].Value = 1;
                        this.Cells[2].Value = null;
                    } else if (value == 0) {
                        this.Cells[1].Value = 0;
                        this.Cells[2].Value = null;
                    } else if (value > 0) {
                        this.Cells[1].Value = 1;
                        this.Cells[2].Value = value;
                    }
                } else { // Value Range
                    // Inverse of the getter: 1234 becomes 1.234 as text in the current culture.
                    this.Cells[1].Value = value == null ? null : (new decimal(value.Value) / 1000m).ToString(); 
                }

            }
        }
        public string Comment {
            get {
                return this.Cells[3].Value as string;
            }
            set {
                this.Cells[3].Value = value;
            }
        }

        public static TestRow[] Build() {
            return TestRow.Build(null, null);
        }

        public static TestRow[] Build(int?[] vals, string[] comment) {
            var rows = new List<TestRow>(TDB.TestDef.Rows.Count);
            // i counts every definition row, headers included, so vals and comment are indexed by
            // definition position, not by output position. With a header at 0, vals[0] is never
            // read.
            for (var i = 0; i < TDB.TestDef.Rows.Count; i++) {
                var r = TDB.TestDef.Rows[i];
                if ((short)r["type"] == (short)TestType.Header) {
                    continue;
                }

                var row = new TestRow(r);
                if (vals != null && i < vals.Length) {
                    row.Value = vals[i];
                }

                if (comment != null && i < comment.Length) {
                    // The literal text "NULL" is treated as no comment.
                    row.Comment = comment[i] == "NULL" ? null : comment[i];
                }

                rows.Add(row);
            }

            return rows.ToArray();
        }

        /// <summary>
        /// Cell layout: 0 is the read-only name, 1 is the result, 2 is the fault (or an empty
        /// read-only cell for ranges), and 3 is the comment. Other types get only the name cell.
        /// </summary>
        public TestRow(DataRow r) {
            Id = (int)r["id"];

            Type = (TestType)r["type"];

            Cells.Add(new DataGridViewTextBoxCell() { Value = r["name"] });
            Cells[0].ReadOnly = true;

            var extra = (short[])r["extra"];
            if (Type == TestType.PassFail) {
                Cells.AddRange(PassFailCell(),
                                FaultCell(extra[0]),
                                new DataGridViewTextBoxCell());
            } else if (Type == TestType.ValueRange) {
                Cells.AddRange(NumericUpDownCell(extra),
                                new DataGridViewTextBoxCell(),
                                new DataGridViewTextBoxCell());
                this.Cells[2].ReadOnly = true;
            }
        }

        private DataGridViewComboBoxCell PassFailCell() {
            return new DataGridViewComboBoxCell() { DataSource = Faults.Fault.PassFail,
                                                    DisplayMember = "Name", ValueMember = "ID" };
        }
        private DataGridViewComboBoxCell FaultCell(int faults) {
            return new DataGridViewComboBoxCell() { DataSource = Faults.Fault.AllFaults,
                                                        DisplayMember = "Name", ValueMember = "ID" };
        }
        private UI.DataGridViewNumericUpDownCell NumericUpDownCell(short[] extra) {
            // Without a fifth extra entry there is one decimal place. With 2 places, Increment is
            // 0.01.
            var c = new UI.DataGridViewNumericUpDownCell { DecimalPlaces = extra.Length > 4 ? extra[4] : 1 };
            c.Increment = c.DecimalPlaces == 0 ? 1.0m : (decimal)Math.Pow(10, -c.DecimalPlaces);
            // Joins the whole part and the fractional digits with a comma and parses the text in
            // the current culture, so extra 3 and 5 give "3,5".
            c.Minimum = decimal.Parse(string.Format("{0},{1}", extra[0], extra[1]));
            c.Maximum = decimal.Parse(string.Format("{0},{1}", extra[2], extra[3]));
            return c;
        }

        /// <summary>
        /// Gives 1 when the result cell is empty and 0 otherwise.
        /// </summary>
        public int Check() {
            return this.Cells[1].Value == null ? 1 : 0;
        }
    }
}
