namespace Calleria.Tools.Common
{
    /// <summary>
    /// One INI file read and written key by key: Read(key, section) gives the value or "",
    /// Write(key, value, section) stores it at once.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        public string Read(string key, string section)
        {
            return new IniParser(path).GetSetting(section, key);
        }

        public void Write(string key, string value, string section)
        {
            IniParser parser = new IniParser(path);
            parser.AddSetting(section, key, value);
            parser.SaveSettings();
        }
    }
}
