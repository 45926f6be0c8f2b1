using System.Runtime.CompilerServices;

// 012 systemAPI and SYSBatFileExecute are internal static classes that the programs call.
[assembly: InternalsVisibleTo("Calleria.ServicePack")]
[assembly: InternalsVisibleTo("Calleria.Shortcut")]
[assembly: InternalsVisibleTo("Calleria.BackupNotify")]
[assembly: InternalsVisibleTo("melteLor")]
[assembly: InternalsVisibleTo("Calleria.DataSyncService")]
[assembly: InternalsVisibleTo("Calleria.Tests")]
