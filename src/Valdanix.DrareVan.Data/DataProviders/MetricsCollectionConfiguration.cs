namespace Valdanix.DrareVan.Data.DataProviders
{
    /// <summary>
    /// Metrics consent and the licence agreement version it was given for. Stored as XML (<see cref="FileName"/>),
    /// a default copy sits beside the executing assembly
    /// </summary>
    public class MetricsCollectionConfiguration
    {
        public const string FileName = "MetricsCollectionConfiguration.xml";

        /// <summary>
        /// Agreement version the server announces (header X-Agreement-Version)
        /// </summary>
        public static int CurrentVersion { get; set; }

        //Needed for serialization
        public MetricsCollectionConfiguration()
        {
        }

        public int AgreementVersion { get; set; }

        public bool AllowMetrics { get; set; }

        public bool WasSetDuringInstall { get; set; }

        public bool WasSetByDock { get; set; }
    }
}
