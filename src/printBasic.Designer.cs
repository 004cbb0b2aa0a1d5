namespace Patrol
{
    partial class printBasic
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Microsoft.Reporting.WinForms.ReportDataSource recordDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource softDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(printBasic));
            this.reportViewer1 = new Microsoft.Reporting.WinForms.ReportViewer();
            this.dsBasic = new dsBasic();
            this.RecordInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.SoftInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dsBasic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RecordInfoBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SoftInfoBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // reportViewer1
            // 
            this.reportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            recordDataSource.Name = "dsBasic_RecordInfo";
            recordDataSource.Value = this.RecordInfoBindingSource;
            softDataSource.Name = "dsBasic_SoftInfo";
            softDataSource.Value = this.SoftInfoBindingSource;
            this.reportViewer1.LocalReport.DataSources.Add(recordDataSource);
            this.reportViewer1.LocalReport.DataSources.Add(softDataSource);
            this.reportViewer1.LocalReport.ReportEmbeddedResource = "Patrol.rbasicInfo.rdlc";
            this.reportViewer1.Location = new System.Drawing.Point(0, 0);
            this.reportViewer1.Name = "reportViewer1";
            this.reportViewer1.Size = new System.Drawing.Size(753, 423);
            this.reportViewer1.TabIndex = 0;
            // 
            // dsBasic
            // 
            this.dsBasic.DataSetName = "dsBasic";
            this.dsBasic.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // RecordInfoBindingSource
            // 
            this.RecordInfoBindingSource.DataMember = "RecordInfo";
            this.RecordInfoBindingSource.DataSource = this.dsBasic;
            // 
            // SoftInfoBindingSource
            // 
            this.SoftInfoBindingSource.DataMember = "SoftInfo";
            this.SoftInfoBindingSource.DataSource = this.dsBasic;
            // 
            // printBasic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(753, 423);
            this.Controls.Add(this.reportViewer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "printBasic";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "打印预览";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.printBasic_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsBasic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RecordInfoBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SoftInfoBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        private Microsoft.Reporting.WinForms.ReportViewer reportViewer1;
        private System.Windows.Forms.BindingSource RecordInfoBindingSource;
        private dsBasic dsBasic;
        private System.Windows.Forms.BindingSource SoftInfoBindingSource;
    }
}
