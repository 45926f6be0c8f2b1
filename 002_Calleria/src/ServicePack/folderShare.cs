/*
 * Adds an Allow full-control rule for the built-in Users or Administrators group to a folder's
 * access list. The rule is inherited by the folder's files and subfolders.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Calleria.IISConfig_FolderShare
{
    /// <summary>
    /// Gives a local group full control of a folder, inherited by its files and subfolders.
    /// </summary>
    public static class folderShare
    {
        public enum shareAccountGroup
        {
            User,
            localadmin
        }

        public static void createFolderGroupSecurity(shareAccountGroup accountGroup, string folderPath)
        {
            // Any value other than User, including localadmin, selects the built-in Administrators
            // group.
            SecurityIdentifier groupSid = (accountGroup == shareAccountGroup.User)
                ? new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)
                : new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            DirectoryInfo folder = new DirectoryInfo(folderPath);
            DirectorySecurity folderSecurity = folder.GetAccessControl();
            // The rule is added to the existing rules rather than replacing them, and nothing
            // changes on disk until SetAccessControl writes the list back.
            folderSecurity.AddAccessRule(new FileSystemAccessRule(groupSid, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            folder.SetAccessControl(folderSecurity);
        }
    }
}
