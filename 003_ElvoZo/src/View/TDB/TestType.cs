namespace ElvoZo.View.TDB {
    /// <summary>
    /// The type column of tdb."TestDefinition", a smallint.
    /// </summary>
    public enum TestType : short {
        Header = 0,
        PassFail = 1,
        ValueRange = 2
    }
}
