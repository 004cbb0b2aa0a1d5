/*
 * Shows one embedded local report, chosen by the code in SysVariate.Zfstr and bound to the first
 * table of SysVariate.Ds_print. Callers must set both shared values before the form loads, because
 * the Load handler is the only place that reads them. Each branch follows the same steps: pick the
 * report definition, wrap the table in a data source with the name that report expects, clear the
 * old sources, add the new one and refresh. Three branches also widen the window before loading.
 */
using System;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Patrol.Model; 

namespace Patrol
{
    public partial class FrmPrint : Form
    {
        public FrmPrint()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The code is trimmed, so surrounding spaces still match a case. A code with no case
        /// leaves the viewer with no report and no data source. Ds_print must hold at least one
        /// table, or Tables[0] throws.
        /// </summary>
        private void FrmPrint_Load(object sender, EventArgs e)
        {

            switch (SysVariate.Zfstr.Trim())
            {
                case "ry":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_nhry.rdlc";
                    // The first ReportDataSource argument must match the dataset name declared in
                    // the chosen .rdlc, or rendering fails for a missing source. Each case
                    // therefore pairs its own name with its own report.
                    ReportDataSource Reportds = new ReportDataSource("DataSet1_lwnhry", SysVariate.Ds_print.Tables[0]);
                    // Clear runs before Add so the viewer holds exactly this one source and none
                    // left from an earlier binding.
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds);
                    // RefreshReport processes and displays the report with the definition and
                    // sources just set, so it stays the last step in every branch.
                    this.reportViewer1.RefreshReport();
                    break;
                case "dd":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_nhdd.rdlc";
                    ReportDataSource Reportds1 = new ReportDataSource("DataSet1_lwnhdd", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds1);
                    this.reportViewer1.RefreshReport();
                    break;
                case "sj":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_nhsj.rdlc";
                    ReportDataSource Reportds2 = new ReportDataSource("DataSet1_lwsjsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds2);
                    this.reportViewer1.RefreshReport();
                    break;
                case "bh":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_bhsz.rdlc";
                    ReportDataSource Reportds3 = new ReportDataSource("DataSet1_lwbhsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds3);
                    this.reportViewer1.RefreshReport();
                    break;
                // Same sequence as the branches above, differing only in the report resource and
                // data source name.
                case "xlsz":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_xlsz.rdlc";
                    ReportDataSource Reportds4 = new ReportDataSource("DataSet1_lwxlsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds4);
                    this.reportViewer1.RefreshReport();
                    break;
                case "jhsz_wx":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhsz_wx.rdlc";
                    ReportDataSource Reportds5 = new ReportDataSource("DataSet1_lwwxjhsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds5);
                    this.reportViewer1.RefreshReport();
                    break;
                case "jhsz_yx":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhsz_yx.rdlc";
                    ReportDataSource Reportds6 = new ReportDataSource("DataSet1_lwyxjhsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds6);
                    this.reportViewer1.RefreshReport();
                    break;
                case "jhsz_dt":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhsz_dt.rdlc";
                    ReportDataSource Reportds7 = new ReportDataSource("DataSet1_lwdtjhsz", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds7);
                    this.reportViewer1.RefreshReport();
                    break;
                // Uses the same first table of Ds_print as every other branch, so the caller
                // decides which rows this report shows.
                case "main":
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_main.rdlc";
                    ReportDataSource Reportds8 = new ReportDataSource("DataSet1_lwmain", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds8);
                    this.reportViewer1.RefreshReport();
                    break;
                // Sets the outer Width to 920, wider than the 764-pixel client width from the
                // designer. The viewer is docked Fill, so it widens with the form.
                case "wxjhss":
                    this.Width = 920;
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhkh_wx.rdlc";
                    ReportDataSource Reportds9 = new ReportDataSource("DataSet1_lwwxjhss", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds9);
                    this.reportViewer1.RefreshReport();
                    break;
                // Widened like the previous branch, with its own report and data source name.
                case "yxjhss":
                    this.Width = 920;
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhkh_yx.rdlc";
                    ReportDataSource Reportds10 = new ReportDataSource("DataSet1_lwyxjhss", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds10);
                    this.reportViewer1.RefreshReport();
                    break;
                // The last widened branch; only its resource and data source name differ from the
                // two before it.
                case "dtjhss":
                    this.Width = 920;
                    reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.Report.Rep_jhkh_dt.rdlc";
                    ReportDataSource Reportds11 = new ReportDataSource("DataSet1_lwdtjhss", SysVariate.Ds_print.Tables[0]);
                    this.reportViewer1.LocalReport.DataSources.Clear();
                    this.reportViewer1.LocalReport.DataSources.Add(Reportds11);
                    this.reportViewer1.RefreshReport();
                    // With no default case, any other code falls through and leaves the viewer
                    // blank.
                    break;
            }            
        }
    }
}
