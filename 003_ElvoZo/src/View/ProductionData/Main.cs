/*
 * Both grids are bound to Helper's period and product lists, and the label shows Helper.Total
 * whenever any of its properties changes. On load the view connects, loads today and starts a
 * timer at Helper.UpdatePeriod. Ticks refresh with false, the button refreshes with true, and a
 * new date reloads that day. An edited target goes through Helper.UpdateTargets, and Export writes
 * one of the two lists.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ElvoZo.View.ProductionData {
    /// <summary>
    /// A day's production per hour, with its targets, and per product, with the totals.
    /// </summary>
    public class Main : AbstractView {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tlp;
        private System.Windows.Forms.Panel ptop;
        private System.Windows.Forms.DateTimePicker dtday;
        private System.Windows.Forms.Button brefresh;
        private System.Windows.Forms.Button bexport;
        private System.Windows.Forms.Label ltotal;
        private System.Windows.Forms.DataGridView dgvperiods;
        private System.Windows.Forms.DataGridViewTextBoxColumn cperiod;
        private System.Windows.Forms.DataGridViewTextBoxColumn ctarget;
        private System.Windows.Forms.DataGridViewTextBoxColumn cppassed;
        private System.Windows.Forms.DataGridViewTextBoxColumn cpcount;
        private System.Windows.Forms.DataGridViewTextBoxColumn cpyield;
        private System.Windows.Forms.DataGridView dgvproducts;
        private System.Windows.Forms.DataGridViewTextBoxColumn cproduct;
        private System.Windows.Forms.DataGridViewTextBoxColumn cpassed;
        private System.Windows.Forms.DataGridViewTextBoxColumn ccount;
        private System.Windows.Forms.DataGridViewTextBoxColumn cyield;
        private System.Windows.Forms.Timer tupdate;

        public Main() {
            InitializeComponent();
            this.Text = "Dane Produkcyjne";
            // Columns aren't generated; each column's DataPropertyName picks the property it shows
            // from the bound items: Parameter, Target, Passed, Count or Yield.
            dgvperiods.DataSource = Helper.Periods;
            dgvproducts.DataSource = Helper.Products;
            // Subscribing here, before Load, keeps the label in step with every change of Total
            // from the first load on.
            Helper.Total.PropertyChanged += (s, e) => ShowTotal();
        }

        private void Main_Load(object sender, EventArgs e) {
            Server.Connect();
            Helper.Load(DateTime.Today);
            ShowTotal();
            // Interval takes whole milliseconds, so an UpdatePeriod of 5 minutes gives 300000 and
            // any fraction of a millisecond is dropped; a period under one millisecond makes the
            // setter throw.
            tupdate.Interval = (int)Helper.UpdatePeriod.TotalMilliseconds;
            tupdate.Start();
        }

        private void ShowTotal() {
            // P1 shows Yield as a percentage with one decimal, so 0.925 appears as 92.5 percent in
            // the culture's form.
            ltotal.Text = string.Format("Razem: zdane {0} z {1}, wydajność {2:P1}", Helper.Total.Passed, Helper.Total.Count, Helper.Total.Yield);
        }

        private void dtday_ValueChanged(object sender, EventArgs e) {
            // Date drops the picker's time of day, so picking a day always loads it from midnight.
            Helper.Load(dtday.Value.Date);
        }

        private void brefresh_Click(object sender, EventArgs e) {
            Helper.Refresh(true);
        }

        /// <summary>
        /// Each tick, one Interval after the last, refreshes with false, where the button passes
        /// true.
        /// </summary>
        private void tupdate_Tick(object sender, EventArgs e) {
            Helper.Refresh(false);
        }

        private void dgvperiods_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            // Row -1 is the header; Target is the only column of this grid that isn't read only,
            // so it is the only edit passed on.
            if (e.RowIndex >= 0 && e.ColumnIndex == ctarget.Index) {
                Helper.UpdateTargets();
            }
        }

        private void bexport_Click(object sender, EventArgs e) {
            var export = new Export(Helper.Periods.Count, Helper.Products.Count);
            // The dialog disposes itself once its save has finished; a cancelled one goes at once.
            if (export.ShowDialog(this) == DialogResult.OK) {
                // Mode 1 exports the hourly rows and any other mode the product rows, each as an
                // array of the rows as they stand now.
                export.Save((export.Mode == 1 ? Helper.Periods : Helper.Products).ToArray());
            } else {
                export.Dispose();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                // components holds the update timer, so disposing the view also stops its ticks.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The top bar spans both columns in a 33-pixel row, and below it the hour grid and the
        /// product grid each take half the width.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tlp = new System.Windows.Forms.TableLayoutPanel();
            this.ptop = new System.Windows.Forms.Panel();
            this.dtday = new System.Windows.Forms.DateTimePicker();
            this.brefresh = new System.Windows.Forms.Button();
            this.bexport = new System.Windows.Forms.Button();
            this.ltotal = new System.Windows.Forms.Label();
            this.dgvperiods = new System.Windows.Forms.DataGridView();
            this.cperiod = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ctarget = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cppassed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpcount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpyield = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvproducts = new System.Windows.Forms.DataGridView();
            this.cproduct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpassed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ccount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cyield = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tupdate = new System.Windows.Forms.Timer(this.components);
            this.tlp.SuspendLayout();
            this.ptop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvperiods)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvproducts)).BeginInit();
            this.SuspendLayout();
            // 
            // tlp
            // 
            this.tlp.ColumnCount = 2;
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.Controls.Add(this.ptop, 0, 0);
            this.tlp.Controls.Add(this.dgvperiods, 0, 1);
            this.tlp.Controls.Add(this.dgvproducts, 1, 1);
            this.tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlp.Name = "tlp";
            this.tlp.RowCount = 2;
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlp.Size = new System.Drawing.Size(700, 400);
            this.tlp.TabIndex = 0;
            // 
            // ptop
            // 
            this.tlp.SetColumnSpan(this.ptop, 2);
            this.ptop.Controls.Add(this.dtday);
            this.ptop.Controls.Add(this.brefresh);
            this.ptop.Controls.Add(this.bexport);
            this.ptop.Controls.Add(this.ltotal);
            this.ptop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ptop.Name = "ptop";
            this.ptop.TabIndex = 0;
            // 
            // dtday
            // 
            this.dtday.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtday.Location = new System.Drawing.Point(0, 3);
            this.dtday.Name = "dtday";
            this.dtday.Size = new System.Drawing.Size(100, 20);
            this.dtday.TabIndex = 0;
            this.dtday.ValueChanged += new System.EventHandler(this.dtday_ValueChanged);
            // 
            // brefresh
            // 
            this.brefresh.Location = new System.Drawing.Point(106, 0);
            this.brefresh.Name = "brefresh";
            this.brefresh.Size = new System.Drawing.Size(75, 24);
            this.brefresh.TabIndex = 1;
            this.brefresh.Text = "Odśwież";
            this.brefresh.UseVisualStyleBackColor = true;
            this.brefresh.Click += new System.EventHandler(this.brefresh_Click);
            // 
            // bexport
            // 
            this.bexport.Location = new System.Drawing.Point(187, 0);
            this.bexport.Name = "bexport";
            this.bexport.Size = new System.Drawing.Size(75, 24);
            this.bexport.TabIndex = 2;
            this.bexport.Text = "Eksportuj";
            this.bexport.UseVisualStyleBackColor = true;
            this.bexport.Click += new System.EventHandler(this.bexport_Click);
            // 
            // ltotal
            // 
            this.ltotal.AutoSize = true;
            this.ltotal.Location = new System.Drawing.Point(280, 5);
            this.ltotal.Name = "ltotal";
            this.ltotal.TabIndex = 3;
            // 
            // dgvperiods
            // 
            this.dgvperiods.AllowUserToAddRows = false;
            this.dgvperiods.AllowUserToDeleteRows = false;
            this.dgvperiods.AutoGenerateColumns = false;
            this.dgvperiods.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvperiods.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                        this.cperiod,
                        this.ctarget,
                        this.cppassed,
                        this.cpcount,
                        this.cpyield});
            this.dgvperiods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvperiods.Name = "dgvperiods";
            this.dgvperiods.RowHeadersVisible = false;
            this.dgvperiods.TabIndex = 1;
            this.dgvperiods.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvperiods_CellValueChanged);
            // 
            // cperiod
            // 
            this.cperiod.DataPropertyName = "Parameter";
            dataGridViewCellStyle1.Format = "HH:mm";
            this.cperiod.DefaultCellStyle = dataGridViewCellStyle1;
            this.cperiod.HeaderText = "Godzina";
            this.cperiod.Name = "cperiod";
            this.cperiod.ReadOnly = true;
            // 
            // ctarget
            // 
            this.ctarget.DataPropertyName = "Target";
            this.ctarget.HeaderText = "Cel";
            this.ctarget.Name = "ctarget";
            // 
            // cppassed
            // 
            this.cppassed.DataPropertyName = "Passed";
            this.cppassed.HeaderText = "Zdane";
            this.cppassed.Name = "cppassed";
            this.cppassed.ReadOnly = true;
            // 
            // cpcount
            // 
            this.cpcount.DataPropertyName = "Count";
            this.cpcount.HeaderText = "Ilość";
            this.cpcount.Name = "cpcount";
            this.cpcount.ReadOnly = true;
            // 
            // cpyield
            // 
            this.cpyield.DataPropertyName = "Yield";
            dataGridViewCellStyle2.Format = "P1";
            this.cpyield.DefaultCellStyle = dataGridViewCellStyle2;
            this.cpyield.HeaderText = "Wydajność";
            this.cpyield.Name = "cpyield";
            this.cpyield.ReadOnly = true;
            // 
            // dgvproducts
            // 
            this.dgvproducts.AllowUserToAddRows = false;
            this.dgvproducts.AllowUserToDeleteRows = false;
            this.dgvproducts.AutoGenerateColumns = false;
            this.dgvproducts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvproducts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                        this.cproduct,
                        this.cpassed,
                        this.ccount,
                        this.cyield});
            this.dgvproducts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvproducts.Name = "dgvproducts";
            this.dgvproducts.ReadOnly = true;
            this.dgvproducts.RowHeadersVisible = false;
            this.dgvproducts.TabIndex = 2;
            // 
            // cproduct
            // 
            this.cproduct.DataPropertyName = "Parameter";
            this.cproduct.HeaderText = "Produkt";
            this.cproduct.Name = "cproduct";
            // 
            // cpassed
            // 
            this.cpassed.DataPropertyName = "Passed";
            this.cpassed.HeaderText = "Zdane";
            this.cpassed.Name = "cpassed";
            // 
            // ccount
            // 
            this.ccount.DataPropertyName = "Count";
            this.ccount.HeaderText = "Ilość";
            this.ccount.Name = "ccount";
            // 
            // cyield
            // 
            this.cyield.DataPropertyName = "Yield";
            dataGridViewCellStyle3.Format = "P1";
            this.cyield.DefaultCellStyle = dataGridViewCellStyle3;
            this.cyield.HeaderText = "Wydajność";
            this.cyield.Name = "cyield";
            // 
            // tupdate
            // 
            this.tupdate.Tick += new System.EventHandler(this.tupdate_Tick);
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
            ((System.ComponentModel.ISupportInitialize)(this.dgvperiods)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvproducts)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
