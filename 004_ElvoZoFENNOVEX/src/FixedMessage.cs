/*
 * Returns one constant message whenever the object is turned into text.
 */
using System;

namespace ElvoZo.FENNOVEX
{
	public class FixedMessage
	{
		public override string ToString()
		{
			// With no arguments and no braces, String.Format returns the text unchanged.
			return String.Format("A kto nie czytal ten tromba!");
		}
	}
}
