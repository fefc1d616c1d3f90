/*
 * Each menu item names its view in its Tag, and view_Click passes that Tag to Helper.CreateView.
 * The view is then either docked in the panel or opened in a Second window, depending on the "W
 * osobnym oknie" item. The Session subscription in the constructor puts every logged action into
 * the status label. Window placement is saved and restored under the "MainWindow" key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ElvoZo.Properties;
using ElvoZo.View;

namespace ElvoZo.Sys
{
	/// <summary>
	/// The main window: a menu item for each view, which fills the window, or opens in a window of
	/// its own (Second) while "W osobnym oknie" is ticked.
	/// </summary>
	public class Main : Form
	{
		private System.Windows.Forms.MenuStrip menu;
		private System.Windows.Forms.ToolStripMenuItem mtestrules;
		private System.Windows.Forms.ToolStripMenuItem mtdb;
		private System.Windows.Forms.ToolStripMenuItem mproddata;
		private System.Windows.Forms.ToolStripMenuItem mwindow;
		private System.Windows.Forms.StatusStrip status;
		private System.Windows.Forms.ToolStripStatusLabel lstatus;
		private System.Windows.Forms.Panel pview;

		public Main ()
		{
			InitializeComponent ();
			// Each Session.Action call from now on replaces the status text, whichever view made
			// it.
			Session.Curr.ActionDone += text => lstatus.Text = text;
		}

		void Main_Load (object sender, EventArgs e)
		{
			Helper.SetupForm ("MainWindow", this);
		}

		void Main_FormClosed (object sender, FormClosedEventArgs e)
		{
			// The same "MainWindow" key is used in Main_Load, so the placement saved on close is
			// the one restored on the next start.
			Helper.SaveForm ("MainWindow", this);
		}

		void view_Click (object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			AbstractView view = Helper.CreateView ((string) item.Tag);
			// CreateView has already told the user why there is no view.
			if (view == null)
				return;

			// The item's image marks a view open in its own window.
			if (item.Image != null) {
				view.FindForm ().Activate ();
			} else if (mwindow.Checked) {
				// The image is set before Second is shown, so the item is marked as soon as its
				// window opens; Second is handed the item too.
				item.Image = Resources.talmelia.ToBitmap ();
				new Second (view, item).Show ();
			} else {
				// Clearing first keeps a single view in the panel, and the window title takes that
				// view's Text.
				pview.Controls.Clear ();
				pview.Controls.Add (view);
				Text = view.Text;
			}
		}

		private void InitializeComponent()
		{
			this.menu = new System.Windows.Forms.MenuStrip();
			this.mtestrules = new System.Windows.Forms.ToolStripMenuItem();
			this.mtdb = new System.Windows.Forms.ToolStripMenuItem();
			this.mproddata = new System.Windows.Forms.ToolStripMenuItem();
			this.mwindow = new System.Windows.Forms.ToolStripMenuItem();
			this.status = new System.Windows.Forms.StatusStrip();
			this.lstatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.pview = new System.Windows.Forms.Panel();
			this.menu.SuspendLayout();
			this.status.SuspendLayout();
			this.SuspendLayout();
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.mtestrules,
						this.mtdb,
						this.mproddata,
						this.mwindow});
			this.menu.Location = new System.Drawing.Point(0, 0);
			this.menu.Name = "menu";
			this.menu.Size = new System.Drawing.Size(884, 24);
			this.menu.TabIndex = 0;
			// 
			// mtestrules
			// 
			this.mtestrules.Name = "mtestrules";
			this.mtestrules.Tag = "TestRules";
			this.mtestrules.Text = "Reguły Testów";
			this.mtestrules.Click += new System.EventHandler(this.view_Click);
			// 
			// mtdb
			// 
			this.mtdb.Name = "mtdb";
			this.mtdb.Tag = "TDB";
			this.mtdb.Text = "Baza Testów";
			this.mtdb.Click += new System.EventHandler(this.view_Click);
			// 
			// mproddata
			// 
			this.mproddata.Name = "mproddata";
			this.mproddata.Tag = "ProductionData";
			this.mproddata.Text = "Dane Produkcyjne";
			this.mproddata.Click += new System.EventHandler(this.view_Click);
			// 
			// mwindow
			// 
			this.mwindow.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.mwindow.CheckOnClick = true;
			this.mwindow.Name = "mwindow";
			this.mwindow.Text = "W osobnym oknie";
			// 
			// status
			// 
			this.status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.lstatus});
			this.status.Location = new System.Drawing.Point(0, 539);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(884, 22);
			this.status.TabIndex = 2;
			// 
			// lstatus
			// 
			this.lstatus.Name = "lstatus";
			this.lstatus.Size = new System.Drawing.Size(0, 17);
			// 
			// pview
			// 
			this.pview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pview.Location = new System.Drawing.Point(0, 24);
			this.pview.Name = "pview";
			this.pview.Padding = new System.Windows.Forms.Padding(5);
			this.pview.Size = new System.Drawing.Size(884, 515);
			this.pview.TabIndex = 1;
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(884, 561);
			this.Controls.Add(this.pview);
			this.Controls.Add(this.status);
			this.Controls.Add(this.menu);
			this.Icon = Resources.talmelia;
			this.MainMenuStrip = this.menu;
			this.MinimumSize = new System.Drawing.Size(900, 600);
			this.Name = "Main";
			this.Text = "ElvoZo";
			this.Load += new System.EventHandler(this.Main_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Main_FormClosed);
			this.menu.ResumeLayout(false);
			this.menu.PerformLayout();
			this.status.ResumeLayout(false);
			this.status.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
