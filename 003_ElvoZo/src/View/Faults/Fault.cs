using System.Collections.Generic;
using System.Data;

namespace ElvoZo.View.Faults {
    /// <summary>
    /// A choice of the test grid's combo cells: ID is the value, Name is shown.
    /// </summary>
    public class Fault {
        private static List<Fault> allFaults;

        public int ID { get; private set; }
        public string Name { get; private set; }

        public static List<Fault> PassFail = new List<Fault> { new Fault(0, "OK"), new Fault(1, "NOK") };

        /// <summary>
        /// Read once from tdb."Faults", in id order.
        /// </summary>
        public static List<Fault> AllFaults {
            get {
                if (allFaults == null) {
                    var dt = new DataTable();
                    Server.DataAdapter("SELECT id, name FROM tdb.\"Faults\" ORDER BY id;").Fill(dt);
                    allFaults = new List<Fault>(dt.Rows.Count);
                    foreach (DataRow r in dt.Rows) {
                        allFaults.Add(new Fault((int)r["id"], (string)r["name"]));
                    }
                }
                return allFaults;
            }
        }

        public Fault(int id, string name) {
            ID = id;
            Name = name;
        }
    }
}
