/*
 * Opens the report screens and reads what their ReportViewer shows. Shown walks the viewer's first
 * child control, turns each DataGridView into its rows joined by '|' and turns every other control
 * into its text. Open starts the main window, clicks a menu item, captures the target form and
 * then closes both windows. The swf alias names the assembly whose DataGridView the viewer's
 * children are tested against. The tests check the title line with the company name and period,
 * the row order, the date format and how long chart lists are grouped.
 */
extern alias swf;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Xunit;

namespace Patrol.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// What the viewer shows: its texts, then its table's rows.
        /// </summary>
        static List<string> Shown(Form form, string viewer)
        {
            var shown = new List<string>();
            // The returned list follows the order of the child controls, so title texts and table
            // rows appear as the viewer lays them out.
            foreach (Control c in Ui.Field<ReportViewer>(form, viewer).Controls[0].Controls)
                if (c is swf::System.Windows.Forms.DataGridView)
                    shown.AddRange(((DataTable)((swf::System.Windows.Forms.DataGridView)c).DataSource).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
                else
                    shown.Add(c.Text);
            return shown;
        }

        static List<string> Open<T>(string item, string viewer = "reportViewer1") where T : Form
        {
            List<string> shown = null;
            // The steps follow the order in which the forms appear and close, and the main window
            // is closed last so that Application.Run returns.
            Ui.Run(() => Application.Run(new mainform()),
                Ui.On<mainform>(f => Ui.Click(f, item)),
                Ui.On<T>(f => { shown = Shown(f, viewer); f.Close(); }),
                Ui.Closed<T>(),
                Ui.On<mainform>(f => f.Close()),
                Ui.Closed<mainform>());
            return shown;
        }

        [Fact]
        public void PrintPreviewShowsTheListUnderTheCompanyName()
        {
            // The type 0 row is a checkpoint, so only the two type 1 rows appear in the staff
            // preview.
            Ui.NewDatabase("insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0B00000001','张三','白班',1),('0A00000001','大门','',0),('0B00000002','李四','',1)");
            List<string> shown = null;
            Ui.Screen("人员设置",
                Ui.On<basicset>(b => Ui.Click(b, "打印预览")),
                Ui.On<printBasic>(p => { shown = Shown(p, "reportViewer1"); p.Close(); }),
                Ui.Closed<printBasic>());
            Assert.Equal(new[] { "巡检管理 人员", "0B00000001|张三|白班", "0B00000002|李四|" }, shown);
        }

        [Fact]
        public void PlanCheckShowsTheResultsWithCompanyAndPeriod()
        {
            // Rows are inserted newest first. The expected list is ordered by date, dates are
            // shown with slashes, and the title period runs from the earliest date to the latest.
            Ui.NewDatabase("insert into tPlanResult values('早班','2024-03-02 00:00:00','大门','张三','0909012C','08:00','09:00','08:30','正常','2024-03-02 08:00:00','2024-03-02 09:00:00',1),"
                + "('早班','2024-03-01 00:00:00','后门','李四','0909012C','08:00','09:00','','漏检','2024-03-01 08:00:00','2024-03-01 09:00:00',0)");
            Assert.Equal(new[]
            {
                "巡检管理 计划考核 2024-03-01 - 2024-03-02",
                "早班|2024/03/01|后门|李四|0909012C|08:00|09:00||漏检|2024/03/01 08:00|2024/03/01 09:00|0",
                "早班|2024/03/02|大门|张三|0909012C|08:00|09:00|08:30|正常|2024/03/02 08:00|2024/03/02 09:00|1",
            }, Open<dsCheckPlan>("计划考核"));
        }

        [Fact]
        public void ChartsCountPerCheckpointPersonReaderAndDayOnTheirTabs()
        {
            // The fourth record has an empty place name, which the checkpoint chart shows as
            // [Default].
            Ui.NewDatabase("insert into tRecord values('0909012C','大门','张三','2024-03-01 08:00:00'),('0909012C','大门','李四','2024-03-01 20:00:00'),"
                + "('09090200','后门','张三','2024-03-02 08:00:00'),('0909012C','',  '张三','2024-03-02 09:00:00')");
            var shown = new List<List<string>>();
            bool resized = false;
            Ui.Run(() => Application.Run(new mainform()),
                Ui.On<mainform>(f => Ui.Click(f, "图表统计")),
                Ui.On<gPrintRecord>(g =>
                {
                    var tabs = Ui.Field<TabControl>(g, "tabControl1");
                    for (int i = 0; i < 4; i++)
                    {
                        // Each tab is selected before its viewer is read, and viewer i+1 belongs
                        // to tab i.
                        tabs.SelectedIndex = i;
                        shown.Add(Shown(g, "reportViewer" + (i + 1)));
                    }
                    // The tabs follow the window when it is resized.
                    g.WindowState = FormWindowState.Normal;
                    // After leaving the maximized state, a client size is set so that the tab
                    // control can be compared with it.
                    g.ClientSize = new System.Drawing.Size(500, 300);
                    resized = Ui.Field<TabControl>(g, "tabControl1").Size == g.ClientSize;
                    g.Close();
                }),
                Ui.Closed<gPrintRecord>(),
                Ui.On<mainform>(f => f.Close()),
                Ui.Closed<mainform>());
            // Each row is name|count|group. With this few names every row falls into group 1.
            Assert.Equal(new[] { "巡检管理 巡检点统计 2024-03-01 - 2024-03-02", "[Default]|1|1", "后门|1|1", "大门|2|1" }, shown[0]);
            Assert.Equal(new[] { "巡检管理 人员统计 2024-03-01 - 2024-03-02", "张三|3|1", "李四|1|1" }, shown[1]);
            Assert.Equal(new[] { "巡检管理 巡检器统计 2024-03-01 - 2024-03-02", "0909012C|3|1", "09090200|1|1" }, shown[2]);
            Assert.Equal(new[] { "巡检管理 日期统计 2024-03-01 - 2024-03-02", "2024-03-01|2|1", "2024-03-02|2|1" }, shown[3]);
            Assert.True(resized);
        }

        [Fact]
        public void LongListsAreSplitIntoNumberedGroups()
        {
            // The recursive query inserts 50 records, with places 点10 through 点59 and all the same
            // person, reader and time.
            Ui.NewDatabase("insert into tRecord(s_patrolno,s_placename,s_person,s_patroltime) "
                + "with recursive n(i) as (select 10 union all select i+1 from n where i<59) select 'P','点'||i,'张三','2024-03-01 08:00:00' from n");
            // Skip(1) drops the title line, which leaves only the checkpoint rows of the first
            // tab.
            List<string> shown = Open<gPrintRecord>("图表统计").Skip(1).ToList();
            Assert.Equal(50, shown.Count);
            // The 50 rows are split by their third column into groups of 17, 17 and 16.
            Assert.Equal(new[] { 17, 17, 16 }, shown.GroupBy(r => r.Split('|')[2]).Select(g => g.Count()));
        }
    }
}
