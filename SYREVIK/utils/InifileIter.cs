namespace utils
{
    /// <summary>
    /// One section of an ini file.
    /// </summary>
    public class InifileIter
    {
        public string section;
        public string iniPath;

        public InifileIter(string section, string iniPath)
        {
            this.section = section;
            this.iniPath = iniPath;
        }
    }
}
