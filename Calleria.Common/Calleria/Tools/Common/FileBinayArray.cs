namespace Calleria.Tools.Common
{
    /// <summary>A file to attach to a mail: the path it is written to and its bytes.</summary>
    public class FileBinayArray
    {
        public string FileNameWithPath;
        public byte[] FileBinary;
    }
}
