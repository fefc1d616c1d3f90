/*
 * Shows, for the serial number picked in nsn, the latest run stored in tdb."TestDatabase" as a
 * grid of TestRow rows, and lets the user save a new run, accept or delete the last one, and print
 * the product label. Main_Load connects to the server before the first LoadRun. Each change of the
 * serial reloads the grid. Fault combo cells hold Names while shown and are turned into IDs only
 * while a save reads the rows. cmode and the static LabelPrinter.Mode follow each other both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElvoZo.View.TDB {
    /// <summary>
    /// The test results of a serial number: its last run shown, a new run saved, the last run
    /// accepted or deleted, and the product label printed.
    /// </summary>
    public class Main : AbstractView {
        /// <summary>
        /// Held for the view's lifetime; its PropertyChanged handler keeps cmode on
        /// printer.HeaderMode.
        /// </summary>
        private LabelPrinter printer;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tlp;
        private System.Windows.Forms.Panel ptop;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nsn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tproduct;
        private System.Windows.Forms.DataGridView dgv;
        private System.Windows.Forms.DataGridViewTextBoxColumn ctest;
        private System.Windows.Forms.DataGridViewTextBoxColumn cresult;
        private System.Windows.Forms.DataGridViewTextBoxColumn cfault;
        private System.Windows.Forms.DataGridViewTextBoxColumn ccomment;
        private System.Windows.Forms.Panel pbtns;
        private System.Windows.Forms.Button bsave;
        private System.Windows.Forms.Button baccept;
        private System.Windows.Forms.Button bdelete;
        private System.Windows.Forms.Button bprint;
        private System.Windows.Forms.ComboBox cmode;

        public Main() {
            InitializeComponent();
            this.Text = "Baza Testów";
        }

        private void Main_Load(object sender, EventArgs e) {
            // Must come before LoadRun, which queries the database straight away.
            Server.Connect();
            // The first LabelPrinter reports the changes of the static Mode.
            printer = new LabelPrinter();
            // When the index really changes, this assignment raises cmode_SelectedIndexChanged,
            // which writes the same text back to LabelPrinter.Mode.
            printer.PropertyChanged += (s, a) => cmode.SelectedItem = printer.HeaderMode;
            cmode.SelectedItem = printer.HeaderMode;
            LoadRun();
        }

        /// <summary>
        /// Shows the serial's last run, or the empty rows when it has none.
        /// </summary>
        private void LoadRun() {
            int sn = (int)nsn.Value;
            // Both stay null when the serial has no row at LastIter, and the parsers then get
            // null.
            object values = null, comments = null;
            var cmd = Server.Command("SELECT product, results, comments FROM tdb.\"TestDatabase\" WHERE sn = :sn AND nr = :nr;");
            cmd.Parameters.AddWithValue("sn", sn);
            // LastIter's result is cast to short to match the nr column; no bounds are checked
            // here.
            cmd.Parameters.AddWithValue("nr", (short)TDB.LastIter(sn));
            using (var dr = cmd.ExecuteReader()) {
                if (dr.Read()) {
                    // The as cast gives null instead of throwing when product is DBNull.
                    tproduct.Text = dr["product"] as string;
                    values = dr["results"];
                    comments = dr["comments"];
                }
            }
            // n counts every definition row, headers included. The parsers pad to it but never
            // cut: a stored {3,4} with n = 4 becomes {3,4,null,null}, while {1,2,3} with n = 2
            // stays three long.
            int n = TDB.TestDef.Rows.Count;
            dgv.Rows.Clear();
            dgv.Rows.AddRange(TestRow.Build(PSqlArrays.ParseInt(values, n), PSqlArrays.ParseString(comments, n)));
            // Build fills the fault cells with IDs, so they are turned into Names for the combo
            // cells.
            MapFaults(false);
        }

        private void nsn_ValueChanged(object sender, EventArgs e) {
            LoadRun();
        }

        /// <summary>
        /// Mono's combo cells keep the chosen Name as their value and take no other item once they
        /// hold an ID, so the grid holds Names: TestRow's IDs become Names when a run is shown, and
        /// IDs again while TestRow reads the run that is saved.
        /// </summary>
        private void MapFaults(bool toId) {
            // The search direction follows toId. A value with no match, such as null or one
            // already mapped, is left as it is, so a second call in the same direction changes
            // nothing.
            foreach (var cell in dgv.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.OfType<DataGridViewComboBoxCell>())) {
                var fault = ((List<Faults.Fault>)cell.DataSource).FirstOrDefault(f => (toId ? (object)f.Name : f.ID).Equals(cell.Value));
                if (fault != null) {
                    cell.Value = toId ? (object)fault.ID : fault.Name;
                }
            }
        }

        /// <summary>
        /// Mono's combo editor starts at the item last chosen in its list, not at the cell's own.
        /// </summary>
        private void dgv_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
            var combo = e.Control as ComboBox;
            // Null when the cell is empty or does not hold a string, and the editor is then left
            // alone.
            var name = dgv.CurrentCell.Value as string;
            if (combo != null && name != null) {
                combo.SelectedIndex = combo.FindStringExact(name);
            }
        }

        private void bsave_Click(object sender, EventArgs e) {
            // Commits the cell still in edit, so Check and the loop below see its value.
            dgv.EndEdit();
            // Each row's Check returns how many of its results are missing. The cast assumes every
            // grid row is a TestRow.
            int missing = dgv.Rows.Cast<TestRow>().Sum(r => r.Check());
            if (missing > 0) {
                MessageBox.Show(string.Format("Brak wyników {0} testów. Uzupełnij je przed zapisem.", missing),
                                "Niepełne wyniki testów", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Results and comments are indexed by definition row, headers included, as Build reads them.
            int n = TDB.TestDef.Rows.Count, sn = (int)nsn.Value;
            var results = new int?[n];
            var comments = new string[n];
            bool passed = true;
            MapFaults(true);
            // i walks the definition rows and j walks the grid, which has no header rows. For the
            // types Header, PassFail and ValueRange, grid rows 0 and 1 fill results[1] and
            // results[2], and results[0] stays null.
            for (int i = 0, j = 0; i < n; i++) {
                if ((short)TDB.TestDef.Rows[i]["type"] == (short)TestType.Header) continue;
                var row = (TestRow)dgv.Rows[j++];
                results[i] = row.Value;
                comments[i] = row.Comment;
                // Only pass/fail rows decide the state. A nonzero value fails the run, and
                // value-range rows never do.
                if (row.Type == TestType.PassFail && row.Value != 0) passed = false;
            }
            // Puts Names back so the grid can be shown and edited again after the save.
            MapFaults(false);
            // The new run takes the next iteration number after the last one stored for this
            // serial.
            short nr = (short)(TDB.LastIter(sn) + 1);
            try {
                var cmd = Server.Command("INSERT INTO tdb.\"TestDatabase\" (sn, nr, product, date, state, results, comments) "
                                       + "VALUES (:sn, :nr, :product, :date, :state, :results, :comments);");
                cmd.Parameters.AddWithValue("sn", sn);
                cmd.Parameters.AddWithValue("nr", nr);
                cmd.Parameters.AddWithValue("product", tproduct.Text);
                cmd.Parameters.AddWithValue("date", DateTime.Now);
                cmd.Parameters.AddWithValue("state", passed ? 2 : 0);
                // The integer array type is given explicitly, while the comments' string[] type is
                // left to AddWithValue to infer.
                cmd.Parameters.Add("results", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Integer).Value = results;
                cmd.Parameters.AddWithValue("comments", comments);
                cmd.ExecuteNonQuery();
                Session.Curr.Action("Zapisano test {0} nr {1}", sn, nr);
            } catch (Exception exc) {
                // The error is only logged and shown. The grid keeps the entered values, so Save
                // can be pressed again.
                Server.Log("Błąd zapisu testu {0} - {1}", sn, exc.Message);
                MessageBox.Show("Podczas zapisywania testu wystąpił nieznany błąd.\n"
                                + "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.",
                                "Nieznany błąd zapisu testu", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void baccept_Click(object sender, EventArgs e) {
            int sn = (int)nsn.Value;
            short nr = (short)TDB.LastIter(sn);
            // A false return from Accept is reported as no test to accept.
            if (TDB.Accept(sn, nr)) {
                Session.Curr.Action("Zaakceptowano test {0} nr {1}", sn, nr);
            } else {
                MessageBox.Show("Brak testu do zaakceptowania dla numeru " + sn + ".", "Brak testu", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void bdelete_Click(object sender, EventArgs e) {
            int sn = (int)nsn.Value;
            short nr = (short)TDB.LastIter(sn);
            // Anything but Yes leaves the run in place.
            if (MessageBox.Show("Czy usunąć ostatni test numeru " + sn + "?", "Usuwanie testu",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
                return;
            }
            if (TDB.Delete(sn, nr)) {
                Session.Curr.Action("Usunięto test {0} nr {1}", sn, nr);
                // The grid is reloaded so it shows the run that is now the last.
                LoadRun();
            } else {
                MessageBox.Show("Brak testu do usunięcia dla numeru " + sn + ".", "Brak testu", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void bprint_Click(object sender, EventArgs e) {
            try {
                // The label gets the product text as typed and the serial as a string.
                new LabelPrinter(tproduct.Text, nsn.Value.ToString()).Print();
                Session.Curr.Action("Wydrukowano etykietę {0} {1}", tproduct.Text, nsn.Value);
            } catch (Exception exc) {
                Server.Log("Błąd drukowania etykiety {0} - {1}", nsn.Value, exc.Message);
                MessageBox.Show("Nie udało się wydrukować etykiety.", "Błąd drukowania", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void cmode_SelectedIndexChanged(object sender, EventArgs e) {
            LabelPrinter.Mode = (string)cmode.SelectedItem;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the view out in three rows: a fixed 33-pixel bar for serial and product, the grid
        /// filling the rest, and a 33-pixel button bar. nsn's Maximum is int.MaxValue, so the (int)
        /// casts of nsn.Value cannot overflow.
        /// </summary>
        private void InitializeComponent() {
            this.tlp = new System.Windows.Forms.TableLayoutPanel();
            this.ptop = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.nsn = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.tproduct = new System.Windows.Forms.TextBox();
            this.dgv = new System.Windows.Forms.DataGridView();
            this.ctest = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cresult = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cfault = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ccomment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pbtns = new System.Windows.Forms.Panel();
            this.bsave = new System.Windows.Forms.Button();
            this.baccept = new System.Windows.Forms.Button();
            this.bdelete = new System.Windows.Forms.Button();
            this.bprint = new System.Windows.Forms.Button();
            this.cmode = new System.Windows.Forms.ComboBox();
            this.tlp.SuspendLayout();
            this.ptop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nsn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            this.pbtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlp
            // 
            this.tlp.ColumnCount = 1;
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlp.Controls.Add(this.ptop, 0, 0);
            this.tlp.Controls.Add(this.dgv, 0, 1);
            this.tlp.Controls.Add(this.pbtns, 0, 2);
            this.tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlp.Name = "tlp";
            this.tlp.RowCount = 3;
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tlp.Size = new System.Drawing.Size(700, 400);
            this.tlp.TabIndex = 0;
            // 
            // ptop
            // 
            this.ptop.Controls.Add(this.label1);
            this.ptop.Controls.Add(this.nsn);
            this.ptop.Controls.Add(this.label2);
            this.ptop.Controls.Add(this.tproduct);
            this.ptop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ptop.Name = "ptop";
            this.ptop.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 6);
            this.label1.Name = "label1";
            this.label1.Text = "Numer seryjny:";
            // 
            // nsn
            // 
            this.nsn.Location = new System.Drawing.Point(90, 3);
            this.nsn.Maximum = new decimal(new int[] { int.MaxValue, 0, 0, 0 });
            this.nsn.Name = "nsn";
            this.nsn.Size = new System.Drawing.Size(100, 20);
            this.nsn.TabIndex = 0;
            this.nsn.ValueChanged += new System.EventHandler(this.nsn_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(210, 6);
            this.label2.Name = "label2";
            this.label2.Text = "Produkt:";
            // 
            // tproduct
            // 
            this.tproduct.Location = new System.Drawing.Point(265, 3);
            this.tproduct.Name = "tproduct";
            this.tproduct.Size = new System.Drawing.Size(200, 20);
            this.tproduct.TabIndex = 1;
            // 
            // dgv
            // 
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToDeleteRows = false;
            this.dgv.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                        this.ctest,
                        this.cresult,
                        this.cfault,
                        this.ccomment});
            this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv.Name = "dgv";
            this.dgv.RowHeadersVisible = false;
            this.dgv.TabIndex = 2;
            this.dgv.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgv_EditingControlShowing);
            // 
            // ctest
            // 
            this.ctest.HeaderText = "Test";
            this.ctest.Name = "ctest";
            this.ctest.ReadOnly = true;
            // 
            // cresult
            // 
            this.cresult.HeaderText = "Wynik";
            this.cresult.Name = "cresult";
            // 
            // cfault
            // 
            this.cfault.HeaderText = "Usterka";
            this.cfault.Name = "cfault";
            // 
            // ccomment
            // 
            this.ccomment.FillWeight = 200F;
            this.ccomment.HeaderText = "Komentarz";
            this.ccomment.Name = "ccomment";
            // 
            // pbtns
            // 
            this.pbtns.Controls.Add(this.bsave);
            this.pbtns.Controls.Add(this.baccept);
            this.pbtns.Controls.Add(this.bdelete);
            this.pbtns.Controls.Add(this.bprint);
            this.pbtns.Controls.Add(this.cmode);
            this.pbtns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbtns.Name = "pbtns";
            this.pbtns.TabIndex = 3;
            // 
            // bsave
            // 
            this.bsave.Location = new System.Drawing.Point(0, 0);
            this.bsave.Name = "bsave";
            this.bsave.Size = new System.Drawing.Size(75, 24);
            this.bsave.TabIndex = 0;
            this.bsave.Text = "Zapisz";
            this.bsave.UseVisualStyleBackColor = true;
            this.bsave.Click += new System.EventHandler(this.bsave_Click);
            // 
            // baccept
            // 
            this.baccept.Location = new System.Drawing.Point(81, 0);
            this.baccept.Name = "baccept";
            this.baccept.Size = new System.Drawing.Size(75, 24);
            this.baccept.TabIndex = 1;
            this.baccept.Text = "Akceptuj";
            this.baccept.UseVisualStyleBackColor = true;
            this.baccept.Click += new System.EventHandler(this.baccept_Click);
            // 
            // bdelete
            // 
            this.bdelete.Location = new System.Drawing.Point(162, 0);
            this.bdelete.Name = "bdelete";
            this.bdelete.Size = new System.Drawing.Size(75, 24);
            this.bdelete.TabIndex = 2;
            this.bdelete.Text = "Usuń";
            this.bdelete.UseVisualStyleBackColor = true;
            this.bdelete.Click += new System.EventHandler(this.bdelete_Click);
            // 
            // bprint
            // 
            this.bprint.Location = new System.Drawing.Point(280, 0);
            this.bprint.Name = "bprint";
            this.bprint.Size = new System.Drawing.Size(110, 24);
            this.bprint.TabIndex = 3;
            this.bprint.Text = "Drukuj etykietę";
            this.bprint.UseVisualStyleBackColor = true;
            this.bprint.Click += new System.EventHandler(this.bprint_Click);
            // 
            // cmode
            // 
            this.cmode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmode.Items.AddRange(new object[] {
                        "Auto",
                        "AODP",
                        "Brak"});
            this.cmode.Location = new System.Drawing.Point(396, 2);
            this.cmode.Name = "cmode";
            this.cmode.Size = new System.Drawing.Size(70, 21);
            this.cmode.TabIndex = 4;
            this.cmode.SelectedIndexChanged += new System.EventHandler(this.cmode_SelectedIndexChanged);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tlp);
            this.Name = "Main";
            this.Size = new System.Drawing.Size(700, 400);
            this.Load += new System.EventHandler(this.Main_Load);
            this.tlp.ResumeLayout(false);
            this.ptop.ResumeLayout(false);
            this.ptop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nsn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            this.pbtns.ResumeLayout(false);
            this.pbtns.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
