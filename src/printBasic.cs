/*
 * Loads one category of records from a Jet OLE DB database into the dsBasic dataset and shows them
 * in a local report preview. The category comes from m_mode, which is set through NMode and read
 * once during Load, so NMode must be set before the form is shown. SoftInfo receives a single
 * header row holding the company name and a category label. RecordInfo receives one row per query
 * result.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using System.Text;
using System.Data.OleDb;

namespace Patrol
{
    public partial class printBasic : Form
    {
        ///<summary>
        /// 用于指示那些数据要打印：0-巡检点；1-人员；2-事件；3-巡检器.
        ///</summary>
        private int m_mode;

        public printBasic()
        {
            InitializeComponent();
        }

        private void printBasic_Load(object sender, EventArgs e)
        {
            OleDbConnection cn = new OleDbConnection("Provider=Microsoft.Jet.Oledb.4.0;Data Source=" + LuangeMode.mMdbPath + ";Jet OLEDB:Database Password=" + Patrol.Properties.Resources.PWD);
            try
            {
                cn.Open();
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            StringBuilder sb = new StringBuilder("select * from ");
            DataRow dr = dsBasic.SoftInfo.NewRow();
            dr[0] = LuangeMode.CompanyName;

            // If m_mode is outside 0–3, no table is appended, so the command text is just "select
            // * from " and the label column of the header row stays unset.
            switch (m_mode)
            {
                case 0:
                    sb.Append(" tButton where s_buttontype=0 order by s_autonum");
                    dr[1] = "巡检点";
                    break;
                case 1:
                    sb.Append(" tButton where s_buttontype=1 order by s_autonum");
                    dr[1] = "人员";
                    break;
                case 2:
                    sb.Append(" tButton where s_buttontype=2 order by s_autonum");
                    dr[1] = "事件";
                    break;
                case 3:
                    sb.Append(" tPatrolNo order by s_autonum");
                    dr[1] = "巡检器";
                    break;
            }
            // The header row is added before the query runs, so it stays in SoftInfo even if
            // ExecuteReader fails and Load returns early.
            dsBasic.SoftInfo.Rows.Add(dr);

            OleDbCommand cmd = new OleDbCommand(sb.ToString(), cn);
            OleDbDataReader dr_input;
            try
            {
                dr_input = cmd.ExecuteReader();
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            // Copies source columns 1, 2 and 3 by position into RecordInfo columns 0, 1 and 2,
            // skipping source column 0. Rows keep the s_autonum order from the query.
            while (dr_input.Read())
            {
                dr=dsBasic.RecordInfo.NewRow();
                dr[0] = dr_input[1].ToString();
                dr[1] = dr_input[2].ToString();
                dr[2] = dr_input[3].ToString();

                dsBasic.RecordInfo.Rows.Add(dr);
            }

            dr_input.Close();
            cn.Close();
            cn = null;

            // Points both binding sources at the filled tables before RefreshReport, so the report
            // renders the rows loaded above.
            SoftInfoBindingSource.DataSource = dsBasic.SoftInfo;
            RecordInfoBindingSource.DataSource = dsBasic.RecordInfo;

            reportViewer1.RefreshReport();
            reportViewer1.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            reportViewer1.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
            reportViewer1.ZoomPercent = 100;
        }

        ///<summary>
        /// 用户打印模式；
        ///</summary>
        public int NMode
        {
            // This value is write-only and is read only in printBasic_Load. Setting it after the
            // form has loaded does not change the report already shown.
            set { m_mode = value; }
        }
    }
}
