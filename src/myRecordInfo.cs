using System.Windows.Forms;
using Microsoft.Reporting.WinForms;


namespace Patrol {
    /// <summary>
    /// 记录类型信息
    /// </summary>
    public class myRecordInfo {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and has no setter, so it is fixed
        /// after construction.
        /// </summary>
        string strName; //记录名称
        /// <summary>
        /// Defaults to 0 with the parameterless constructor.
        /// </summary>
        int nMode; //记录显示信息

        //默认构造函数
        public myRecordInfo( ) { }

        /// <summary>
        /// 用指定值实例化对象
        /// </summary>
        public myRecordInfo( string str1, int n ) {
            strName = str1;
            nMode = n;
        }
        /// <summary>
        /// 记录名称
        /// </summary>
        public string SName { get { return strName; } }

        /// <summary>
        /// 记录显示信息
        /// </summary>
        public int NMode { get { return nMode; } }
    }
}
