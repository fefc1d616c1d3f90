namespace ElvoZo.Properties {
    internal sealed partial class Settings {
        /// <summary>
        /// Mono doesn't implement the base method; null then stands for no previous version.
        /// </summary>
        public new object GetPreviousVersion(string propertyName) {
            try {
                return base.GetPreviousVersion(propertyName);
            } catch (global::System.NotImplementedException) {
                return null;
            }
        }
    }
}
