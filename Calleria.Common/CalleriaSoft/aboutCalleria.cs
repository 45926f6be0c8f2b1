namespace CalleriaSoft
{
    /// <summary>
    /// The company the messages and the support line name. Also reached as Calleria.aboutCalleria,
    /// which inherits these members.
    /// </summary>
    public class aboutCalleria
    {
        public const string messageBoxCompanyName = "Calleria Soft";
        // The first commit holds no support number: the ServicePack label shows none.
        public const string companySupportNumber = "";
    }
}
