namespace Calleria.Tools.Common
{
    /// <summary>The repair option given to DBCC CHECKDB / CHECKTABLE (NONE: check only).</summary>
    public class SQLDBCCArgument
    {
        public enum Type
        {
            NONE,
            REPAIR_FAST,
            REPAIR_REBUILD,
            REPAIR_ALLOW_DATA_LOSS
        }
    }
}
