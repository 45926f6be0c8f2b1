/*
 * Names three URL kinds, each with a fixed integer code.
 */
namespace ObsaRen {

    public enum ServerIISURLType {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member.
        /// </summary>
        service = 1,
        backupdb = 2,
        servicepack = 3
    }
}
