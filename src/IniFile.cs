using System.Text;
using System.Runtime.InteropServices;
namespace pRoof
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, 
            System.Text.StringBuilder retVal, int size, string filePath);
        //文件路径
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        //写
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The path is read on every call, so assigning a new path redirects later reads and
            // writes.
            WritePrivateProfileString(Section, Key, Value, path);
        }
        //读
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than the 4096-character buffer come back cut short, and a missing key
            // or file yields the empty default.
            StringBuilder temp = new StringBuilder(4096);
            GetPrivateProfileString(Section, Key, "", temp, 4096, path);
            return temp.ToString();
        }
    }
}
