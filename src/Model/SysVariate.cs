using System.Data;

namespace Patrol.Model
{
    /// <summary>
    /// 公共变量.
    /// </summary>
    public static class SysVariate
    {
        /// <summary>
        /// 数据库连接字符串.
        /// </summary>
        public static string ConnStr
        {
            get { return "Provider=Microsoft.Jet.Oledb.4.0;Data Source=" + LuangeMode.mMdbPath + ";Jet OLEDB:Database Password=" + Properties.Resources.PWD; }
        }
        /// <summary>
        /// 要打印的数据.
        /// </summary>
        public static DataSet Ds_print;
        /// <summary>
        /// 报表的种类.
        /// </summary>
        public static string Zfstr;
    }
}
