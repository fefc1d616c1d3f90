/*
 * Shared static helpers. CreateView builds view controls by name through reflection and caches
 * each one in views, so a later request for the same name returns the same instance. The extension
 * methods hash a string to lowercase hex SHA-256 and test whether two enum values share any flag
 * bits. SetupForm and SaveForm restore and store a form's window state, location and size in user
 * settings under a per-form key prefix. SetupForm also migrates settings once after an upgrade.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using ElvoZo.View;
using ElvoZo.View.TDB;

namespace ElvoZo
{
	public static class Helper
	{
		/// <summary>
		/// Keyed by the name passed to CreateView. A view is added only after its setup succeeds,
		/// so a failed view is tried again on the next call.
		/// </summary>
		private static Dictionary<string, AbstractView> views = new Dictionary<string, AbstractView> (3);
		private static string label = "ElvoZo - ";
		public static AbstractView CreateView (string view)
		{
			return CreateView (view, null);
		}
		public static AbstractView CreateView (string view, string assembly)
		{
			AbstractView a = null;

			if (views.TryGetValue (view, out a)) {
				return a;
			}

			try {
				// A null assembly name makes Activator search the calling assembly; the type must
				// be named Main inside the ElvoZo.View.<view> namespace.
				ObjectHandle oh = Activator.CreateInstance (assembly, "ElvoZo.View." + view + ".Main");
				a = oh.Unwrap () as AbstractView;

				a.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				a.Dock = DockStyle.Fill;
				// Prefixes the view's own caption, so a caption "X" becomes "ElvoZo - X".
				a.Text = label + a.Text;
				views.Add (view, a);
			} catch (Exception ex) {
				Server.Log ("Błąd tworzenia widoku {0} - {1}", view, ex.Message);
				if (ex.InnerException != null) {
					Server.Log ("# {0}\n{1}\n", ex.InnerException.Message, ex.InnerException.StackTrace);
				}
				MessageBox.Show (
					"Wybrana funkcja jest niedostępna!",
					"Funkcja niedostępna",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			// Null when instantiation or the cast to AbstractView failed, after the error has been
			// logged and the user shown a message.
			return a;
		}

		public static string SHA256 (this string password)
		{
			SHA256 sha256 = new SHA256Managed ();
			string hash = String.Empty;
			byte[] hashValue = sha256.ComputeHash (Encoding.UTF8.GetBytes (password), 0, Encoding.UTF8.GetByteCount (password));

			// Each byte becomes two lowercase hex digits, for example 10 becomes "0a", so the
			// result is 64 characters long.
			foreach (byte x in hashValue) {
				hash += x.ToString ("x2");
			}
			return hash;
		}

		public static bool IsSet (this Enum input, Enum matchTo)
		{
			// True when any bit is shared, not only when all are: 0b0110 with 0b0011 gives 0b0010,
			// so the result is true.
			return (Convert.ToUInt32 (input) & Convert.ToUInt32 (matchTo)) != 0;
		}

		public static void SetupForm (string key, Form form)
		{
			Properties.Settings config = Properties.Settings.Default;

			// Runs once after an upgrade: it pulls values from the previous version's settings,
			// then clears the flag and records the current version so it does not run again.
			if (config.Upgrade) {
				object version = config.GetPreviousVersion ("AppVersion");
				Server.Log ("Upgrade from {0} to {1}", version == null ? config.AppVersion : version, Server.AppVersion);
				config.Upgrade ();
				config.Upgrade = false;
				config.AppVersion = Server.AppVersion.ToString ();
				LabelPrinter.LoadLegacySettings ();
				config.Save ();
			}

			FormWindowState savedState = (FormWindowState) config[key + "State"];
			Point savedLocation = (Point) config[key + "Location"];
			Size savedSize = (Size) config[key + "Size"];
			Rectangle savedWindow = new Rectangle (savedLocation, savedSize);

			int start_screen = -1;
			string start = ConfigurationManager.AppSettings[key + "Start"];
			string start_scr = ConfigurationManager.AppSettings[key + "Screen"];

			if (String.Compare ("maximized", start, StringComparison.OrdinalIgnoreCase) == 0) {
				savedState = FormWindowState.Maximized;
				int.TryParse (start_scr, out start_screen);
			}

			if (savedState == FormWindowState.Maximized && start_screen > 0) {
				// The app-setting screen number counts from 1, and numbers past the screen count
				// fall back to the first screen. With 2 screens, 2 picks index 1 and 3 picks index
				// 0.
				Screen target = Screen.AllScreens[start_screen > Screen.AllScreens.Length ? 0 : start_screen - 1];

				form.StartPosition = FormStartPosition.Manual;
				form.Location = target.WorkingArea.Location;
			} else if (savedSize.Width > 300 || savedSize.Height > 300) {
				Screen targetDisplay = Screen.FromRectangle (savedWindow);
				savedWindow = Rectangle.Intersect (targetDisplay.WorkingArea, savedWindow);

				form.StartPosition = FormStartPosition.Manual;
				form.Location = savedWindow.Location;
				form.Size = savedWindow.Size;
			}

			// A minimized state is never restored, so the form opens in its last visible state.
			if (savedState != FormWindowState.Minimized) {
				form.WindowState = savedState;
			}
		}

		public static void SaveForm (string key, Form form)
		{
			Properties.Settings config = Properties.Settings.Default;

			// Nothing is saved while minimized, so the last visible geometry is kept.
			if (form.WindowState == FormWindowState.Minimized) {
				return;
			}

			// save state
			config[key + "State"] = form.WindowState;

			// save location and size if window is visible
			Rectangle window = new Rectangle (form.Location, form.Size);
			window = Rectangle.Intersect (Screen.GetWorkingArea (form), window);

			// Saves only when the visible part of the window is larger than 300 by 300 pixels.
			if (window.Width > 300 && window.Height > 300) {
				config[key + "Location"] = window.Location;

				// The size is skipped while maximized, so restoring brings back the earlier normal
				// size.
				if (form.WindowState != FormWindowState.Maximized) {
					config[key + "Size"] = window.Size;
				}
			}
			config.Save ();
		}
	}
}
