/*
 * Manages an empty ServicePack.suc marker in AppPath\ServicePackLog, creating that folder when
 * absent. createServiceStatusFile removes any existing marker before writing a new one, while
 * DeleteServiceStatusFile ignores deletion failures.
 */
using System;
using System.IO;

namespace Calleria.ServicePack
{
    public static class ServicePackStatusFile
    {
        public static void DeleteServiceStatusFile(String AppPath)
        {
            if (!Directory.Exists(AppPath + @"\ServicePackLog"))
            {
                Directory.CreateDirectory(AppPath + @"\ServicePackLog");
            }

            String suc_file = AppPath + @"\ServicePackLog\ServicePack.suc";

            try
            {
                if (File.Exists(suc_file))
                {
                    File.Delete(suc_file);
                }
            }
            catch
            {

            }
        }

        public static void createServiceStatusFile(String AppPath)
        {
            DeleteServiceStatusFile(AppPath);

            if (!Directory.Exists(AppPath + @"\ServicePackLog"))
            {
                Directory.CreateDirectory(AppPath + @"\ServicePackLog");
            }

            String suc_file = AppPath + @"\ServicePackLog\ServicePack.suc";

            // The returned writer is closed at once so the new file is not left locked.
            File.CreateText(suc_file).Close();
        }
    }
}
