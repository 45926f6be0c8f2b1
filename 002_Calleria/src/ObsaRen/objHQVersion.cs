namespace ObsaRen
{
    /// <summary>The version the HQ server's database is at; null when the HQ server did not answer.</summary>
    public class objHQVersion
    {
        public string HQVersion;
    }
}
