/*
 * A plain value type grouping four public string fields, with no behaviour of its own.
 */
namespace LanriDor.AppMon.AmAdminConsole
{
    public struct DetailFile
    {
        public string name;
        public string showName;
        public string detail;
        public string path;
    }
}
