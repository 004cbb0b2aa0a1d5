/*
 * Main window whose menu opens the other screens. The four setup items open basicset with a mode
 * number. 计划考核 and 图表统计 first read the date range of their table through getPeriod, then hand it
 * to the report screen together with a fixed query. Each screen is shown modally, so the main
 * window waits until that screen closes.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;

namespace Patrol
{
    /// <summary>
    /// 主窗口: 打开基本设置、计划考核和图表统计.
    /// </summary>
    public class mainform : Form
    {
        public mainform()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0-巡检点；1-人员；2-事件；3-巡检器.
        /// </summary>
        private void showBasic(int mode)
        {
            basicset myset = new basicset();
            // The menu item decides the number: 巡检点设置 0, 人员设置 1, 事件设置 2, 棒号设置 3.
            myset.nMode = mode;
            myset.ShowDialog();
        }

        private void menuPlace_Click(object sender, EventArgs e) { showBasic(0); }
        private void menuPerson_Click(object sender, EventArgs e) { showBasic(1); }
        private void menuEvent_Click(object sender, EventArgs e) { showBasic(2); }
        private void menuPatrol_Click(object sender, EventArgs e) { showBasic(3); }

        private void menuPlan_Click(object sender, EventArgs e)
        {
            // When tPlanResult has no rows, both dates are empty strings and are passed on
            // unchanged.
            string[] period = getPeriod("select min(s_plandate),max(s_plandate) from tPlanResult");
            dsCheckPlan myplan = new dsCheckPlan();
            myplan.ST = period[0];
            myplan.ET = period[1];
            myplan.StrQ = "select s_planname,s_plandate,s_placename,s_person,s_patrolno,s_planstart,s_planend,s_patroltime,s_result,s_checkstart,s_checkend,s_times from tPlanResult order by s_plandate";
            myplan.ShowDialog();
        }

        private void menuChart_Click(object sender, EventArgs e)
        {
            string[] period = getPeriod("select min(s_patroltime),max(s_patroltime) from tRecord");
            gPrintRecord mychart = new gPrintRecord();
            mychart.ST = period[0];
            mychart.ET = period[1];
            mychart.STQ = "select s_patrolno,s_placename,s_person,s_patroltime from tRecord";
            mychart.ShowDialog();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 表中的第一个和最后一个日期(yyyy-MM-dd); 没有记录时为空.
        /// </summary>
        private string[] getPeriod(string strsql)
        {
            // Both entries start empty and stay empty on a handled error, so callers always get
            // two strings.
            string[] period = { "", "" };
            OleDbConnection cn = new OleDbConnection(Model.SysVariate.ConnStr);
            try
            {
                cn.Open();
                OleDbDataReader dr = new OleDbCommand(strsql, cn).ExecuteReader();
                // The aggregate query returns one row, and min and max are null together on an
                // empty table, so testing the first column is enough.
                if (dr.Read() && !(dr[0] is DBNull))
                {
                    period[0] = Convert.ToDateTime(dr[0]).ToString("yyyy-MM-dd");
                    period[1] = Convert.ToDateTime(dr[1]).ToString("yyyy-MM-dd");
                }
                dr.Close();
            }
            catch (OleDbException ex)
            {
                // Only OleDbException is caught; its text is shown and the empty range is
                // returned.
                MessageBox.Show(ex.Message);
            }
            // This runs after the catch as well, so the connection is also closed when an
            // OleDbException was shown.
            cn.Close();
            return period;
        }

        #region 窗体设计器生成的代码
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuPlace;
        private System.Windows.Forms.ToolStripMenuItem menuPerson;
        private System.Windows.Forms.ToolStripMenuItem menuEvent;
        private System.Windows.Forms.ToolStripMenuItem menuPatrol;
        private System.Windows.Forms.ToolStripMenuItem menuPlan;
        private System.Windows.Forms.ToolStripMenuItem menuChart;
        private System.Windows.Forms.ToolStripMenuItem menuExit;

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuPlace = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPerson = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPatrol = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPlan = new System.Windows.Forms.ToolStripMenuItem();
            this.menuChart = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuPlace,
            this.menuPerson,
            this.menuEvent,
            this.menuPatrol,
            this.menuPlan,
            this.menuChart,
            this.menuExit});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(800, 25);
            this.menuPlace.Name = "menuPlace";
            this.menuPlace.Text = "巡检点设置";
            this.menuPlace.Click += new System.EventHandler(this.menuPlace_Click);
            this.menuPerson.Name = "menuPerson";
            this.menuPerson.Text = "人员设置";
            this.menuPerson.Click += new System.EventHandler(this.menuPerson_Click);
            this.menuEvent.Name = "menuEvent";
            this.menuEvent.Text = "事件设置";
            this.menuEvent.Click += new System.EventHandler(this.menuEvent_Click);
            this.menuPatrol.Name = "menuPatrol";
            this.menuPatrol.Text = "棒号设置";
            this.menuPatrol.Click += new System.EventHandler(this.menuPatrol_Click);
            this.menuPlan.Name = "menuPlan";
            this.menuPlan.Text = "计划考核";
            this.menuPlan.Click += new System.EventHandler(this.menuPlan_Click);
            this.menuChart.Name = "menuChart";
            this.menuChart.Text = "图表统计";
            this.menuChart.Click += new System.EventHandler(this.menuChart_Click);
            this.menuExit.Name = "menuExit";
            this.menuExit.Text = "退出";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "mainform";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "巡检管理";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
