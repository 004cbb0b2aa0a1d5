/*
 * Dialog for adding or editing one basic record. The caller sets NMode and bFlag, and also SID,
 * SName and SNote when editing, before showing it. Load builds the title from the mode and the
 * flag and fills the boxes only when editing. After OK, the caller reads DID, DName and DNote
 * straight from the text boxes.
 */
using System;
using System.Windows.Forms;

namespace Patrol
{
    /// <summary>
    /// 增加或修改一条巡检点、人员、事件或巡检器记录. 确定返回 DialogResult.OK.
    /// </summary>
    public class ambasic : Form
    {
        private int m_nMode;
        private bool m_bFlag;
        private string m_strID = "";
        private string m_strName = "";
        private string m_strNote = "";

        public ambasic()
        {
            InitializeComponent();
        }

        private void ambasic_Load(object sender, EventArgs e)
        {
            string str = null;
            // A mode outside 0 to 3 leaves str null, so the title becomes just 增加 or 修改.
            switch (m_nMode)
            {
                case 0: str = "巡检点"; break;
                case 1: str = "人员"; break;
                case 2: str = "事件"; break;
                case 3: str = "巡检器"; break;
            }
            this.Text = (m_bFlag ? "增加" : "修改") + str;
            // When adding, the boxes stay empty whatever SID, SName and SNote hold.
            if (!m_bFlag)
            {
                textBox1.Text = m_strID;
                textBox2.Text = m_strName;
                textBox3.Text = m_strNote;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it; the boxes are not checked, so empty
            // text is handed back as it is.
            this.DialogResult = DialogResult.OK;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// 0-巡检点；1-人员；2-事件；3-巡检器.
        /// </summary>
        public int NMode { set { m_nMode = value; } }
        /// <summary>
        /// true 增加, false 修改.
        /// </summary>
        public bool bFlag { set { m_bFlag = value; } }
        public string SID { set { m_strID = value; } }
        /// <summary>
        /// SName is the only property that also has a getter, and it returns the value passed in,
        /// not the edited text; DName gives the edited text.
        /// </summary>
        public string SName { get { return m_strName; } set { m_strName = value; } }
        public string SNote { set { m_strNote = value; } }
        public string DID { get { return textBox1.Text; } }
        public string DName { get { return textBox2.Text; } }
        public string DNote { get { return textBox3.Text; } }

        #region 窗体设计器生成的代码
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Size = new System.Drawing.Size(50, 18);
            this.label1.Text = "编号:";
            this.label2.Location = new System.Drawing.Point(20, 58);
            this.label2.Size = new System.Drawing.Size(50, 18);
            this.label2.Text = "名称:";
            this.label3.Location = new System.Drawing.Point(20, 93);
            this.label3.Size = new System.Drawing.Size(50, 18);
            this.label3.Text = "备注:";
            this.textBox1.Location = new System.Drawing.Point(75, 20);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(200, 21);
            this.textBox2.Location = new System.Drawing.Point(75, 55);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(200, 21);
            this.textBox3.Location = new System.Drawing.Point(75, 90);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(200, 21);
            this.button1.Location = new System.Drawing.Point(75, 130);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 25);
            this.button1.Text = "确定";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Location = new System.Drawing.Point(200, 130);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 25);
            this.button2.Text = "取消";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.AcceptButton = this.button1;
            this.CancelButton = this.button2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 175);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ambasic";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.ambasic_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
