/*
 * Shows four print-layout reports, each counting the rows of a caller-supplied query grouped by
 * one key: s_placename, s_person, s_patrolno, or the day of s_patroltime. The caller sets ST, ET
 * and STQ before the form loads. The Load handler wires each ReportViewer to two binding sources
 * and fills one typed dataset per report with a header row and one row per group. It then binds
 * the tables and renders the first report. The other three render only when their tab is selected,
 * and all four queries share one OLE DB connection that is closed after the last table is filled.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
namespace Patrol
{
    public class gPrintRecord : Form
    {
        /// <summary>
        /// Start and end of the reported period, copied unchanged into columns 1 and 2 of every
        /// SoftInfo header row; the form never parses them.
        /// </summary>
        private string startTime;
        private string endTime;
        /// <summary>
        /// Inner SELECT set through STQ. Each statistics query wraps it as a derived table, so it
        /// must yield the columns s_placename, s_person, s_patrolno and s_patroltime.
        /// </summary>
        private string m_strQuery;
        /// <summary>
        /// Each report uses a pair of binding sources: the Soft one for the single header row and
        /// the Record one for the grouped counts. All are created in Load or the Init_ methods, not
        /// in InitializeComponent.
        /// </summary>
        private BindingSource softInfoBindingSource;
        private BindingSource RInfoBingingSource;
        /// <summary>
        /// Typed dataset behind the first report; m_person, m_patrol and m_dtime play the same role
        /// for the other three.
        /// </summary>
        private dsGCheckpoint m_checkpoint;
        private BindingSource personSoftIBSource;
        private BindingSource personRecordIBSource;
        private dsGPerson m_person;
        private BindingSource patrolNoSoftSource;
        private BindingSource patrolNoRecordSource;
        private dsGPatrolNo m_patrol;
        private BindingSource dtimeSoftSource;
        private BindingSource dtimeRecordSource;
        private dsGDateTime m_dtime;
        /// <summary>
        /// Created in the Load handler rather than in InitializeComponent. Every BindingSource is
        /// added to it, so Dispose releases them together with the form.
        /// </summary>
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private ReportViewer reportViewer1;
        private ReportViewer reportViewer2;
        private ReportViewer reportViewer3;
        private ReportViewer reportViewer4;

        /// <summary>
        /// ST, ET and STQ must be assigned after construction and before the form is shown, because
        /// Load reads them.
        /// </summary>
        public gPrintRecord()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds and fills all four reports in one pass. The Init_ methods must run before the
        /// header rows are added, since they create m_person, m_patrol and m_dtime. On a database
        /// error a message box appears and the method returns early, so no binding source gets its
        /// DataSource, EndInit is not reached and no report is rendered.
        /// </summary>
        private void gPrintRecord_Load(object sender, EventArgs e)
        {
            // Assigned here so the binding sources below have a container. Dispose tests it for
            // null because a form disposed without loading never creates it.
            this.components = new Container();
            ReportDataSource reportDataSource = new ReportDataSource();
            ReportDataSource reportDataSource2 = new ReportDataSource();
            this.softInfoBindingSource = new BindingSource(this.components);
            this.m_checkpoint = new dsGCheckpoint();
            this.RInfoBingingSource = new BindingSource(this.components);
            ((ISupportInitialize)this.softInfoBindingSource).BeginInit();
            this.m_checkpoint.BeginInit();
            ((ISupportInitialize)this.RInfoBingingSource).BeginInit();
            base.SuspendLayout();
            // The embedded report definition looks up its datasets by these names, so renaming one
            // here without changing the .rdlc breaks that report.
            reportDataSource.Name = "dsGCheckpoint_SoftInfo";
            reportDataSource.Value = this.softInfoBindingSource;
            reportDataSource2.Name = "dsGCheckpoint_RecordInfo";
            reportDataSource2.Value = this.RInfoBingingSource;
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource2);
            // Manifest resource name: the root namespace plus the file name of the report
            // definition compiled into the assembly.
            this.reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.gRecordListCheckpoint.rdlc";
            this.reportViewer1.Dock = DockStyle.Fill;
            this.reportViewer1.Location = new System.Drawing.Point(0, 0);
            base.ResumeLayout(false);
            this.Init_Person();
            this.Init_Patrol();
            this.Init_DTime();
            // Each dataset gets exactly one SoftInfo row for the report header: column 0 holds the
            // company name, column 1 the start and column 2 the end of the period.
            DataRow dataRow = this.m_checkpoint.SoftInfo.NewRow();
            dataRow[0] = LuangeMode.CompanyName;
            dataRow[1] = this.startTime;
            dataRow[2] = this.endTime;
            this.m_checkpoint.SoftInfo.Rows.Add(dataRow);
            dataRow = this.m_person.SoftInfo.NewRow();
            dataRow[0] = LuangeMode.CompanyName;
            dataRow[1] = this.startTime;
            dataRow[2] = this.endTime;
            this.m_person.SoftInfo.Rows.Add(dataRow);
            dataRow = this.m_patrol.SoftInfo.NewRow();
            dataRow[0] = LuangeMode.CompanyName;
            dataRow[1] = this.startTime;
            dataRow[2] = this.endTime;
            this.m_patrol.SoftInfo.Rows.Add(dataRow);
            dataRow = this.m_dtime.SoftInfo.NewRow();
            dataRow[0] = LuangeMode.CompanyName;
            dataRow[1] = this.startTime;
            dataRow[2] = this.endTime;
            this.m_dtime.SoftInfo.Rows.Add(dataRow);
            // Counts rows per distinct place name in the caller's query. The result has one row
            // per group, with the name in column 0 and the count in column 1.
            string strsql = "select s_placename,count(s_placename) from (" + this.m_strQuery + ") group by s_placename";
            // One connection serves all four statistics queries. It is closed after the last one,
            // or on the error paths once it is open.
            OleDbConnection oleDbConnection = new OleDbConnection("Provider=Microsoft.Jet.Oledb.4.0;Data Source=" + LuangeMode.mMdbPath + ";Jet OLEDB:Database Password=" + Properties.Resources.PWD);
            try
            {
                oleDbConnection.Open();
            }
            catch (OleDbException ex)
            {
                // The connection failed to open, so there is nothing to close before returning.
                MessageBox.Show(ex.Message);
                return;
            }
            DataTable selectTable = new DataTable();
            OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(strsql, oleDbConnection);
            try
            {
                oleDbDataAdapter.Fill(selectTable);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                oleDbConnection.Close();
                return;
            }
            int count = selectTable.Rows.Count;
            if (count > 0)
            {
                // Split into nGroups groups so that no group holds more than 21 rows. Example: 50
                // places give nGroups = 50/21+1 = 3 and nGroupSize = 50/3+1 = 17, so rows 0-16 get
                // group 1, 17-33 get 2 and 34-49 get 3. Group numbers never exceed nGroups,
                // because nGroups * nGroupSize > count.
                int nGroups = count / 21 + 1;
                int nGroupSize = count / nGroups + 1;
                for (int i = 0; i < count; i++)
                {
                    dataRow = this.m_checkpoint.RecordInfo.NewRow();
                    // A NULL group key arrives as DBNull, whose ToString is the empty string, so
                    // such rows are labelled "[Default]".
                    string strName = selectTable.Rows[i][0].ToString();
                    dataRow[0] = strName;
                    if (strName == "")
                    {
                        dataRow[0] = "[Default]";
                    }
                    // Unboxing cast: it succeeds only if the provider returns the count as Int32.
                    // Any other type throws InvalidCastException, which nothing here catches.
                    dataRow[1] = (int)selectTable.Rows[i][1];
                    // Column 2 is the 1-based group number the report uses to split the rows.
                    dataRow[2] = i / nGroupSize + 1;
                    this.m_checkpoint.RecordInfo.Rows.Add(dataRow);
                }
            }
            selectTable.Clear();
            // Same counting per person; rows are grouped so that no group holds more than 16 rows.
            strsql = "select s_person,count(s_person) from (" + this.m_strQuery + ") group by s_person";
            oleDbDataAdapter = new OleDbDataAdapter(strsql, oleDbConnection);
            selectTable = new DataTable();
            try
            {
                oleDbDataAdapter.Fill(selectTable);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                oleDbConnection.Close();
                return;
            }
            count = selectTable.Rows.Count;
            if (count > 0)
            {
                // Example: 40 persons give nGroups = 40/16+1 = 3 and nGroupSize = 40/3+1 = 14, so
                // rows 0-13 get group 1, 14-27 group 2 and 28-39 group 3. At exactly 16 persons
                // nGroups is already 2, with groups of 9 and 7 rows.
                int nGroups = count / 16 + 1;
                int nGroupSize = count / nGroups + 1;
                for (int i = 0; i < count; i++)
                {
                    dataRow = this.m_person.RecordInfo.NewRow();
                    string strName = selectTable.Rows[i][0].ToString();
                    dataRow[0] = strName;
                    if (strName == "")
                    {
                        dataRow[0] = "[Default]";
                    }
                    dataRow[1] = (int)selectTable.Rows[i][1];
                    dataRow[2] = i / nGroupSize + 1;
                    this.m_person.RecordInfo.Rows.Add(dataRow);
                }
            }
            selectTable.Clear();
            // Same counting per s_patrolno, with groups capped at 26 rows.
            strsql = "select s_patrolno,count(s_patrolno) from (" + this.m_strQuery + ") group by s_patrolno";
            oleDbDataAdapter = new OleDbDataAdapter(strsql, oleDbConnection);
            selectTable = new DataTable();
            try
            {
                oleDbDataAdapter.Fill(selectTable);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                oleDbConnection.Close();
                return;
            }
            count = selectTable.Rows.Count;
            if (count > 0)
            {
                // Example: 60 values give nGroups = 60/26+1 = 3 and nGroupSize = 60/3+1 = 21, so
                // the groups hold 21, 21 and 18 rows.
                int nGroups = count / 26 + 1;
                int nGroupSize = count / nGroups + 1;
                for (int i = 0; i < count; i++)
                {
                    dataRow = this.m_patrol.RecordInfo.NewRow();
                    string strName = selectTable.Rows[i][0].ToString();
                    dataRow[0] = strName;
                    if (strName == "")
                    {
                        dataRow[0] = "[Default]";
                    }
                    dataRow[1] = (int)selectTable.Rows[i][1];
                    dataRow[2] = i / nGroupSize + 1;
                    this.m_patrol.RecordInfo.Rows.Add(dataRow);
                }
            }
            selectTable.Clear();
            // Counts rows per calendar day. In the Access Format function "mm" is the month, so
            // the key is year, month and day, and every timestamp on one day falls in the same
            // group.
            strsql = "select Format(s_patroltime,\"yyyy-mm-dd\"),count(*) from (" + this.m_strQuery + ") group by Format(s_patroltime,\"yyyy-mm-dd\")";
            oleDbDataAdapter = new OleDbDataAdapter(strsql, oleDbConnection);
            selectTable = new DataTable();
            try
            {
                oleDbDataAdapter.Fill(selectTable);
            }
            catch (Exception ex)
            {
                // Only this error message appends the failing query text.
                MessageBox.Show(ex.Message + strsql);
                oleDbConnection.Close();
                return;
            }
            count = selectTable.Rows.Count;
            if (count > 0)
            {
                // Same 26-row cap as the s_patrolno report.
                int nGroups = count / 26 + 1;
                int nGroupSize = count / nGroups + 1;
                for (int i = 0; i < count; i++)
                {
                    dataRow = this.m_dtime.RecordInfo.NewRow();
                    string strName = selectTable.Rows[i][0].ToString();
                    dataRow[0] = strName;
                    if (strName == "")
                    {
                        dataRow[0] = "[Default]";
                    }
                    dataRow[1] = (int)selectTable.Rows[i][1];
                    dataRow[2] = i / nGroupSize + 1;
                    this.m_dtime.RecordInfo.Rows.Add(dataRow);
                }
            }
            selectTable.Clear();
            oleDbConnection.Close();
            // Binding happens only after every table is filled, so the reports see complete data
            // when first rendered.
            this.softInfoBindingSource.DataSource = this.m_checkpoint.SoftInfo;
            this.RInfoBingingSource.DataSource = this.m_checkpoint.RecordInfo;
            this.personSoftIBSource.DataSource = this.m_person.SoftInfo;
            this.personRecordIBSource.DataSource = this.m_person.RecordInfo;
            this.patrolNoSoftSource.DataSource = this.m_patrol.SoftInfo;
            this.patrolNoRecordSource.DataSource = this.m_patrol.RecordInfo;
            this.dtimeSoftSource.DataSource = this.m_dtime.SoftInfo;
            this.dtimeRecordSource.DataSource = this.m_dtime.RecordInfo;
            ((ISupportInitialize)this.softInfoBindingSource).EndInit();
            this.m_checkpoint.EndInit();
            ((ISupportInitialize)this.RInfoBingingSource).EndInit();
            ((ISupportInitialize)this.personSoftIBSource).EndInit();
            this.m_person.EndInit();
            ((ISupportInitialize)this.personRecordIBSource).EndInit();
            ((ISupportInitialize)this.patrolNoSoftSource).EndInit();
            this.m_patrol.EndInit();
            ((ISupportInitialize)this.patrolNoRecordSource).EndInit();
            ((ISupportInitialize)this.dtimeSoftSource).EndInit();
            this.m_dtime.EndInit();
            ((ISupportInitialize)this.dtimeRecordSource).EndInit();
            // Only the first report is rendered here; the others wait for
            // tabControl1_SelectedIndexChanged.
            this.reportViewer1.RefreshReport();
            this.reportViewer1.SetDisplayMode(DisplayMode.PrintLayout);
            this.reportViewer1.ZoomMode = ZoomMode.Percent;
            this.reportViewer1.ZoomPercent = 100;
        }

        /// <summary>
        /// Wires the second viewer to the person dataset the same way Load wires the first; it only
        /// creates and binds objects, and Load fills the data later. It must run after components
        /// is created, since the binding sources are added to it.
        /// </summary>
        private void Init_Person()
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            ReportDataSource reportDataSource2 = new ReportDataSource();
            this.personSoftIBSource = new BindingSource(this.components);
            this.m_person = new dsGPerson();
            this.personRecordIBSource = new BindingSource(this.components);
            ((ISupportInitialize)this.personSoftIBSource).BeginInit();
            this.m_person.BeginInit();
            ((ISupportInitialize)this.personRecordIBSource).BeginInit();
            base.SuspendLayout();
            reportDataSource.Name = "dsGPerson_SoftInfo";
            reportDataSource.Value = this.personSoftIBSource;
            reportDataSource2.Name = "dsGPerson_RecordInfo";
            reportDataSource2.Value = this.personRecordIBSource;
            this.reportViewer2.LocalReport.DataSources.Add(reportDataSource);
            this.reportViewer2.LocalReport.DataSources.Add(reportDataSource2);
            this.reportViewer2.LocalReport.ReportEmbeddedResource = "Patrol.gRecordListPerson.rdlc";
            this.reportViewer2.Dock = DockStyle.Fill;
            this.reportViewer2.Location = new System.Drawing.Point(0, 0);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Same wiring for the third viewer and the s_patrolno dataset.
        /// </summary>
        private void Init_Patrol()
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            ReportDataSource reportDataSource2 = new ReportDataSource();
            this.patrolNoSoftSource = new BindingSource(this.components);
            this.m_patrol = new dsGPatrolNo();
            this.patrolNoRecordSource = new BindingSource(this.components);
            ((ISupportInitialize)this.patrolNoSoftSource).BeginInit();
            this.m_patrol.BeginInit();
            ((ISupportInitialize)this.patrolNoRecordSource).BeginInit();
            base.SuspendLayout();
            reportDataSource.Name = "dsGPatrolNo_SoftInfo";
            reportDataSource.Value = this.patrolNoSoftSource;
            reportDataSource2.Name = "dsGPatrolNo_RecordInfo";
            reportDataSource2.Value = this.patrolNoRecordSource;
            this.reportViewer3.LocalReport.DataSources.Add(reportDataSource);
            this.reportViewer3.LocalReport.DataSources.Add(reportDataSource2);
            this.reportViewer3.LocalReport.ReportEmbeddedResource = "Patrol.gRecordListPatrolno.rdlc";
            this.reportViewer3.Dock = DockStyle.Fill;
            this.reportViewer3.Location = new System.Drawing.Point(0, 0);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Same wiring for the fourth viewer and the per-day dataset.
        /// </summary>
        private void Init_DTime()
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            ReportDataSource reportDataSource2 = new ReportDataSource();
            this.dtimeSoftSource = new BindingSource(this.components);
            this.m_dtime = new dsGDateTime();
            this.dtimeRecordSource = new BindingSource(this.components);
            ((ISupportInitialize)this.dtimeSoftSource).BeginInit();
            this.m_dtime.BeginInit();
            ((ISupportInitialize)this.dtimeRecordSource).BeginInit();
            base.SuspendLayout();
            reportDataSource.Name = "dsGDateTime_SoftInfo";
            reportDataSource.Value = this.dtimeSoftSource;
            reportDataSource2.Name = "dsGDateTime_RecordInfo";
            reportDataSource2.Value = this.dtimeRecordSource;
            this.reportViewer4.LocalReport.DataSources.Add(reportDataSource);
            this.reportViewer4.LocalReport.DataSources.Add(reportDataSource2);
            this.reportViewer4.LocalReport.ReportEmbeddedResource = "Patrol.gRecordListDateTime.rdlc";
            this.reportViewer4.Dock = DockStyle.Fill;
            this.reportViewer4.Location = new System.Drawing.Point(0, 0);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Read only in Load, so setting it after the form has loaded does not change the reports.
        /// </summary>
        public string ST
        {
            get
            {
                return this.startTime;
            }
            set
            {
                this.startTime = value;
            }
        }

        public string ET
        {
            get
            {
                return this.endTime;
            }
            set
            {
                this.endTime = value;
            }
        }

        /// <summary>
        /// Write-only and must be set before the form loads, because Load concatenates it into each
        /// of the four queries.
        /// </summary>
        public string STQ
        {
            set
            {
                this.m_strQuery = value;
            }
        }

        /// <summary>
        /// Renders a report when its tab is chosen, and again on every later visit to that tab.
        /// Index 0 falls to the default case because Load has already rendered the first report.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (this.tabControl1.SelectedIndex)
            {
                case 1:
                    this.reportViewer2.RefreshReport();
                    this.reportViewer2.SetDisplayMode(DisplayMode.PrintLayout);
                    this.reportViewer2.ZoomMode = ZoomMode.Percent;
                    this.reportViewer2.ZoomPercent = 100;
                    break;
                case 2:
                    this.reportViewer3.RefreshReport();
                    this.reportViewer3.SetDisplayMode(DisplayMode.PrintLayout);
                    this.reportViewer3.ZoomMode = ZoomMode.Percent;
                    this.reportViewer3.ZoomPercent = 100;
                    break;
                case 3:
                    this.reportViewer4.RefreshReport();
                    this.reportViewer4.SetDisplayMode(DisplayMode.PrintLayout);
                    this.reportViewer4.ZoomMode = ZoomMode.Percent;
                    this.reportViewer4.ZoomPercent = 100;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// components exists only after Load has run, hence the null check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four tabs, each holding one viewer, and hooks up the Load and tab-change
        /// handlers that drive the rest of the class.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(gPrintRecord));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.tabPage3 = new TabPage();
            this.tabPage4 = new TabPage();
            this.reportViewer1 = new ReportViewer();
            this.reportViewer2 = new ReportViewer();
            this.reportViewer3 = new ReportViewer();
            this.reportViewer4 = new ReportViewer();
            this.tabControl1.SuspendLayout();
            base.SuspendLayout();
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(873, 518);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            this.tabPage1.Controls.Add(this.reportViewer1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(865, 492);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "巡检点";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.tabPage2.Controls.Add(this.reportViewer2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(727, 414);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "人员";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.tabPage3.Controls.Add(this.reportViewer3);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(727, 414);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "巡检器";
            this.tabPage3.UseVisualStyleBackColor = true;
            this.tabPage4.Controls.Add(this.reportViewer4);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(727, 414);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "日期时间";
            this.tabPage4.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(873, 518);
            base.Controls.Add(this.tabControl1);
            base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            base.Name = "gPrintRecord";
            this.Text = "巡检记录 (图表统计)";
            base.WindowState = FormWindowState.Maximized;
            base.Load += new EventHandler(this.gPrintRecord_Load);
            this.tabControl1.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
