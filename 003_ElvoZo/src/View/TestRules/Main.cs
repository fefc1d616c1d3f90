/*
 * A user control that lists the user's test rules from tdb."TestRules" in a grid bound to a
 * DataTable and writes each edit straight to the database. On load it fills the table and appends
 * an empty row that takes a new rule. An edited pattern must compile as a regular expression
 * before the change handler inserts or updates the row. Rows are deleted through remove, reached
 * from the Usuń button or the Delete key. The model's TestRule list gets each new rule added, and
 * is reloaded after an update or a button delete.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ElvoZo.View.TestRules
{
	/// <summary>
	/// Description of Main.
	/// </summary>
	public class Main : AbstractView
	{
		/// <summary>
		/// Fills dt once on load; inserts, updates and deletes run through their own commands, not
		/// this adapter.
		/// </summary>
		Npgsql.NpgsqlDataAdapter da;
		/// <summary>
		/// Bound to the grid, so removing a row here removes it from view.
		/// </summary>
		System.Data.DataTable dt = new System.Data.DataTable();
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tlp;
		private System.Windows.Forms.DataGridView dgv;
		private System.Windows.Forms.Panel pbtns;
		private System.Windows.Forms.Button bdelete;
		private System.Windows.Forms.Panel phint;
		private System.Windows.Forms.DataGridViewTextBoxColumn cid;
		private System.Windows.Forms.DataGridViewTextBoxColumn cpattern;
		private System.Windows.Forms.DataGridViewTextBoxColumn cdesc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btest;
		private System.Windows.Forms.TextBox tproduct;
		private System.Windows.Forms.CheckBox cselected;

		public
		Main()
		{
			this.InitializeComponent();
			this.Text = "Lista Reguł Testów";
		}

		void Main_Load(object sender, EventArgs e)
		{
			// The connection must be open before the adapter is created and filled.
			Server.Connect();
			// Only ids above 100 are loaded for editing; btest_Click marks ids below 100 as
			// built-in.
			da = Server.DataAdapter("SELECT id, pattern, description FROM tdb.\"TestRules\" WHERE id > 100 ORDER BY id;");
			da.Fill(dt);
			// An empty row in the table takes a new rule, as Mono's grid loses what is typed into
			// its own new row.
			dt.Rows.Add();
			dgv.DataSource = dt;
		}

		void dgv_CellValidating(object sender, System.Windows.Forms.DataGridViewCellValidatingEventArgs e)
		{
			// Column 1 is the pattern; cancelling keeps the user in the cell until the text
			// compiles.
			if (e.ColumnIndex == 1) {
				try {
					Regex r = new Regex( (string) e.FormattedValue );
				}
				catch (System.ArgumentException) {
					MessageBox.Show("Podana wartość nie jest prawidłowym wyrażeniem regularnym!",
					                "Błędny wzorzec",
					                MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel = true;
				}
			}
		}

		void dgv_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			// Skips the header row (-1) and the hidden id column 0, so writing the new id into
			// column 0 after an insert does not start another save.
			if (e.RowIndex < 0 || e.ColumnIndex < 1)
				return;
			
			Npgsql.NpgsqlCommand cmd;
			
			object id = dgv[0, e.RowIndex].Value;
			// A row without an id is not in the database yet, which is the empty row for a new
			// rule.
			if (id == null || id is System.DBNull) {
				
				// don't create new empty rules
				//
				object name = dgv[1, e.RowIndex].Value;
				// Editing only the description of the empty row saves nothing; once a pattern is
				// typed, both values are inserted together.
				if (name == null || name is System.DBNull)
					return;

				// insert a new rule
				//
				try {
					// Both statements run in one command, so ExecuteScalar returns the id the
					// sequence just gave this insert. required gets an array holding one NULL,
					// matching the new int?[] { null } given to the model.
					cmd = Server.Command("INSERT INTO tdb.\"TestRules\" (pattern, description, required) VALUES(:pattern, :description, '{NULL}'); select currval('tdb.\"TestRules_id_seq\"');");
					cmd.Parameters.AddWithValue("pattern", dgv[1, e.RowIndex].Value);
					cmd.Parameters.AddWithValue("description", dgv[2, e.RowIndex].Value);
					id = cmd.ExecuteScalar();
					
					// currval comes back as a long, which is narrowed to int for the model.
					if (id != null && ((long) id) > 0) {
						dgv[0, e.RowIndex].Value = id;  // we modify row in grid viev, it'll be readen again from db on refresh
						// Another empty row is appended so there is always one to type the next
						// rule into.
						dt.Rows.Add();
						Session.Curr.Action("Dodano nową Regułę Testów");
						ElvoZo.Model.TestRule.Add((int) (long) id, (string) dgv[1, e.RowIndex].Value, dgv[2, e.RowIndex].Value as string, new int?[] { null });
					}
				}
				catch (Exception exc) {
					Server.Log("Błąd dodawania Reguły Testów - {0}", exc.Message);
					MessageBox.Show("Podczas dodawania nowej Reguły Testów wystąpił nieznany błąd.\n"+
					                "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.",
					                "Nieznany błąd dodawania Reguły Testów",
					                MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else {
				// update exisiting rule
				//
				try {
					cmd = Server.Command("UPDATE tdb.\"TestRules\" SET pattern = :pattern, description = :description WHERE id = :id;");
					cmd.Parameters.AddWithValue("id", id);
					cmd.Parameters.AddWithValue("pattern", dgv[1, e.RowIndex].Value);
					cmd.Parameters.AddWithValue("description", dgv[2, e.RowIndex].Value);
					
					// The action is logged only if a row matched the id, but the model is reloaded
					// either way.
					if (cmd.ExecuteNonQuery() > 0)
						Session.Curr.Action("Zapisano zmiany w Regule Testów {0}", dgv[2, e.RowIndex].Value);
					ElvoZo.Model.TestRule.Reload();
				}
				catch (Exception exc) {
					Server.Log("Błąd modyfikacji Reguły Testów #{0} - {1}", id, exc.Message);
					MessageBox.Show("Podczas próby modyfikacji Reguły Testów wystąpił nieznany błąd.\n"+
					                "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.",
					                "Nieznany błąd modyfiacji Reguły Testów",
					                MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Returns true for a row with no id, since nothing is stored for it, or if the DELETE
		/// removed a row. Returns false if no row matched or the command threw; a thrown error is
		/// logged.
		/// </summary>
		private bool remove(DataGridViewRow row)
		{
			if (row.Cells[0].Value is System.DBNull)
				return true;
			
			Npgsql.NpgsqlCommand cmd = Server.Command("DELETE FROM tdb.\"TestRules\" WHERE id = :id;");
			try {
				int id = (int) row.Cells[0].Value;
				cmd.Parameters.AddWithValue("id", id);
				return cmd.ExecuteNonQuery() > 0;
			}
			catch (Exception exc) {
				Server.Log("Błąd usuwania Reguły Testów #{0} - {1}", row.Cells[0].Value, exc.Message);
			}
			return false;
		}

		void dgv_UserDeletingRow(object sender, System.Windows.Forms.DataGridViewRowCancelEventArgs e)
		{
			// With no rows there is nothing to delete.
			if (dgv.Rows.Count == 0)
				return;
				
			// The event is cancelled on failure, so the grid row stays while the rule stays in the
			// database.
			if (remove(e.Row))
				Session.Curr.Action("Pomyślnie skasowano Regułe Testów {0}", e.Row.Cells[1].Value);
			else {
				e.Cancel = true;
				MessageBox.Show("Podczas usuwania Reguły Testów wystąpił nieznany błąd.\n"+
				                "Spróbuj ponownie za kilka minut lub skontaktuj się z Administratorem.",
				                "Nieznany błąd usuwania Reguły Testów",
				                MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		
		// Mono's grid never raises UserDeletingRow, so the Delete key goes through Usuń.
		void dgv_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
				bdelete_Click(sender, e);
		}
		
		void bdelete_Click(object sender, EventArgs e)
		{
			int deleted = 0;
			// The empty row that takes a new rule stays, as the grid's own new row does. From the
			// last row up, as Mono's grid finds a row's data by its index.
			DataGridViewRow[] rows = dgv.SelectedRows.Cast<DataGridViewRow>()
				.Where(r => !(r.Cells[0].Value is System.DBNull && r.Cells[1].Value is System.DBNull))
				.OrderByDescending(r => r.Index).ToArray();
			// A single row goes through dgv_UserDeletingRow, which shows an error message on
			// failure. Several rows are removed without messages and counted: with 3 selected and
			// 2 removed, the logged action reads "Skasowano 2/3".
			if (rows.Length == 1) {
				DataGridViewRowCancelEventArgs a = new DataGridViewRowCancelEventArgs(rows[0]);
				dgv_UserDeletingRow(sender, a);
				// The row goes from the bound table; Mono's Rows.RemoveAt leaves the table as it was.
				if (!a.Cancel)
					dt.Rows.Remove(((DataRowView) a.Row.DataBoundItem).Row);
			}
			else if (rows.Length > 0) {
				int selected = rows.Length;
				foreach (DataGridViewRow row in rows) {
					if (remove(row)) {
						dt.Rows.Remove(((DataRowView) row.DataBoundItem).Row);
						++deleted;
					}
				}
				if (deleted == selected)
					Session.Curr.Action("Pomyślnie skasowano {0} Reguł Testów", deleted);
				else
					Session.Curr.Action("Skasowano {0}/{1} Reguł Testów", deleted, selected);
			}
			// Runs even when nothing was selected or deleted.
			ElvoZo.Model.TestRule.Reload();
		}

		void btest_Click(object sender, EventArgs e)
		{
			Model.TestRule found = null;
			// Selected mode tests rows in selection order and stops at the first match. Patterns
			// that no longer compile, the empty row and a rule that could not be saved are skipped.
			// Otherwise the model's Find searches all rules.
			if (cselected.Checked)
			{
				Regex r;
				foreach (DataGridViewRow rule in dgv.SelectedRows)
				{
					try {
						// The empty row's DBNull pattern becomes null through as, and Regex then
						// throws ArgumentNullException, an ArgumentException, so the row is
						// skipped below.
						r = new Regex( rule.Cells[1].Value as string );
						if (r.IsMatch(tproduct.Text))
						{
							// Built from the grid cells only to name the match in the message; the
							// model is left unchanged.
							found = new Model.TestRule(
							              	(int) rule.Cells[0].Value,
							              	(string) rule.Cells[1].Value,
							              	rule.Cells[2].Value as string, new int?[] { null });
							break;
						}
					}
					catch (System.ArgumentException) {
						;
					}
					catch (System.InvalidCastException) {
						;
					}
				}
			}
			else
				found = Model.TestRule.Find(tproduct.Text);
				
			// With Find returning a rule with id 42, " (wbudowana)" is appended to its description
			// in the message.
			if (found == null)
				MessageBox.Show(string.Format("Nie znaleziono reguły pasującej do frazy \"{0}\"", tproduct.Text),
				                "Nie znaleziono Reguły Testów",
				                MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show(string.Format("Do frazy \"{2}\" pasuje reguła \"{0}\"{1}", 
				                              found.Description, (found.ID<100)? " (wbudowana)" : "",
				                              tproduct.Text),
				                "Znaleziono pasującą Regułę Testów",
				                MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		
		
		
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			// The base view releases its own resources after this control's container.
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Lays out the grid on the left, a 262-pixel hint panel on the right and a 33-pixel button
		/// strip across both. AllowUserToAddRows and AllowUserToDeleteRows are off, so new rules
		/// come from the empty row in dt and deletion from the Usuń button or Delete key. The id
		/// column stays hidden, and the hint text is read from resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.tlp = new System.Windows.Forms.TableLayoutPanel();
			this.dgv = new System.Windows.Forms.DataGridView();
			this.cid = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cpattern = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cdesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pbtns = new System.Windows.Forms.Panel();
			this.cselected = new System.Windows.Forms.CheckBox();
			this.btest = new System.Windows.Forms.Button();
			this.tproduct = new System.Windows.Forms.TextBox();
			this.bdelete = new System.Windows.Forms.Button();
			this.phint = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.tlp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
			this.pbtns.SuspendLayout();
			this.phint.SuspendLayout();
			this.SuspendLayout();
			// 
			// tlp
			// 
			this.tlp.ColumnCount = 2;
			this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 262F));
			this.tlp.Controls.Add(this.dgv, 0, 0);
			this.tlp.Controls.Add(this.pbtns, 0, 1);
			this.tlp.Controls.Add(this.phint, 1, 0);
			this.tlp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlp.Location = new System.Drawing.Point(0, 0);
			this.tlp.Name = "tlp";
			this.tlp.RowCount = 2;
			this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
			this.tlp.Size = new System.Drawing.Size(700, 400);
			this.tlp.TabIndex = 0;
			// 
			// dgv
			// 
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.dgv.AllowUserToAddRows = false;
			this.dgv.AllowUserToDeleteRows = false;
			this.dgv.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dgv.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgv.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
						this.cid,
						this.cpattern,
						this.cdesc});
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dgv.DefaultCellStyle = dataGridViewCellStyle3;
			this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgv.Location = new System.Drawing.Point(3, 3);
			this.dgv.Name = "dgv";
			this.dgv.RowHeadersVisible = false;
			this.dgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgv.Size = new System.Drawing.Size(432, 361);
			this.dgv.TabIndex = 0;
			this.dgv.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgv_CellValidating);
			this.dgv.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellValueChanged);
			this.dgv.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dgv_UserDeletingRow);
			this.dgv.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgv_KeyDown);
			// 
			// cid
			// 
			this.cid.DataPropertyName = "id";
			this.cid.HeaderText = "ID";
			this.cid.Name = "cid";
			this.cid.Visible = false;
			// 
			// cpattern
			// 
			this.cpattern.DataPropertyName = "pattern";
			this.cpattern.FillWeight = 120F;
			this.cpattern.HeaderText = "Wzorzec";
			this.cpattern.MinimumWidth = 100;
			this.cpattern.Name = "cpattern";
			// 
			// cdesc
			// 
			this.cdesc.DataPropertyName = "description";
			this.cdesc.FillWeight = 250F;
			this.cdesc.HeaderText = "Opis";
			this.cdesc.MinimumWidth = 250;
			this.cdesc.Name = "cdesc";
			// 
			// pbtns
			// 
			this.tlp.SetColumnSpan(this.pbtns, 2);
			this.pbtns.Controls.Add(this.cselected);
			this.pbtns.Controls.Add(this.btest);
			this.pbtns.Controls.Add(this.tproduct);
			this.pbtns.Controls.Add(this.bdelete);
			this.pbtns.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pbtns.Location = new System.Drawing.Point(3, 370);
			this.pbtns.Name = "pbtns";
			this.pbtns.Size = new System.Drawing.Size(694, 27);
			this.pbtns.TabIndex = 1;
			// 
			// cselected
			// 
			this.cselected.AutoSize = true;
			this.cselected.Checked = true;
			this.cselected.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cselected.Location = new System.Drawing.Point(182, 5);
			this.cselected.Name = "cselected";
			this.cselected.Size = new System.Drawing.Size(140, 17);
			this.cselected.TabIndex = 4;
			this.cselected.Text = "tylko zaznaczone regyły";
			this.cselected.UseVisualStyleBackColor = true;
			// 
			// btest
			// 
			this.btest.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.btest.Location = new System.Drawing.Point(106, 0);
			this.btest.Name = "btest";
			this.btest.Size = new System.Drawing.Size(70, 24);
			this.btest.TabIndex = 3;
			this.btest.Text = "Testuj";
			this.btest.UseVisualStyleBackColor = true;
			this.btest.Click += new System.EventHandler(this.btest_Click);
			// 
			// tproduct
			// 
			this.tproduct.Location = new System.Drawing.Point(0, 3);
			this.tproduct.Name = "tproduct";
			this.tproduct.Size = new System.Drawing.Size(100, 20);
			this.tproduct.TabIndex = 2;
			// 
			// bdelete
			// 
			this.bdelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bdelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.bdelete.Location = new System.Drawing.Point(624, 0);
			this.bdelete.Name = "bdelete";
			this.bdelete.Size = new System.Drawing.Size(70, 24);
			this.bdelete.TabIndex = 0;
			this.bdelete.Text = "Usuń";
			this.bdelete.UseVisualStyleBackColor = true;
			this.bdelete.Click += new System.EventHandler(this.bdelete_Click);
			// 
			// phint
			// 
			this.phint.Controls.Add(this.label2);
			this.phint.Dock = System.Windows.Forms.DockStyle.Fill;
			this.phint.Location = new System.Drawing.Point(441, 3);
			this.phint.Name = "phint";
			this.phint.Size = new System.Drawing.Size(256, 361);
			this.phint.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 3);
			this.label2.MaximumSize = new System.Drawing.Size(250, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(249, 455);
			this.label2.TabIndex = 1;
			this.label2.Text = resources.GetString("label2.Text");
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
			((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
			this.pbtns.ResumeLayout(false);
			this.pbtns.PerformLayout();
			this.phint.ResumeLayout(false);
			this.phint.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
