/*
 * Report data sets built from column lists. The base constructor fills SoftInfo with string header
 * columns and RecordInfo with the given columns, then adds both tables, so every report set has
 * tables named SoftInfo and RecordInfo. The subclasses only fix the set name and the columns, and
 * the dsG sets share one layout of name, count and group.
 */
using System;
using System.Data;

namespace Patrol
{
    /// <summary>
    /// 报表数据集: SoftInfo 为表头(公司名称等), RecordInfo 为报表的行.
    /// </summary>
    public class dsReport : DataSet
    {
        public readonly DataTable SoftInfo = new DataTable("SoftInfo");
        public readonly DataTable RecordInfo = new DataTable("RecordInfo");

        /// <param name="record">RecordInfo 的列, "名称:int" 为整数列.</param>
        protected dsReport(string name, string[] soft, params string[] record)
        {
            DataSetName = name;
            foreach (string s in soft) SoftInfo.Columns.Add(s);
            foreach (string s in record)
            {
                // Any suffix after a colon makes the column an int: "s_times:int" gives an Int32
                // column named s_times, while "name" gives a string column.
                string[] col = s.Split(':');
                RecordInfo.Columns.Add(col[0], col.Length > 1 ? typeof(int) : typeof(string));
            }
            Tables.Add(SoftInfo);
            Tables.Add(RecordInfo);
        }
    }

    public class dsBasic : dsReport
    {
        public dsBasic() : base("dsBasic", new[] { "company", "title" }, "number", "name", "note") { }
    }

    public class dsPlanRecord : dsReport
    {
        public dsPlanRecord() : base("dsPlanRecord", new[] { "company", "start", "end" },
            "s_planname", "s_plandate", "s_placename", "s_person", "s_patrolno", "s_planstart",
            "s_planend", "s_patroltime", "s_result", "s_checkstart", "s_checkend", "s_times:int") { }
    }

    /// <summary>
    /// 图表统计: 名称、次数和分组号.
    /// </summary>
    public class dsGCount : dsReport
    {
        protected dsGCount(string name) : base(name, new[] { "company", "start", "end" }, "name", "count:int", "group:int") { }
    }

    public class dsGCheckpoint : dsGCount { public dsGCheckpoint() : base("dsGCheckpoint") { } }
    public class dsGPerson : dsGCount { public dsGPerson() : base("dsGPerson") { } }
    public class dsGPatrolNo : dsGCount { public dsGPatrolNo() : base("dsGPatrolNo") { } }
    public class dsGDateTime : dsGCount { public dsGDateTime() : base("dsGDateTime") { } }
}
