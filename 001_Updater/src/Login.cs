/*
 * Modal dialog that takes a database user name and password and accepts them only after
 * PGCmd.TryLogin succeeds with them. Setting DialogResult to OK closes it, and the caller then
 * reads UserName and Password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
	public class Login : Form
	{
		Logger logger;
		
		Button blogin;
		TextBox tlogin, tpass;
		Label label1, label2;
		
		public string UserName {
			get { return tlogin.Text; }
		}
		
		public string Password {
			get { return tpass.Text; }
		}
		
		public Login()
		{
			// Stays Abort when the window is closed without a successful login, which the caller
			// treats as a cancel.
			DialogResult = DialogResult.Abort;
			
			InitializeComponent();
			logger = Logger.Get();
		}
		
		void Login_Shown(object sender, EventArgs e)
		{
			tlogin.Focus();
		}
		
		void blogin_Click(object sender, EventArgs e)
		{
			if(tlogin.Text.Length == 0 || tpass.Text.Length == 0) {
				MessageBox.Show("Login i/lub Hasło nie może być puste!", "Pusty Login/Hasło", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			
			try {
				var lok = PGCmd.TryLogin(tlogin.Text, tpass.Text);
				if(lok) {
					DialogResult = DialogResult.OK;
				} else {
					MessageBox.Show("Błędny login lub hasło!", "Nieudane logowanie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			} catch {
				// Any exception from starting psql or reading its output lands here and leaves the
				// dialog open for another try.
				MessageBox.Show("Podczas próby logowania wystąpił nieoczekiwany błąd.\nSpróbuj ponownie za kilka minut jeśli ten błąd bedzie się powtarzał skontaktuj się z Administratorem.",
				                "Nieoczekiwany błąd logowania.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}
		
		#region Wygenerowany kod
		
		System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Login));
			this.blogin = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tlogin = new System.Windows.Forms.TextBox();
			this.tpass = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// blogin
			// 
			this.blogin.Location = new System.Drawing.Point(140, 68);
			this.blogin.Name = "blogin";
			this.blogin.Size = new System.Drawing.Size(75, 23);
			this.blogin.TabIndex = 1;
			this.blogin.Text = "Login";
			this.blogin.UseVisualStyleBackColor = true;
			this.blogin.Click += new System.EventHandler(this.blogin_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Login:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(39, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Hasło:";
			// 
			// tlogin
			// 
			this.tlogin.AcceptsTab = true;
			this.tlogin.Location = new System.Drawing.Point(65, 15);
			this.tlogin.MaxLength = 25;
			this.tlogin.Name = "tlogin";
			this.tlogin.Size = new System.Drawing.Size(150, 20);
			this.tlogin.TabIndex = 4;
			// 
			// tpass
			// 
			this.tpass.Location = new System.Drawing.Point(65, 38);
			this.tpass.MaxLength = 60;
			this.tpass.Name = "tpass";
			this.tpass.Size = new System.Drawing.Size(150, 20);
			this.tpass.TabIndex = 5;
			this.tpass.UseSystemPasswordChar = true;
			// 
			// Login
			// 
			this.AcceptButton = this.blogin;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(227, 103);
			this.Controls.Add(this.tpass);
			this.Controls.Add(this.tlogin);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.blogin);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Login";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DalrelinDB Updater - Logowanie";
			this.Shown += new System.EventHandler(this.Login_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
