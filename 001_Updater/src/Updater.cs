/*
 * Upgrades a database through the PostgreSQL command-line tools. Updater loads connection settings
 * into PGCmd's static Host, Port and DB and shows Login. Once shown, it reads the schema version
 * and asks before repeating or downgrading. It then backs up with pg_dump, runs the script file
 * and, only if that succeeded, the clean file. PGCmd starts each tool as a child process with
 * PGPASSWORD set and stdout redirected, and Logger is one shared instance that writes to
 * update.log and to the window's text box.
 */
using System;
using System.Windows.Forms;
using System.Configuration;

using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;

namespace Updater
{
	public class Logger : IDisposable
	{
		public static RichTextBox Box;
		public static Logger logger;
		
		public StreamWriter log;
		
		public static Logger Get()
		{
			if(logger == null) {
				logger = new Logger();
			}
			return logger;
		}
		
		/// <summary>
		/// Appends to update.log in the working directory, and AutoFlush puts each line on disk at
		/// once.
		/// </summary>
		private Logger()
		{
			log = new StreamWriter("update.log", true);
			log.AutoFlush = true;
			// A file longer than 8 bytes already holds earlier runs, so a 50-dash line separates
			// this run from them.
			if(log.BaseStream.Length > 8) {
				log.WriteLine(new string('-', 50));
			}
		}
		
		/// <summary>
		/// The format is applied once: the box gets the bare text, and the file gets it prefixed
		/// with the local date and time.
		/// </summary>
		public void Log(string format, params object[] args)
		{
			var text = String.Format(format, args);
			if(Box != null) {
				Box.AppendText(text +"\n");
			}
			if(log != null) {
				log.WriteLine("[{0} {1}] {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), text);
			}
		}
		
		public void Dispose()
		{
			if(log != null) {
				log.Close();
			}
		}
	}
	
	public class PGCmd
	{
		private static string pgdir = @"\PostgreSQL\9.2\bin\";
		private static string psql = "psql.exe";
		private static string pgdump = "pg_dump.exe";
		
		public static string PGVersion = null;
		
		public static string Host { get; set; }
		public static string Port { get; set; }
		public static string DB { get; set; }
		
		static PGCmd()
		{
			var ppath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + pgdir;
			// Without that folder, psql and pg_dump are taken from the PATH.
			if(!Directory.Exists(ppath)) { ppath = ""; psql = "psql"; pgdump = "pg_dump"; }
			psql = ppath + psql;
			pgdump = ppath + pgdump;
			
			Host = "localhost";
			Port = "5432";
			DB = "talmelia";
		}
		
		/// <summary>
		/// Wraps a value in double quotes for the command line. Backslashes before a quote are
		/// doubled and the quote is escaped, and trailing backslashes are doubled so they can't
		/// escape the closing quote. For example, ab\ becomes "ab\\". Null or empty is returned as
		/// is.
		/// </summary>
		static string Quote(string value)
		{
			if(string.IsNullOrEmpty(value)) return value;
			var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}
		
		/// <summary>
		/// Starts psql against Host, Port and DB as the quoted user, and appends args unquoted. The
		/// caller must read StandardOutput and close the process.
		/// </summary>
		public static Process PSql(string user, string pass, string args)
		{
			Process p = new Process();
			var si = new ProcessStartInfo(){
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = false,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				FileName = psql,
				Arguments = string.Format("-h {0} -p {1} -d {2} -U {3} {4}", Host, Port, DB, Quote(user), args)
			};
			// psql takes the password from this variable, so it does not need to prompt on the
			// hidden console.
			si.EnvironmentVariables.Add("PGPASSWORD", pass);
			p.StartInfo = si;
			p.Start();
			
			return p;
		}
		
		public static Process Dump(string user, string pass, string args)
		{
			string noPassword = null;
			Process p = new Process();
			var si = new ProcessStartInfo(){
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = false,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			
			// With no password, --no-password makes pg_dump fail instead of waiting for input, and
			// a null noPassword formats as an empty string.
			if(pass != null) {
				si.EnvironmentVariables.Add("PGPASSWORD", pass);
			} else {
				noPassword = " --no-password";
			}
			
			si.FileName = pgdump;
			si.Arguments = string.Format("-h {0} -p {1} -U {2}{3} {4}", Host, Port, Quote(user), noPassword, args);
			p.StartInfo = si;
			p.Start();
			
			return p;
		}
		
		/// <summary>
		/// Runs select version() and returns true only if psql exits with 0 in time. As a side
		/// effect it records the server version in PGVersion.
		/// </summary>
		public static bool TryLogin(string user, string pass)
		{
			var p = PSql(user, pass, string.Format("-c \"select version();\""));
			var data = p.StandardOutput.ReadToEnd();
			
			// ReadToEnd already waits for stdout to close. The loop then polls up to 9 times at 50
			// ms, about 450 ms, before killing the process.
			int timeout = 10;
			while(--timeout > 0) {
				if(p.HasExited) break;
				Thread.Sleep(50);
				p.Refresh();
			}
			
			if(!p.HasExited) {
				p.Kill();
				Thread.Sleep(100);
				p.Close();
				return false;
			}
			
			if(p.ExitCode == 0) {
				var pvs = data.Split('\n');
				// psql's default table output gives a header, a dashed line and then the value, so
				// index 2 is the first result row.
				PGVersion = pvs[2].Trim();
			}
			
			var ok = p.ExitCode == 0;
			p.Close();
			return ok;
		}
		
		static Version appv = null;
		public static Version GetDBVersion(string user, string pass)
		{
			// Each call reads the version anew, so it is current after an update; a failed lookup
			// returns the last version read.
			var p = PSql(user, pass, string.Format("-c \"select elvozo();\""));
			var data = p.StandardOutput.ReadToEnd();
			
			int timeout = 10;
			while(--timeout > 0) {
				if(p.HasExited) break;
				Thread.Sleep(50);
				p.Refresh();
			}
			
			if(!p.HasExited) {
				p.Kill();
				Thread.Sleep(100);
				p.Close();
				return null;
			}
			
			if(p.ExitCode == 0) {
				var pvs = data.Split('\n');
				appv = new Version(pvs[2].Trim());
			}
			p.Close();
			
			return appv;
		}
	}
	
	public class Updater : Form
	{
		Logger logger;
		RichTextBox llog;
		Button bupdate;
		
		string user, pass;
		string dump;
		
		/// <summary>
		/// Target version of this update, compared with what elvozo() reports.
		/// </summary>
		Version Version = new Version("1.7.0.0");
		
		public Updater()
		{
			InitializeComponent();
			
			Logger.Box = llog;
			logger = Logger.Get();
		}
		
		/// <summary>
		/// Each AppSettings key that is present overrides the PGCmd default from its static
		/// constructor, and a missing key keeps that default.
		/// </summary>
		void Updater_Load(object sender, EventArgs e)
		{
			// Wczytanie parametrów połączenia
			
			if(ConfigurationManager.AppSettings["Host"] != null) {
				PGCmd.Host = ConfigurationManager.AppSettings["Host"];
			}
			if(ConfigurationManager.AppSettings["Port"] != null) {
				PGCmd.Port = ConfigurationManager.AppSettings["Port"];
			}
			if(ConfigurationManager.AppSettings["DB"] != null) {
				PGCmd.DB = ConfigurationManager.AppSettings["DB"];
			}
			
			// Logowanie użytkownika
			
			var l = new Login();
			
			// Jeśli nie zalogowano kończymy
			
			if(l.ShowDialog(this) != DialogResult.OK) {
				// A cancelled login ends the application because this is the main form, and user
				// and pass stay unset.
				Close();
				return;
			}
			logger.Log("Pomyślnie Zalogowano jako {0} ({1} @ {2}:{3})", l.UserName, PGCmd.DB, PGCmd.Host, PGCmd.Port);
			
			// Przypisanie danych użytkownika
			
			user = l.UserName;
			pass = l.Password;
		}
		
		void Updater_Shown(object sender, EventArgs e)
		{
			bupdate_Click(sender, e);
		}
		
		void bupdate_Click(object sender, EventArgs e)
		{
			// Pobranie wersji bazy
			
			var dbv = PGCmd.GetDBVersion(user, pass);
			
			// Updateowanie jeśli potrzebna
			
			logger.Log("Baza ElvoZo {0} ({1})", dbv == null ? "(Nieznana)" : dbv.ToString(), PGCmd.PGVersion);
			if(dbv != null) {
				if(dbv == Version) {
					if(MessageBox.Show("Baza została już zaktualizowana do wersji "+Version+".\nCzy chcesz ponownie dokonać aktualizacji do tej wersji?",
					                   "Baza już zaktualizowana",
					                   MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						logger.Log("Przerwano.");
						return;
					}
				} else if(dbv > Version) {
					if(MessageBox.Show("Baza jest już w nowszej ("+dbv+"). Uruchomienie aktualizacji do wersji  "+Version+" może spowodować utratę danych.\nCzy mimo to chcesz uruchomić aktualizacji do tej wersji?",
					                "Baza jest w nowszej wersji",
					                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						logger.Log("Przerwano.");
						return;
					}
				}
			}
			
			// Rozpoczęcie aktualizacji
			
			logger.Log("Rozpoczunam aktualizowanie do wersji {0}", Version);
			
			// Kopia
			
			logger.Log("Tworzenie kopi zapasowej...");
			// The name is the current local time as 14 digits, day first, and the file goes in the
			// working directory.
			dump = DateTime.Now.ToString("ddMMyyyyHHmmss")+".dump";
			var arg = string.Format("--format plain --verbose --file \"{0}\" \"{1}\"", dump, PGCmd.DB);
			var p = PGCmd.Dump(user, pass, arg);
			// The backup must exit with 0 before the script runs. If it fails, the update stops
			// before anything is changed.
			p.WaitForExit();
			if(p.ExitCode == 0) {
				logger.Log("Utworzono kopie zapasową ("+dump+")");
			} else {
				logger.Log("Nie udało się utworzyć kopi zapasowej :(");
				p.Close();
				return;
			}
			p.Close();
			
			// Update
			
			logger.Log("Aktualizowanie struktury...");
			// script and clean are paths relative to the working directory; cleanup runs only
			// after the script succeeded. Their output is read before the wait, as psql stops once
			// the pipe is full.
			p = PGCmd.PSql(user, pass, string.Format("--host {0} --port {1} -d {2} -f script", PGCmd.Host, PGCmd.Port, PGCmd.DB));
			p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			var code = p.ExitCode;
			if(code == 0) {
				logger.Log("Pomyślnie zaktualizowano");
				p.Close();
				logger.Log("Sprzątanie...");
				p = PGCmd.PSql(user, pass, string.Format("--host {0} --port {1} -d {2} -f clean", PGCmd.Host, PGCmd.Port, PGCmd.DB));
				var output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				
				if(p.ExitCode == 0) {
					logger.Log("Zakończono");
					logger.Log("{0}", output);
				} else {
					logger.Log("Należy ręcznie wykoać sprzątanie");
				}
			} else {
				logger.Log("Nie udało się zaktualizować bazy :(");
				p.Close();
				return;
			}
			p.Close();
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
			this.llog = new System.Windows.Forms.RichTextBox();
			this.bupdate = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// llog
			// 
			this.llog.Location = new System.Drawing.Point(12, 12);
			this.llog.Name = "llog";
			this.llog.Size = new System.Drawing.Size(365, 209);
			this.llog.TabIndex = 0;
			this.llog.Text = "";
			// 
			// bupdate
			// 
			this.bupdate.Location = new System.Drawing.Point(302, 227);
			this.bupdate.Name = "bupdate";
			this.bupdate.Size = new System.Drawing.Size(75, 23);
			this.bupdate.TabIndex = 1;
			this.bupdate.Text = "Update";
			this.bupdate.UseVisualStyleBackColor = true;
			this.bupdate.Click += new System.EventHandler(this.bupdate_Click);
			// 
			// Updater
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(389, 262);
			this.Controls.Add(this.bupdate);
			this.Controls.Add(this.llog);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "Updater";
			this.Text = "ElvoZo Updater";
			this.Load += new System.EventHandler(this.Updater_Load);
			this.Shown += new System.EventHandler(this.Updater_Shown);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
