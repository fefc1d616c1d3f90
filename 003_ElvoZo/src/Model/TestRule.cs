using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace ElvoZo.Model
{
	/// <summary>
	/// A test rule: a regular expression over the product's name. Ids under 100 are built in.
	/// </summary>
	public class TestRule
	{
		private static List<TestRule> rules;

		private string pattern;
		private int?[] required;

		public int ID { get; private set; }
		public string Description { get; private set; }

		public TestRule (int id, string pattern, string description, int?[] required)
		{
			ID = id;
			Description = description;
			this.pattern = pattern;
			this.required = required;
		}

		/// <summary>
		/// All rules, in id order, read once on first use.
		/// </summary>
		private static List<TestRule> Rules {
			get {
				if (rules == null) {
					DataTable dt = new DataTable ();
					Server.DataAdapter ("SELECT id, pattern, description, required FROM tdb.\"TestRules\" ORDER BY id;").Fill (dt);
					rules = new List<TestRule> (dt.Rows.Count);
					foreach (DataRow r in dt.Rows) {
						rules.Add (new TestRule ((int) r["id"], r["pattern"] as string, r["description"] as string, PSqlArrays.ParseInt (r["required"], 1)));
					}
				}
				return rules;
			}
		}

		/// <summary>
		/// A list not read yet gets the rule from the database when it is.
		/// </summary>
		public static void Add (int id, string pattern, string description, int?[] required)
		{
			if (rules != null) {
				rules.Add (new TestRule (id, pattern, description, required));
			}
		}

		/// <summary>
		/// The rules are read again on next use, as an edit or a delete has changed them.
		/// </summary>
		public static void Reload ()
		{
			rules = null;
		}

		/// <summary>
		/// The first rule whose pattern matches the product, or null; a pattern that doesn't compile
		/// is passed over.
		/// </summary>
		public static TestRule Find (string product)
		{
			foreach (TestRule rule in Rules) {
				try {
					if (Regex.IsMatch (product, rule.pattern)) {
						return rule;
					}
				} catch (ArgumentException) {
				}
			}
			return null;
		}
	}
}
