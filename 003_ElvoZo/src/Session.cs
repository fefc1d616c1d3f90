using System;

namespace ElvoZo
{
	/// <summary>
	/// The user's session: each action goes to the log and to whoever shows it, the main window's
	/// status strip.
	/// </summary>
	public class Session
	{
		public static Session Curr { get; private set; }

		public event Action<string> ActionDone;

		static Session ()
		{
			Curr = new Session ();
		}

		public void Action (string format, params object[] args)
		{
			string text = String.Format (format, args);
			Server.Log ("{0}", text);
			if (ActionDone != null) {
				ActionDone (text);
			}
		}
	}
}
