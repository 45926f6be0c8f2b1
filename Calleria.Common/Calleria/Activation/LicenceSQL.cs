using GarreDor.Common;

namespace Calleria.Activation
{
    /// <summary>The SQL Server login the licence setup works with (security users, Windows authentication): the one in Config.ini.</summary>
    public static class LicenceSQL
    {
        public static string Server { get { return GlobalVariables.ServerName; } }
        public static string Instance { get { return GlobalVariables.SqlInstanceName; } }
        public static string UserID { get { return GlobalVariables.SqlUserId; } }
        public static string Password { get { return GlobalVariables.SqlPassword; } }
    }
}
