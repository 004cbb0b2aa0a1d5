/*
 * Shows a print preview of a plan inspection report. Before the form loads, the caller sets the
 * plan start, plan end and SQL query through the write-only properties. On Load the form opens a
 * Jet OLE DB connection to the database at LuangeMode.mMdbPath. It adds one SoftInfo row holding
 * the company name and plan period, then copies every row the query returns into RecordInfo. Both
 * tables feed the embedded report through binding sources. If the connection or query fails, the
 * error message is shown and the report stays unfilled.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Patrol.Properties;

namespace Patrol
{
    public class dsCheckPlan : System.Windows.Forms.Form
    {
        string startTime;  //计划开始时间
        string endTime;    //计划结束时间
        /// <summary>
        /// The query's result must supply at least 12 columns in the order they are copied below.
        /// </summary>
        String strQuery;
        private System.ComponentModel.IContainer components;
        private Microsoft.Reporting.WinForms.ReportViewer reportViewer1;
        private System.Windows.Forms.BindingSource RecordInfoBindingSource;
        private dsPlanRecord dsPlanRecord;
        private BindingSource SoftInfoBindingSource;

        public dsCheckPlan()
        {
            InitializeComponent();
        }

        private void dsCheckPlan_Load(object sender, EventArgs e)
        {
          System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.Oledb.4.0;Data Source="
                   + LuangeMode.mMdbPath + ";Jet OLEDB:Database Password=" + Resources.PWD);
          try {
            Conn.Open();
          }
          catch (System.Data.OleDb.OleDbException ex) {
            // 显示错误信息，连接不成功，不需要往下执行代码。
            MessageBox.Show(ex.Message);
            // Leaving here means no rows are added and the report is never refreshed.
            return;
          }
          //构建公司名称及计划检查时间
          DataRow dr = this.dsPlanRecord.SoftInfo.NewRow();
          dr[0] = LuangeMode.CompanyName;
          dr[1] = startTime;
          dr[2] = endTime;
          this.dsPlanRecord.SoftInfo.Rows.Add(dr);

          System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strQuery, Conn);
          System.Data.OleDb.OleDbDataReader dR;
          try {
            dR = cmd.ExecuteReader();
          }
          catch (System.Data.OleDb.OleDbException ex) {
            MessageBox.Show(ex.Message);
            // The reader never opened, so the connection is closed here before returning.
            Conn.Close();
            return;
          }
          while (dR.Read()){
            DataRow drnew = this.dsPlanRecord.RecordInfo.NewRow();
            drnew[0] = dR[0];
            //生成时间
            DateTime Time1;
            // Column 1 is read through its string form and then reformatted, so only the date part
            // is kept.
            Time1 = DateTime.Parse(dR[1].ToString());
            drnew[1] = Time1.ToString("yyyy/MM/dd");

            drnew[2] = dR[2];
            drnew[3] = dR[3];
            drnew[4] = dR[4];
            drnew[5] = dR[5];
            drnew[6] = dR[6];
            drnew[7] = dR[7];
            drnew[8] = dR[8];

            DateTime T1, T2;
            // Columns 9 and 10 are cast directly, so the query must return them as DateTime
            // values.
            T1 = (System.DateTime)dR[9];
            T2 = (System.DateTime)dR[10];

            drnew[9] = T1.ToString("yyyy/MM/dd HH:mm");  //实施检查起点
            drnew[10] = T2.ToString("yyyy/MM/dd HH:mm"); //实施检查终点

            // Column 11 must come back as a boxed int for this cast to succeed.
            drnew[11] = (int)dR[11];
            this.dsPlanRecord.RecordInfo.Rows.Add(drnew);
          }
          dR.Close();
          Conn.Close();
          Conn = null;

          // The report is refreshed only after both tables are filled, so it renders the finished
          // rows.
          this.reportViewer1.RefreshReport();
          this.reportViewer1.SetDisplayMode(
            Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
          this.reportViewer1.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
          this.reportViewer1.ZoomPercent = 100;
        }
        /// <summary>
        /// Load reads these values only once, so they must be set before the form is shown.
        /// </summary>
        public string ST {
          set {
            this.startTime = value;
          }
        }
        public string ET {
          set {
            this.endTime = value;
          }
        }
        public string StrQ {
          set {
            this.strQuery = value;
          }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
          if (disposing && (components != null))
          {
            components.Dispose();
          }
          base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource1 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource2 = new Microsoft.Reporting.WinForms.ReportDataSource();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dsCheckPlan));
            this.reportViewer1 = new Microsoft.Reporting.WinForms.ReportViewer();
            this.dsPlanRecord = new Patrol.dsPlanRecord();
            this.RecordInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.SoftInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dsPlanRecord)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RecordInfoBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SoftInfoBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // reportViewer1
            // 
            this.reportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            reportDataSource1.Name = "dsPlanRecord_RecordInfo";
            reportDataSource1.Value = this.RecordInfoBindingSource;
            reportDataSource2.Name = "dsPlanRecord_SoftInfo";
            reportDataSource2.Value = this.SoftInfoBindingSource;
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource1);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource2);
            this.reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.rPlanE.rdlc";
            this.reportViewer1.Location = new System.Drawing.Point(0, 0);
            this.reportViewer1.Name = "reportViewer1";
            this.reportViewer1.Size = new System.Drawing.Size(775, 446);
            this.reportViewer1.TabIndex = 0;
            // 
            // dsPlanRecord
            // 
            this.dsPlanRecord.DataSetName = "dsPlanRecord";
            this.dsPlanRecord.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // RecordInfoBindingSource
            // 
            this.RecordInfoBindingSource.DataMember = "RecordInfo";
            this.RecordInfoBindingSource.DataSource = this.dsPlanRecord;
            // 
            // SoftInfoBindingSource
            // 
            this.SoftInfoBindingSource.DataMember = "SoftInfo";
            this.SoftInfoBindingSource.DataSource = this.dsPlanRecord;
            // 
            // dsCheckPlan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(775, 446);
            this.Controls.Add(this.reportViewer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "dsCheckPlan";
            this.ShowInTaskbar = false;
            this.Text = "计划考核　打印预览";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.dsCheckPlan_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsPlanRecord)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RecordInfoBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SoftInfoBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
