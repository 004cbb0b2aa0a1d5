/*
 * Wraps myRecordInfo, passing the name and mode to its constructor.
 */
namespace Patrol
{
    /// <summary>
    /// 已登记按钮的查询信息: 编号、名称和类型.
    /// </summary>
    public class myBasicQuery : myRecordInfo
    {
        public myBasicQuery(string id, string name, int mode) : base(name, mode) { }
    }
}
