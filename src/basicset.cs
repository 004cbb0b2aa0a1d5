/*
 * Shows one kind of record in a grid and lets the user edit it. Modes 0, 1 and 2 read tButton rows
 * of that s_buttontype, and mode 3 reads the reader numbers in tPatrolNo. The grid is bound to
 * m_dt, and edits reach the database only when myRefresh runs the adapter's Update through a
 * command builder. Collecting from a device, importing a spreadsheet and uploading to a web
 * service each run on a worker thread, and m_flag stops a second job from starting meanwhile.
 * Workers reach the controls only through the my* helpers, which marshal onto the UI thread with
 * Invoke. Set nMode before the form loads, because Load builds its query from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Threading;

using System.IO;
using System.Net;
using System.Net.Security;
using NPOI.HSSF.UserModel;

using System.Collections;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using System.Web;
using Newtonsoft.Json;

namespace Patrol
{
    /// <summary>
    /// Modal form with no control box and with Alt+F4 blocked, so the return button is the way out;
    /// it ends the form by setting DialogResult.
    /// </summary>
    public class basicset : Form
    {
        #region  变量事件处理
        /// <summary>
        /// Record kind shown: 0, 1 and 2 filter tButton by s_buttontype, and 3 switches to
        /// tPatrolNo. myAddRecord and the add dialog also write this value into the hidden fourth
        /// column of each new row.
        /// </summary>
        private int m_nMode;
        /// <summary>
        /// Opened in Load and used both from the UI thread and from the worker threads for queries
        /// and log inserts; the return button closes it and sets it to null.
        /// </summary>
        private OleDbConnection m_connection;
        /// <summary>
        /// Data source of the grid. Rows added or edited here stay only in memory until myRefresh
        /// calls m_da.Update.
        /// </summary>
        private DataTable m_dt;
        /// <summary>
        /// Adapter built from the select in Load. myRefresh attaches it to m_db, which derives the
        /// insert, update and delete commands from that select.
        /// </summary>
        private OleDbDataAdapter m_da;
        /// <summary>
        /// Has no adapter until the first myRefresh assigns m_da to it.
        /// </summary>
        private OleDbCommandBuilder m_db = new OleDbCommandBuilder();
        /// <summary>
        /// True while a download, import or upload runs on a worker thread. Every toolbar handler
        /// checks it first and refuses to start while it is set, and the worker clears it when it
        /// finishes or stops on an error.
        /// </summary>
        private bool m_flag;
        /// <summary>
        /// Row count taken just before a job starts, which is also the grid index of the next
        /// appended row. For example, with 10 rows the first new row lands at index 10,
        /// myUpdateDG(10) selects it, and myAddNumber(10) sets this to 11 for the next one.
        /// </summary>
        private int m_nCount;

        /// <summary>
        /// Parallel lists filled together by getCardInfo. Index i in m_strCardID and index i in
        /// m_strCardName describe the same grid row.
        /// </summary>
        private List<string> m_strCardID = new List<string>();
        private List<string> m_strCardName = new List<string>();

        #endregion

        #region  USB新版本函数
        [DllImport("commapi.dll", EntryPoint = "Usb_Hua_OneGetIDEx")]
        private static extern int Usb_Hua_OneGetIDEx(byte[] patrolnum);
        [DllImport("commapi.dll", EntryPoint = "Usb_Hua_OneReadDataEx")]
        private static extern int Usb_Hua_OneReadDataEx(ref int ncount, byte[,] buttonid, byte[,] buttondate, byte[] patrolnum);
        /// <summary>
        /// Clears the records stored on the reader. toolStripButton10 treats 1 as success, -1 as
        /// the ReadError1 case and 0 as the ReadError2 case.
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "Usb_Hua_DelData")]
        private static extern int Usb_Hua_DelData();

        /// <summary>
        /// Fills strTime with nsetp records starting at record nstart, 11 bytes per record;
        /// RunReadUSB5 treats a return of 1 as success.
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "USB_ReadDataEx2")]
        private static extern int USB_ReadDataEx2(int nstart, int nsetp, byte[,] strTime);

        /// <summary>
        /// Writes the number of stored records into nCount; a return other than 1 is treated as a
        /// read failure.
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "Usb_Hua_GetCount")]
        private static extern int Usb_Hua_GetCount(ref int nCount);


        /// <summary>
        /// Writes the reader's number into patrolnum. RunReadUSB5 treats 1 as found, -1 as one
        /// error and any other value as the second error.
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "Usb_Hua_GetID")]
        private static extern int Usb_Hua_GetID(ref int patrolnum);

        #endregion




        /// <summary>
        /// Builds the controls only. The database is not touched until Load, which leaves room to
        /// set nMode after construction.
        /// </summary>
        public basicset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the upload button only when LuangeMode.UD is 1 and the mode is 0 or 1, matching
        /// the modes that toolStripButton8_Click accepts. It then opens the database, loads the
        /// records of the chosen kind into m_dt and binds them to the grid. If opening or filling
        /// fails, a message is shown and the grid stays unbound.
        /// </summary>
        private void basicset_Load(object sender, EventArgs e)
        {
            toolStripButton8.Visible = false;
            if (LuangeMode.UD == 1)
            {
                if (m_nMode <= 1)
                {
                    toolStripButton8.Visible = true;
                }
            }

             // Jet OLE DB connection string; the database path comes from LuangeMode.mMdbPath and
             // the password from the resources.
             string strConnectionString = "Provider=Microsoft.Jet.Oledb.4.0;Data Source="+LuangeMode.mMdbPath+";Jet OLEDB:Database Password="+Properties.Resources.PWD;
             m_connection = new OleDbConnection(strConnectionString);
             try
             {
                 m_connection.Open();
             }
             catch (OleDbException error)
             {
                 MessageBox.Show(error.Message);
                 return;
             }
             string strsql = null;
             // Modes 0 to 2 share one tButton query and differ only in title and type filter. Mode
             // 3 reads tPatrolNo and hides the import button, since exceltodata writes only
             // tButton-style rows.
             switch (m_nMode)
             {
                 case 0:
                     this.Text = "巡检点设置";
                     // The aliases become the grid headers. s_buttontype is kept as a fourth
                     // column so new rows can carry the mode, and it is hidden further down.
                     strsql = "select s_buttonid as [编号],s_buttonname as [名称],s_buttonnote as [备注],s_buttontype from tButton where s_buttontype="+m_nMode+" order by s_autonum";
                     break;
                 case 1:
                     this.Text = "人员设置";
                     strsql = "select s_buttonid as [编号],s_buttonname as [名称],s_buttonnote as [备注],s_buttontype from tButton where s_buttontype=" + m_nMode + " order by s_autonum";
                     break;
                 case 2:
                     this.Text = "事件设置";
                     strsql = "select s_buttonid as [编号],s_buttonname as [名称],s_buttonnote as [备注],s_buttontype from tButton where s_buttontype=" + m_nMode + " order by s_autonum";
                     break;
                 case 3:
                     this.Text = "棒号设置";
                     this.toolStripButton9.Visible = false;
                     // In this mode the fourth column is s_no, so myAddRecord and the add dialog
                     // write m_nMode, which is 3, into s_no for new readers.
                     strsql = "select s_patrolnum as [巡检器号],s_patrolname as [名称],s_patrolnote as [备注],s_no from tPatrolNo order by s_autonum";
                     break;
             }

             m_da = new OleDbDataAdapter(strsql, m_connection);
             m_dt = new DataTable();
             try
             {
                 m_da.Fill(m_dt);
             }
             catch (OleDbException error)
             {
                 MessageBox.Show(error.Message);
                 return;
             }
             dataGridView1.DataSource = m_dt;
             // Other methods read and write the cells by index: 0 is the ID, 1 the name, 2 the
             // note and 3 the hidden type. Changing the select order in this switch breaks them.
             dataGridView1.Columns[0].Width = 100;
             // Users cannot type over an ID in the grid; IDs change only through the ambasic
             // dialog in toolStripButton3_Click.
             dataGridView1.Columns[0].ReadOnly = true;
             dataGridView1.Columns[1].Width = 150;
             dataGridView1.Columns[2].Width = 150;
             dataGridView1.Columns[3].Visible = false;
             // The designer sets AllowUserToAddRows to false, so there is no trailing blank row
             // and Rows.Count equals the number of records.
             m_nCount = dataGridView1.Rows.Count;
             this.toolStripStatusLabel3.Text = "总记录:" + m_nCount.ToString() ;

        }

        /// <summary>
        /// Write-only. Load, the download and import workers and the log texts all read m_nMode, so
        /// set it before the form is shown.
        /// </summary>
        public int nMode
        {   set{m_nMode = value;}
        }

        #region 采集数据
        /// <summary>
        /// Commits pending edits first, so the worker's lookup of tButton sees them. It records the
        /// next row index, clears the log list and sets m_flag before the thread starts.
        /// LuangeMode.findA() returning 1 selects the commapi.dll USB path; any other value selects
        /// RunReadOLED.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
            m_nCount = dataGridView1.Rows.Count;
            this.toolStripStatusLabel1.Text = "正在下载数据:";
            this.toolStripStatusLabel1.Visible = true;
            this.toolStripProgressBar1.Visible = true;
            m_flag = true;
            this.listBox1.Items.Clear();
            this.listBox1.Items.Add("正在下载数据:");
            // Selects the first line of the list; the worker starts its own positions at 1 so that
            // the next line gets selected.
            this.listBox1.SelectedIndex = 0;
            int nFind =LuangeMode.findA();
            if (nFind == 1)
            {
                Thread mythread = new Thread(new ThreadStart(RunReadUSB5));
                mythread.Start();
            }
            else
            {
                Thread mythread = new Thread(new ThreadStart(RunReadOLED));
                mythread.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread. It finds the reader, reads its records one at a time and builds
        /// the reader number. In mode 3 it only registers that reader. In other modes it compares
        /// each record's tag ID with all tButton rows and appends unknown IDs under default names.
        /// It ends with one commit and one log entry.
        /// </summary>
        private void RunReadUSB5()
        {
            // Index of the list line to select next. The click handler left one line at index 0,
            // so messages from here start at 1 and the selection follows the newest line.
            int nposition = 1;
            int ncount = 0;
            // Each 11-byte record from USB_ReadDataEx2 is split: bytes 0–4, the tag number, go
            // into byButtonID and bytes 5–10 into byButtonTime.
            byte[,] byButtonTime = new byte[65001,6];
            byte[,] byButtonID = new byte[65001,5];
            int nReadID=0;
            int findID = 0;
            // Receives each USB_ReadDataEx2 call. With nstep at 1 only row 0 of it is filled and
            // copied.
            byte[,] byTime = new byte[13001, 11];
            for (int i = 0; i < 5; i++ )
            {
                findID = Usb_Hua_GetID(ref nReadID);
                if (findID == 1)
                {
                    break;
                }
            }
            // The loop above stops on 1, so findID holds the last of up to five results; -1 and
            // every other non-1 value give different messages.
            if (findID == -1)
            {
                m_flag = false;
                myListBox(Properties.Resources.ReadError1, nposition);
                myCloseHandle(Properties.Resources.ReadError1);
                return;
            }
            if (findID != 1)
            {
                m_flag = false;
                myListBox(Properties.Resources.ReadError2, nposition);
                myCloseHandle(Properties.Resources.ReadError2);
                return;
            }
            findID = Usb_Hua_GetCount(ref ncount);
            if (findID != 1)
            {
                m_flag = false;
                myListBox(Properties.Resources.ReadError2, nposition);
                myCloseHandle(Properties.Resources.ReadError2);
                return;
            }
            // One record per call: i2 is the device's start index for the next read, and i1 counts
            // the records copied into byButtonID and byButtonTime.
            int nstep = 1;
            int i1 = 0;
            int i2 = 0;
            // Each read is retried up to four more times, after waits of 100, 200, 300 and 400 ms.
            // If all of them fail, the loop stops and only the records read so far are analysed.
            do{
                findID = USB_ReadDataEx2(i2, nstep, byTime);
                if (findID != 1)
                {
                    Thread.Sleep(100);
                    findID = USB_ReadDataEx2(i2, nstep, byTime);
                }
                if (findID != 1)
                {
                    Thread.Sleep(200);
                    findID = USB_ReadDataEx2(i2, nstep, byTime);
                }
                if (findID != 1)
                {
                    Thread.Sleep(300);
                    findID = USB_ReadDataEx2(i2, nstep, byTime);
                }
                if (findID != 1)
                {
                    Thread.Sleep(400);
                    findID = USB_ReadDataEx2(i2, nstep, byTime);
                }
                if (findID != 1)
                {
                    // Limits the analysis below to the records actually copied. For example, if
                    // reading stops at i2 = 7, then i1 is 7 and indexes 0 to 6 are analysed.
                    ncount = i1;
                    break;
                }

                // Copies the record from row 0 of byTime into slot i1 of the two per-record
                // arrays.
                for (int i = 0; i < nstep;i++ )
                {
                    byButtonID[i1, 0] = byTime[i, 0];
                    byButtonID[i1, 1] = byTime[i, 1];
                    byButtonID[i1, 2] = byTime[i, 2];
                    byButtonID[i1, 3] = byTime[i, 3];
                    byButtonID[i1, 4] = byTime[i, 4];
                    byButtonTime[i1, 0] = byTime[i, 5];
                    byButtonTime[i1, 1] = byTime[i, 6];
                    byButtonTime[i1, 2] = byTime[i, 7];
                    byButtonTime[i1, 3] = byTime[i, 8];
                    byButtonTime[i1, 4] = byTime[i, 9];
                    byButtonTime[i1, 5] = byTime[i, 10];
                    i1++;
                }
                // Moves the start index forward by the records just read.
                i2 = i2 + nstep;

            } while (i2 <= ncount);


            string str;
            // Reader number is the fixed prefix "0909" plus the high and low byte of nReadID as
            // two hex digits each. For example, 300 gives 300/256 = 1 and 300%256 = 0x2C, so
            // "0909012C".
            str = string.Format("0909{0:X02}{1:X02}", nReadID / 256, nReadID % 256);
            // Each message uses the current position and then increments it, so later lines never
            // reuse an index.
            myListBox("发现巡检器号:" + str, nposition);
            nposition++;
            // Reader registration mode. The downloaded tag records are ignored here; only the
            // reader number is looked up in tPatrolNo and added if it is new.
            if (m_nMode == 3)
            {
                OleDbCommand  cmd = new OleDbCommand("select count(*) from tPatrolNo where s_patrolnum=\'" + str + "\'", m_connection);
                int c;
                try
                {
                    // count(*) comes back as a 32-bit integer from this provider, which is why the
                    // result is unboxed directly to int.
                    c = (int)cmd.ExecuteScalar();
                }
                catch (InvalidOperationException error)
                {
                    m_flag = false;
                    MessageBox.Show(error.Message);
                    return;
                }
                catch (OleDbException error)
                {
                    m_flag = false;
                    MessageBox.Show(error.Message);
                    return;
                }

                if (c > 0)
                {
                    m_flag = false;
                    myListBox("巡检器已经登记:" + str, nposition);
                    myCloseHandle("巡检器已经登记:" + str);
                    return ;
                }
                else
                {
                    // The reader number serves as both ID and default name. myUpdateDG selects the
                    // row at the index recorded before the job, and myRefresh writes it to
                    // tPatrolNo at once.
                    myAddRecord(str, str);
                    myUpdateDG(m_nCount);
                    myRefresh();
                    m_flag = false;
                    myListBox("巡检器编号:" + str, nposition);
                    myCloseHandle("巡检器编号:" + str);
                    string strLog = "巡检器(下载数据):" + str + " 新增";
                    // write_RJ binds the user name and the text to the two ? placeholders in that
                    // order. The time is written inline as a #...# Jet date literal, and s_mode 5
                    // marks download entries; the add, edit, delete and import paths use 6, and
                    // clearing the device uses 4.
                    string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                    write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strLog);
                    return;
                }

            }

            // An empty device, or a failure on the very first read, ends here without touching the
            // grid.
            if (ncount == 0)
            {
                m_flag = false;
                myListBox("没有数据", nposition);
                myCloseHandle("没有数据");
                return;
            }

            //读取已经录入的按钮
            DataTable dt2 = new DataTable();
            // Loads every tButton row whatever its type, so a tag already registered as another
            // kind is reported as registered instead of being added again.
            OleDbDataAdapter da = new OleDbDataAdapter("select s_buttonid,s_buttonname,s_buttontype from tButton", m_connection);
            try
            {
                da.Fill(dt2);
            }
            catch (Exception error)
            {
                m_flag = false;
                MessageBox.Show(error.Message);
                return;
            }

            int nNumber = ncount + dt2.Rows.Count;
            // Capacity is the largest possible key count plus 20% plus one. For example, 50
            // records and 30 stored rows give 80 + 16 + 1 = 97.
            Hashtable hashtable = new Hashtable(nNumber + nNumber * 2 / 10 + 1);
            for (i2 = 0; i2 < dt2.Rows.Count; i2++)
            {
                string strbuttonid = dt2.Rows[i2][0].ToString();
                string strbuttonname = dt2.Rows[i2][1].ToString();
                // Needs s_buttontype to come back as a 32-bit integer; any other type, or DBNull,
                // makes this cast throw.
                int nbuttonmode = (int)dt2.Rows[i2][2];
                myBasicQuery mytable = new myBasicQuery(strbuttonid, strbuttonname, nbuttonmode);
                // The indexer overwrites an existing key, whereas Add would throw on a duplicate
                // ID.
                hashtable[strbuttonid] = mytable;
            }

            // Counts the new IDs in this download and numbers their default names. For example,
            // two unknown tags in mode 1 get the mode title followed by 1 and then 2.
            int noffset = 0;
            string strBasicTitle = null;
            switch (m_nMode)
            {
                case 0:
                    strBasicTitle = "巡更点";
                    break;
                case 1:
                    strBasicTitle = "人员";
                    break;
                case 2:
                    strBasicTitle = "事件";
                    break;
            }
            for (int index = 0; index < ncount; index++)
            {

                // Ten uppercase hex digits from bytes 0 to 4; for example 12 34 AB 00 05 gives
                // "1234AB0005". Hashtable keys are compared by exact string, so stored IDs must
                // use the same case and padding to match.
                string strButton = string.Format("{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}", byButtonID[index, 0], byButtonID[index, 1], byButtonID[index, 2], byButtonID[index, 3], byButtonID[index, 4]);
                myListBox("发现编号:" + strButton, nposition);
                nposition++;
                // A new ID is appended and selected. It is also put into the table, so a tag read
                // several times in one download is added once, and m_nCount moves on to the next
                // row index.
                if (!hashtable.ContainsKey(strButton))
                {
                    noffset++;
                    string tmpstr = strBasicTitle + noffset.ToString();
                    myAddRecord(strButton, tmpstr);
                    myUpdateDG(m_nCount);
                    myBasicQuery mytable = new myBasicQuery(strButton, tmpstr, m_nMode);
                    hashtable[strButton] = mytable;
                    myAddNumber(m_nCount);
                    myListBox(strButton + " 设置为:" + tmpstr, nposition);
                    nposition++;
                }
                else
                {
                    // Known ID: the list shows its stored name and kind, and any type other than 0
                    // or 1 is shown under the third kind's title.
                    myBasicQuery mytable = (myBasicQuery)hashtable[strButton];
                    string strQueryPoint = mytable.SName;
                    int nQueryMode = mytable.NMode;
                    string strModeName = null;
                    switch (nQueryMode)
                    {
                        case 0:
                            strModeName = "巡更点";
                            break;
                        case 1:
                            strModeName = "人员";
                            break;
                        default:
                            strModeName = "事件";
                            break;
                    }

                    myListBox(strButton + " 已注册:" + strQueryPoint + "(" + strModeName + ")", nposition);
                    nposition++;
                }

            }
            // All rows added in the loop are written to the database here in one Update, before
            // m_flag is cleared.
            myRefresh();
            m_flag = false;
            myListBox("分析数据完成", nposition);
            myCloseHandle("读取完成");
            // A log entry is written in both cases; the two texts differ only in the count of new
            // IDs.
            if (noffset != 0)
            {
                string strWrite = strBasicTitle + "(下载数据): 巡检器:" + str + ",新自动添加:" + noffset.ToString() + "个";
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strWrite);
            }
            else
            {
                string strWrite = strBasicTitle + "(下载数据):巡检器:" + str + ",新自动增加0个";
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strWrite);
            }


        }

        /// <summary>
        /// Runs one insert for the operator log. values are bound in order to the positional ?
        /// placeholders, null becomes an empty string, and an OleDbException is ignored so that a
        /// failed log write never stops the caller.
        /// </summary>
        private void write_RJ(OleDbConnection con1, string strInsert, params object[] values)
        {
            OleDbCommand cmd = new OleDbCommand(strInsert, con1);
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value ?? "");
            }
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException)
            {
            } 
        }

        /// <summary>
        /// Worker for the other reader type. One LuangeMode.OLED_KoGetData call, tried up to five
        /// times, returns the reader's four ID bytes, the record count and every record at once.
        /// The ID is the first five bytes of each 15-byte record. The analysis then matches
        /// RunReadUSB5, except for two fixed IDs that are pre-registered in the lookup.
        /// </summary>
        private void RunReadOLED()
        {
            // Sends a fixed three-byte command through LuangeMode.OLED_USB_SHOW before reading;
            // its result is not checked.
            LuangeMode.OLED_USB_SHOW(new byte[] { 0xB0, 0x0f,0x1D });

            int nposition = 1;
            int ncount = 0;
            byte[,] byButtonID = new byte[65001,15];
            byte[] byRealID = new byte[4];
            int findID = 0;
            for (int i = 0; i < 5; i++)
            {
                findID = LuangeMode.OLED_KoGetData(byRealID, ref ncount, byButtonID);
                if (findID == 1)
                {
                    break;
                }
            }
            if (findID != 1)
            {
                m_flag = false;
                myListBox("下载数据失败", nposition);
                myCloseHandle("下载数据失败");
                return;
            }
            string str;
            // On this path the reader number is just the four returned bytes as eight hex digits,
            // with no fixed prefix as on the USB path.
            str = string.Format("{0:X02}{1:X02}{2:X02}{3:X02}", byRealID[0], byRealID[1], byRealID[2], byRealID[3]);

            myListBox("发现巡检器号:" + str, nposition);
            nposition++;
            if (m_nMode == 3)
            {
                OleDbCommand cmd = new OleDbCommand("select count(*) from tPatrolNo where s_patrolnum=\'" + str + "\'", m_connection);
                int c;
                try
                {
                    c = (int)cmd.ExecuteScalar();
                }
                catch (InvalidOperationException error)
                {
                    m_flag = false;
                    MessageBox.Show(error.Message);
                    return;
                }
                catch (OleDbException error)
                {
                    m_flag = false;
                    MessageBox.Show(error.Message);
                    return;
                }

                if (c > 0)
                {
                    m_flag = false;
                    myListBox("巡检器已经登记:" + str, nposition);
                    myCloseHandle("巡检器已经登记:" + str);
                    return;
                }
                else
                {
                    myAddRecord(str, str);
                    myUpdateDG(m_nCount);
                    myRefresh();
                    m_flag = false;
                    myListBox("巡检器编号:" + str, nposition);
                    myCloseHandle("巡检器编号:" + str);
                    string strLog = "巡检器(下载数据):" + str + " 新增";
                    string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                    write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strLog);
                    return;
                }

            }
            // Checked only after the mode-3 branch, so registering a reader works even when it
            // holds no records.
            if (ncount == 0)
            {
                m_flag = false;
                myListBox("没有数据", nposition);
                myCloseHandle("没有数据");
                return;
            }

            //读取已经录入的按钮
            DataTable dt2 = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter("select s_buttonid,s_buttonname,s_buttontype from tButton", m_connection);
            try
            {
                da.Fill(dt2);
            }
            catch (Exception error)
            {
                m_flag = false;
                MessageBox.Show(error.Message);
                return;
            }

            int nNumber = ncount + dt2.Rows.Count;
            Hashtable hashtable = new Hashtable(nNumber + nNumber * 2 / 10 + 1);
            int i2;
            for (i2 = 0; i2 < dt2.Rows.Count; i2++)
            {
                string strbuttonid = dt2.Rows[i2][0].ToString();
                string strbuttonname = dt2.Rows[i2][1].ToString();
                int nbuttonmode = (int)dt2.Rows[i2][2];
                myBasicQuery mytable = new myBasicQuery(strbuttonid, strbuttonname, nbuttonmode);
                hashtable[strbuttonid] = mytable;
            }

            //加入振动、紧急记录
            myBasicQuery mytable2 = new myBasicQuery("AAAAAAAAAA", "(振动记录)", 0);
            hashtable["AAAAAAAAAA"] = mytable2;
            mytable2 = new myBasicQuery("EEEEEEEEEE", "(紧急记录)", 0);
            hashtable["EEEEEEEEEE"] = mytable2;


            int noffset = 0;
            string strBasicTitle = null;
            switch (m_nMode)
            {
                case 0:
                    strBasicTitle = "巡更点";
                    break;
                case 1:
                    strBasicTitle = "人员";
                    break;
                case 2:
                    strBasicTitle = "事件";
                    break;
            }
            // Same per-record handling as RunReadUSB5: each new ID is appended, selected, named
            // after the mode and counted in noffset.
            for (int index = 0; index < ncount; index++)
            {

                string strButton = string.Format("{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}", byButtonID[index, 0], byButtonID[index, 1], byButtonID[index, 2], byButtonID[index, 3], byButtonID[index, 4]);
                myListBox("发现编号:" + strButton, nposition);
                nposition++;

                if (!hashtable.ContainsKey(strButton))
                {
                    noffset++;
                    string tmpstr = strBasicTitle + noffset.ToString();
                    myAddRecord(strButton, tmpstr);
                    myUpdateDG(m_nCount);
                    myBasicQuery mytable = new myBasicQuery(strButton, tmpstr, m_nMode);
                    hashtable[strButton] = mytable;
                    myAddNumber(m_nCount);
                    myListBox(strButton + " 设置为:" + tmpstr, nposition);
                    nposition++;
                }
                else
                {
                    myBasicQuery mytable = (myBasicQuery)hashtable[strButton];
                    string strQueryPoint = mytable.SName;
                    int nQueryMode = mytable.NMode;
                    string strModeName = null;
                    switch (nQueryMode)
                    {
                        case 0:
                            strModeName = "巡更点";
                            break;
                        case 1:
                            strModeName = "人员";
                            break;
                        default:
                            strModeName = "事件";
                            break;
                    }

                    myListBox(strButton + " 已注册:" + strQueryPoint + "(" + strModeName + ")", nposition);
                    nposition++;

                }

            }
            // Commits the appended rows, clears m_flag and writes the download log entry, as on
            // the USB path.
            myRefresh();
            m_flag = false;
            myListBox("分析数据完成", nposition);
            myCloseHandle("读取完成");
            if (noffset != 0)
            {
                string strWrite = strBasicTitle + "(下载数据): 巡检器:" + str + ",新自动添加:" + noffset.ToString() + "个";
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strWrite);
            }
            else
            {
                string strWrite = strBasicTitle + "(下载数据):巡检器:" + str + ",新自动增加0个";
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strWrite);
            }
        }
        #endregion

        #region  跨线程处理
        private delegate void dg_Show(string str);
        /// <summary>
        /// Called from workers to end a job. On the UI thread it hides the progress bar, puts the
        /// text in the status bar and shows it in a message box. Invoke is synchronous, so the
        /// worker waits until the box is closed.
        /// </summary>
        private void myCloseHandle(string str)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_Show(myCloseHandle), new object[] { str });
                return;
            }
            this.toolStripProgressBar1.Visible = false;
            this.toolStripStatusLabel1.Text = str;
            MessageBox.Show(str);
        }

        private delegate void dg_AddRecord(string str1,string str2,string str3);
        /// <summary>
        /// Writes by column index: ID, name, note (empty unless given), then m_nMode into the hidden
        /// column. This depends on the column order set in basicset_Load.
        /// </summary>
        private void myAddRecord(string str1,string str2,string str3 = "")
        {
            // Invoke blocks the worker until the row exists, so the myUpdateDG call that follows
            // can select it safely. The optional str3 is passed explicitly because the delegate
            // has no default value.
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_AddRecord(myAddRecord), new object[] { str1,str2,str3 });
                return;
            }
            DataRow myRow = m_dt.NewRow();
            myRow[0] = str1;
            myRow[1] = str2;
            myRow[2] = str3;
            // This fills s_buttontype for tButton rows and s_no in mode 3.
            myRow[3] = m_nMode;
            m_dt.Rows.Add(myRow);
        }
       

        private delegate void dg_Update(int ncount);
        /// <summary>
        /// Makes the row at index ncount current, which scrolls the grid to it. That row must
        /// already exist, so call it after myAddRecord with the index taken before the add.
        /// </summary>
        private void myUpdateDG(int ncount)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_Update(myUpdateDG), new object[] { ncount });
                return;
            }
            dataGridView1.CurrentCell=dataGridView1.Rows[ncount].Cells[0];
        }
        /// <summary>
        /// Runs on the UI thread so that every write to m_nCount from a worker goes through one
        /// thread. It reuses dg_Update because the signature is the same.
        /// </summary>
        private void myAddNumber(int ncount)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_Update(myAddNumber), new object[] { ncount });
                return;
            }
            // The next append goes one row past the given index.
            m_nCount = ncount + 1;
        }

        private delegate void dg_Refash();
        /// <summary>
        /// Writes all pending changes in m_dt to the database, and every handler calls it before
        /// acting. Setting CurrentCell to null first ends any cell edit in progress, so a value
        /// still being typed reaches m_dt before Update. On success the status bar shows the new
        /// total; on failure the message is shown and the pending changes stay in m_dt.
        /// </summary>
        private void myRefresh()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_Refash(myRefresh));
                return;
            }
            Point cell = dataGridView1.CurrentCellAddress;
            dataGridView1.CurrentCell = null;
            // Assigned on every call so the builder always derives its commands from the adapter
            // of the current select.
            m_db.DataAdapter = m_da;
            try
            {
                m_da.Update(m_dt);
            }
            catch (Exception error)
            {
                // Without AcceptChanges the list is not reset, so nothing else brings the current
                // cell back for the handlers that read it next.
                if (cell.Y >= 0) dataGridView1.CurrentCell = dataGridView1[cell.X, cell.Y];
                MessageBox.Show(error.Message);
                return;
            }
            m_dt.AcceptChanges();
            int n =dataGridView1.Rows.Count;
            toolStripStatusLabel3.Text="总记录:"+n.ToString();
        }

        private delegate void dg_listbox(string str,int n);
        /// <summary>
        /// Appends a line and selects index n, which scrolls the list to it. n must be an existing
        /// index; the downloads pass a running position, while the upload and import pass 0 and so
        /// keep the first line selected.
        /// </summary>
        private void myListBox(string str1, int n)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_listbox(myListBox), new object[] { str1, n });
                return;
            }
            listBox1.Items.Add(str1);
            listBox1.SelectedIndex = n;
            
        }
        #endregion

        /// <summary>
        /// Deletes the current row after a confirmation whose default button is No. The ID and name
        /// are read before removal for the log text. Removing the row from the bound grid marks it
        /// deleted in m_dt, and the following myRefresh sends the DELETE.
        /// </summary>
        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }

            myRefresh();
             // Commits first, so a failed commit leaves the count and current row as they were
             // before the delete.
             if(dataGridView1.Rows.Count<=0) return;

            int nindex = dataGridView1.CurrentRow.Index;
            string s1 = (string)dataGridView1.CurrentRow.Cells[0].Value;
            string s2 = (string)dataGridView1.CurrentRow.Cells[1].Value;
            if (MessageBox.Show("请确认是否要删除编号为:" + s1, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                try
                {
                    dataGridView1.Rows.RemoveAt(nindex);
                }
                catch (InvalidOperationException error )
                {
                    MessageBox.Show(error.Message);
                    return;
                }
                catch (ArgumentOutOfRangeException error )
                {
                    MessageBox.Show(error.Message);
                    return; 
                }
                
                myRefresh();
                string str = null;
                switch (m_nMode)
                {
                    case 0: str = "巡更点";
                        break;
                    case 1: str = "人员";
                        break;
                    case 2: str = "事件";
                        break;
                    case 3: str = "巡检器";
                        break;
                }

                string strLog = "删除:" + str + " 编号:" + s1 + " 名称:" + s2;
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,6,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strLog);
            }
        }

        /// <summary>
        /// Opens ambasic in add mode (bFlag true) for the current kind. On OK it appends a row with
        /// the dialog's ID, name and note plus m_nMode, commits it and logs with s_mode 6.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
             ambasic thedialog = new ambasic();
             thedialog.NMode = m_nMode;
             thedialog.bFlag = true;
             if (thedialog.ShowDialog() == DialogResult.OK)
             {
                 DataRow myRow = m_dt.NewRow();
                 myRow[0] = thedialog.DID;
                 myRow[1] = thedialog.DName;
                 myRow[2] = thedialog.DNote;
                 myRow[3] = m_nMode;
                 m_dt.Rows.Add(myRow);
                 myRefresh();
                 string str = null;
                 switch (m_nMode)
                 {
                     case 0:
                         str = "巡更点";
                         break;
                     case 1:
                         str = "人员";
                         break;
                     case 2:
                         str = "事件";
                         break;
                     case 3:
                         str = "巡检器";
                         break;
                 }

                 string strLog = "增加:" + str + " 编号:" + thedialog.DID + " 名称:" + thedialog.DName ;
                 string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,6,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                 write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strLog);
             }
        }

        /// <summary>
        /// Opens ambasic in edit mode, prefilled from the current row's ID, name and note. On OK it
        /// writes the new values back into the same row by the index taken before the dialog,
        /// commits and logs the old and new names.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {

            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
            if ( dataGridView1.Rows.Count <= 0) return;

            int nindex = dataGridView1.CurrentCell.RowIndex;
            // The grid has rows but no current cell selected.
            if (nindex < 0) return;

            ambasic thedialog = new ambasic();
            thedialog.NMode = m_nMode;
            thedialog.bFlag = false;
            thedialog.SID = dataGridView1.CurrentRow.Cells[0].Value.ToString();
            thedialog.SName = dataGridView1.CurrentRow.Cells[1].Value.ToString();
            thedialog.SNote = dataGridView1.CurrentRow.Cells[2].Value.ToString();
            if (thedialog.ShowDialog() == DialogResult.OK)
            {
                dataGridView1.Rows[nindex].Cells[0].Value = thedialog.DID;
                dataGridView1.Rows[nindex].Cells[1].Value = thedialog.DName;
                dataGridView1.Rows[nindex].Cells[2].Value = thedialog.DNote;
                myRefresh();

                string str = null;
                switch (m_nMode)
                {
                    case 0:
                        str = "巡更点";
                        break;
                    case 1:
                        str = "人员";
                        break;
                    case 2:
                        str = "事件";
                        break;
                    case 3:
                        str = "巡检器";
                        break;
                }

                string strLog = "修改:" + str + "编号:" + thedialog.DID + " 名称:" + thedialog.DName + " 原名称:" + thedialog.SName;
                string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,6,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strLog);

                
            }

        }

        /// <summary>
        /// Commits pending edits, then closes and drops the shared connection. Setting DialogResult
        /// to Cancel ends the modal form.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
            m_connection.Close();
            m_connection = null;
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Commits so that the export reflects saved data, then writes the grid to a spreadsheet
        /// named after "Basic Data".
        /// </summary>
        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
            OutPutXlsFile(ref dataGridView1,"Basic Data");
            
            
        }
        #region XLS
        /// <summary>
        /// Writes an .xls workbook with NPOI. Row 0 holds the kind's title in bold 18 pt, merged
        /// over columns A to C. Row 1 holds the three bold 14 pt headers, and from row 2 on each
        /// grid row is written as ID, name and note. The file is opened afterwards with the program
        /// registered for it.
        /// </summary>
        public void OutPutXlsFile(ref DataGridView dataGrid, string fileName)
        {

            if (dataGrid.Rows.Count <= 0)
            {
                MessageBox.Show("No Dat!", "Prompt");
                return;
            }
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "XLS File(*.xls)|*.xls";
            // The suggested name is fileName followed by a 14-digit yyyyMMddHHmmss timestamp.
            saveDialog.FileName = fileName + DateTime.Now.ToString("yyyyMMddHHmmss");
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                HSSFWorkbook workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                NPOI.HSSF.UserModel.HSSFSheet sheet = (NPOI.HSSF.UserModel.HSSFSheet)workbook.CreateSheet("newsheet2");
                NPOI.HSSF.UserModel.HSSFRow row = (NPOI.HSSF.UserModel.HSSFRow)sheet.CreateRow(0);
                NPOI.HSSF.UserModel.HSSFCell cell = (NPOI.HSSF.UserModel.HSSFCell)row.CreateCell(0);

                switch (m_nMode)
                {
                    case 0: cell.SetCellValue("巡检点"); break;
                    case 1: cell.SetCellValue("人员"); break;
                    case 2: cell.SetCellValue("事件"); break;
                    case 3: cell.SetCellValue("巡检器"); break;
                }
                NPOI.HSSF.UserModel.HSSFCellStyle cellStyle = (NPOI.HSSF.UserModel.HSSFCellStyle)workbook.CreateCellStyle();
                NPOI.HSSF.UserModel.HSSFCellStyle cellStyle1 = (NPOI.HSSF.UserModel.HSSFCellStyle)workbook.CreateCellStyle();

                NPOI.HSSF.UserModel.HSSFFont font = (NPOI.HSSF.UserModel.HSSFFont)workbook.CreateFont();
                font.IsBold = true;
                font.FontHeightInPoints = 18;
                cellStyle.SetFont(font);
                cell.CellStyle = cellStyle;

                row.Cells[0].CellStyle.SetFont(font);

                // The merge spans row 0 only, over columns 0 to 2, so the title sits above all
                // three data columns.
                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, 2));
                // Widths are in units of 1/256 of a character, so 15 * 256 is about 15 characters.
                sheet.SetColumnWidth(0, 15 * 256);
                sheet.SetColumnWidth(1, 15 * 256);
                sheet.SetColumnWidth(2, 20 * 256);

                NPOI.HSSF.UserModel.HSSFFont font1 = (NPOI.HSSF.UserModel.HSSFFont)workbook.CreateFont();
                font1.IsBold = true;
                font1.FontHeightInPoints = 14;

                NPOI.HSSF.UserModel.HSSFRow row2 = (NPOI.HSSF.UserModel.HSSFRow)sheet.CreateRow(1);
                NPOI.HSSF.UserModel.HSSFCell cell2 = (NPOI.HSSF.UserModel.HSSFCell)row2.CreateCell(0);
                NPOI.HSSF.UserModel.HSSFCell cell3 = (NPOI.HSSF.UserModel.HSSFCell)row2.CreateCell(1);
                NPOI.HSSF.UserModel.HSSFCell cell4 = (NPOI.HSSF.UserModel.HSSFCell)row2.CreateCell(2);
                cell2.SetCellValue("卡号");
                cell3.SetCellValue("名称");
                cell4.SetCellValue("备注");

                cellStyle1.SetFont(font1);
                cell2.CellStyle = cellStyle1;
                cell3.CellStyle = cellStyle1;
                cell4.CellStyle = cellStyle1;

                NPOI.HSSF.UserModel.HSSFFont font2 = (NPOI.HSSF.UserModel.HSSFFont)workbook.CreateFont();
                font2.IsBold = false;
                font2.FontHeightInPoints = 12;

                // Grid row i goes to sheet row i + 2, below the title and header rows.
                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    int n = 2 + i;
                    NPOI.HSSF.UserModel.HSSFRow rowData = (NPOI.HSSF.UserModel.HSSFRow)sheet.CreateRow(n);
                    string column1 = dataGridView1.Rows[i].Cells[0].Value.ToString();
                    string column2 = dataGridView1.Rows[i].Cells[1].Value.ToString();
                    string column3 = dataGridView1.Rows[i].Cells[2].Value.ToString();

                    rowData.CreateCell(0).SetCellValue(column1);
                    rowData.CreateCell(1).SetCellValue(column2);
                    rowData.CreateCell(2).SetCellValue(column3);

                    rowData.Cells[0].CellStyle.SetFont(font2);
                    rowData.Cells[1].CellStyle.SetFont(font2);
                    rowData.Cells[2].CellStyle.SetFont(font2);
                }

                // FileMode.Create overwrites an existing file of that name. Process.Start then
                // opens it with the associated program.
                FileStream writefile = new FileStream(saveDialog.FileName, FileMode.Create);
                workbook.Write(writefile);
                writefile.Close();
                System.Diagnostics.Process.Start(saveDialog.FileName);

            }
        }
        #endregion
        /// <summary>
        /// Commits pending edits, then opens the print preview form for the current mode.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();

            printBasic myprint = new Patrol.printBasic();
            myprint.NMode = m_nMode;
            myprint.ShowDialog();
        }

        /// <summary>
        /// KeyPreview is on, so the form sees Alt+F4 before any control; marking it handled keeps
        /// the form open, which leaves the return button as the way out.
        /// </summary>
        private void basicset_KeyDown(object sender, KeyEventArgs e)
        {
            //不允许用Alt+F4关闭窗口
            if (e.KeyCode == Keys.F4 && e.Modifiers == Keys.Alt)
            {
                e.Handled = true;
            }
        }
        #region upddate
        /// <summary>
        /// Starts the upload on a worker thread. Modes 2 and 3 are ignored, matching Load, which
        /// shows this button only for modes 0 and 1.
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据，请稍候");
                return;
            }
            myRefresh();
            if (m_nMode >= 2) return;
            m_nCount = dataGridView1.Rows.Count;
            m_flag = true;
            Thread mythread = new Thread(new ThreadStart(runUpData));
            mythread.Start();

        }

        /// <summary>
        /// Worker: copies the grid's IDs and names on the UI thread and collects every reader
        /// number with its saved token from tpatrolno. It uses a saved token if there is one and
        /// logs in otherwise. Each card is then posted to the checkpoint endpoint with up to three
        /// attempts. The first card that fails all three stops the upload; the cards after it are
        /// not sent.
        /// </summary>
        private void runUpData()
        {
            
            // m_nCount was set from the grid's row count just before this thread started, so 0
            // means there is nothing to send.
            if (m_nCount == 0)
            {
                myListBox("未找到上传信息", 0);
                m_flag = false;
                return;
            }
            getCardInfo();

            // Capacity 5 with a load factor of 0.2; the load factor must lie between 0.1 and 1.0.
            Hashtable ht = new Hashtable(5,0.2f);
            OleDbCommand cmd=new OleDbCommand("select s_patrolnum,s_data from tpatrolno order by s_autonum", m_connection);
            OleDbDataReader myreader;
            try
            {
                myreader = cmd.ExecuteReader();
            }
            catch (OleDbException error)
            {
                m_flag = false;
                MessageBox.Show(error.Message);
                return;
            }
            while (myreader.Read())
            {
                // Key is the reader number and value its saved token; a DBNull token becomes an
                // empty string through ToString.
                ht[myreader[0].ToString()] = myreader[1].ToString();
            }
            myreader.Close();
            if (ht.Count == 0)
            {
                myListBox("没有找到巡检器", 0);
                m_flag = false;
                MessageBox.Show("没有找到巡检器");
                return;
            }
            
            //获取巡检器标识符
            string strdata="";
            // Hashtable order is unspecified, so when several readers have a token, which one is
            // used is not fixed.
            foreach (DictionaryEntry de in ht)
            {
                if (de.Value.ToString() != "")
                {
                    strdata = de.Value.ToString();
                }
            }
            if (strdata == "")
            {
                //需要取得巡检器标识
                getResData(ht, ref strdata);

            }
            // getResData leaves strdata empty when no reader logged in successfully, and the
            // upload stops here.
            if(strdata=="")
            {
                m_flag = false;
                return;
            }
            //上传数据
            myListBox("开始上传信息", 0);
            for (int i = 0; i < m_strCardID.Count; i++)
            {
                bool blFind = false;
                // Up to three attempts per card. A code other than 0 waits 2 seconds first, and
                // code 100002 also fetches a new token before the next attempt.
                for(int j=0;j<3;j++)
                {
                    try
                    {
                        // The name is URL-encoded, while the card ID and the type (0 or 1) are
                        // sent as they are. PostData puts the token in the Authorization header.
                        myJsonBack2 ret = LuangeMode.TransJson2(PostData(LuangeMode.UPA + "checkpoint", "name=" + HttpUtility.UrlEncode( m_strCardName[i]) + "&card=" + m_strCardID[i] + "&type=" + m_nMode, strdata));
                        if (ret.code == 0)
                        {
                            myListBox(m_strCardID[i] + ":上传成功", 0);
                            blFind = true;
                            break;
                        }
                        else
                        {
                            //重试
                            Thread.Sleep(2000);
                            if (ret.code == 100002)
                            {
                                //重新取得令牌
                                getResData(ht, ref strdata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception counts as a failed attempt and the loop goes on to the next
                        // try.
                        myListBox("异常-巡检点:" + ex.Message, 0);
                    } 
                     
                }
                if (!blFind)
                {
                    myListBox(m_strCardID[i] + ":上传失败", 0);
                    m_flag = false;
                    return;
                }
            }
            myListBox("全部上传完成", 0);
            m_flag = false;
        }
        /// <summary>
        /// Logs in once per reader in ht with its encrypted number and keeps the returned token. A
        /// successful login stores the token in tpatrolno.s_data, so later uploads skip the login.
        /// A failure code is reported through showError and the loop moves on, while an exception
        /// stops it. strData ends up holding the token from the last successful reader.
        /// </summary>
        private void getResData(Hashtable ht,ref string strData)
        {
            foreach (DictionaryEntry de in ht)
            {
                try
                {
                    string strCode = LuangeMode.Encrypt(de.Key.ToString(), Patrol.Properties.Resources.Key);

                    string mystr = PostZJ(LuangeMode.UPA + "login", strCode);
                    MessageBox.Show(mystr);
                    myJsonBack2 ret = LuangeMode.TransJson2(mystr);
                    if (ret.code == 0)
                    {
                        //取出data
                        int i = mystr.IndexOf("\"data\":\"");
                        if (i < 0)
                        {
                            ret.code=-1;
                        }
                        else
                        {
                            // The token is the 32 characters after the 8-character pattern. A
                            // shorter reply throws ArgumentOutOfRangeException, which the catch
                            // below reports.
                            strData = mystr.Substring(i + 8, 32);
                        }
                    }

                    if (ret.code == 0)
                    {
                        //找到，保存令牌
                        OleDbCommand myget = new OleDbCommand("update tpatrolno set s_data=? where s_patrolnum=?", m_connection);
                        myget.Parameters.AddWithValue("?", strData);
                        myget.Parameters.AddWithValue("?", de.Key.ToString());
                        myget.ExecuteNonQuery();

                    }
                    else
                    {
                        showError(ret.code,de.Key.ToString());
                    }
                }
                catch (Exception ex)
                {
                    myListBox("异常-巡检器:" + ex.Message, 0);
                    m_flag=false;
                    return;
                } 

            }
        }

        /// <summary>
        /// Rebuilds the two lists from grid columns 0 and 1 on the UI thread. Invoke is
        /// synchronous, so runUpData sees both lists complete when this returns.
        /// </summary>
        private void getCardInfo()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dg_Refash(getCardInfo));
                return;
            }
            m_strCardID.Clear();
            m_strCardName.Clear();

            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                m_strCardID.Add(dataGridView1.Rows[i].Cells[0].Value.ToString());
                m_strCardName.Add(dataGridView1.Rows[i].Cells[1].Value.ToString());

            }
        }

        /// <summary>
        /// Turns a server result code into a log line. -1 is also produced locally when a login
        /// reply has no token, and only 100005 names the reader.
        /// </summary>
        private void showError(int code,string strname)
        {
            switch (code)
            {
                case -1: myListBox("服务器异常", 0); break;
                case 100001: myListBox("巡检器未找到", 0); break;
                case 100002: myListBox("登录超时", 0); break;
                case 100003: myListBox("巡检器不存在", 0); break;
                case 100004: myListBox("客户信息不存在", 0); break;
                case 100005: myListBox(strname+":未登记", 0); break;
                case 100006: myListBox("人员不存在", 0); break ;
                default:myListBox("未定义信息", 0);break;
            }
        }

        /// <summary>
        /// Sends a form POST whose single field, token, is the URL-encoded argument, with a
        /// 10-second timeout. When LuangeMode.StrProxy is set, the request goes through that host
        /// on port 8080 with a browser user agent. If the request stream can't be opened it logs a
        /// line and returns an empty string.
        /// </summary>
        public string PostZJ(string methodName, string jsonParas)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(methodName);
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Timeout = 10 * 1000;

            if (LuangeMode.StrProxy != "")
            {
                WebProxy proxyObject = new WebProxy(LuangeMode.StrProxy, 8080);

                httpWebRequest.Proxy = proxyObject;

                httpWebRequest.UserAgent = "ser-Agent:Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/63.0.3239.132 Safari/537.36";
            }
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            string paraUrlCoded = "token=" + HttpUtility.UrlEncode(jsonParas, Encoding.UTF8);
            byte[] payload;
            payload = System.Text.Encoding.UTF8.GetBytes(paraUrlCoded);
            httpWebRequest.ContentLength = payload.Length;
            Stream writer;
            try
            {
                writer = httpWebRequest.GetRequestStream();
            }

            catch (Exception)
            {
                myListBox("连接服务器失败", 0);
                return "";
            }
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            HttpWebResponse response;
            try
            {

                response = (HttpWebResponse)httpWebRequest.GetResponse();

            }
            catch (WebException ex)
            {
                // An HTTP error status raises WebException, but its Response still carries the
                // server's body, which is read below like a normal reply.
                response = ex.Response as HttpWebResponse;
            }
            //服务端返回
            using (StreamReader myreader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The body is read as UTF-8, passed through Encoding.Default, and then URL-decoded
                // before being returned.
                Byte[] byReply = Encoding.Default.GetBytes(myreader.ReadToEnd());
                return HttpUtility.UrlDecode(Encoding.Default.GetString(byReply));

            }

        }

        /// <summary>
        /// Sends jsonParas as the form body exactly as given, so the caller must encode it, and
        /// sends strData as the Authorization header. The response is handled as in PostZJ, but a
        /// failed connection shows a message box instead of a log line.
        /// </summary>
        public string PostData(string methodName, string jsonParas, string strData)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(methodName);
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Timeout = 10 * 1000;
            httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, strData);

            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            byte[] payload;
            payload = System.Text.Encoding.UTF8.GetBytes(jsonParas);
            httpWebRequest.ContentLength = payload.Length;
            Stream writer;
            try
            {
                writer = httpWebRequest.GetRequestStream();
            }

            catch (Exception)
            {
                MessageBox.Show("连接服务器失败!");
                return "";
            }
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            HttpWebResponse response;
            try
            {

                response = (HttpWebResponse)httpWebRequest.GetResponse();

            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
            }
            //服务端返回
            using (StreamReader myreader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                Byte[] byReply = Encoding.Default.GetBytes(myreader.ReadToEnd());
                return HttpUtility.UrlDecode(Encoding.Default.GetString(byReply));

            }

        }
        #endregion



        #region 文件操作

        /// <summary>
        /// Path chosen in toolStripButton9_Click and read by the exceltodata worker.
        /// </summary>
        private string m_strFileName="";

        /// <summary>
        /// Picks an .xls or .xlsx file, records the next row index, clears the log list and starts
        /// exceltodata on a worker thread with m_flag set. Load hides this button in mode 3.
        /// </summary>
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }
            myRefresh();
            this.openFileDialog1.DefaultExt = "XLS";
           this.openFileDialog1.Filter = "Excel文件(*.xls,*.xlsx)|*.xls;*.xlsx||";
           this.openFileDialog1.Title = "打开文件";
           this.openFileDialog1.FileName = "";
           if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
           {
               m_nCount = dataGridView1.Rows.Count;
               this.listBox1.Items.Clear();
               m_strFileName = this.openFileDialog1.FileName;
               m_flag=true;
               Thread mythread = new Thread(new ThreadStart(exceltodata));
               mythread.Start();
              
           }
        }

        /// <summary>
        /// Worker that imports a spreadsheet into the grid. It reads the first sheet, taking column
        /// A as the ID, B as the name and C as the note. Rows whose ID isn't hexadecimal are
        /// reported and skipped, such as a header row. Known IDs are reported, new ones are
        /// appended with the file's name and note, and everything appended is committed at the end.
        /// </summary>
        private void exceltodata()
        {
            Hashtable hashtable;

            #region 读取已经录入的按钮
            DataTable dt2 = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter("select s_buttonid,s_buttonname,s_buttontype from tButton", m_connection);
            try
            {
                da.Fill(dt2);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                m_flag = false;
                return;
            }
            #endregion

            ISheet sheet = null;
            DataTable data = new DataTable();
            IWorkbook workbook = null;
            string sheetName = "";
            FileStream fs = null;
                #region 打开文件
                try
                {
                    fs = new FileStream(m_strFileName, FileMode.Open, FileAccess.Read);
                    // ".xlsx" is tested first because ".xls" is also contained in ".xlsx".
                    if (m_strFileName.ToLower().IndexOf(".xlsx") > 0) // 2007版本
                    {
                        workbook = new XSSFWorkbook(fs);
                    }
                    else if (m_strFileName.ToLower().IndexOf(".xls") > 0) // 2003版本
                    {
                        workbook = new HSSFWorkbook(fs);
                    }

                    // sheetName is the empty string, so GetSheet finds no sheet and the first
                    // sheet is always used.
                    if (sheetName != null)
                    {
                        sheet = workbook.GetSheet(sheetName);
                        if (sheet == null)
                        {
                            sheet = workbook.GetSheetAt(0);
                        }
                    }
                    else
                    {
                        sheet = workbook.GetSheetAt(0);
                    }

                    int hang = 0;
                    // LastRowNum is zero-based, so 0 means at most one row, which is treated as no
                    // data. A header plus two data rows gives 2, and the increment below makes the
                    // loop visit rows 0, 1 and 2.
                    int nLastRow = sheet.LastRowNum;

                    if (nLastRow == 0)
                    {
                        m_flag = false;
                        myListBox("没有数据",0);
                        myCloseHandle("没有数据");
                        workbook.Close();
                        fs.Close();
                        fs = null;
                        return ;
                    }

                    int nNumber = nLastRow + dt2.Rows.Count;
                    // Same sizing as in the download paths: largest possible key count plus 20%
                    // plus one.
                    hashtable = new Hashtable(nNumber + nNumber * 2 / 10 + 1);
                    //加入以前的数据
                    for (hang = 0; hang < dt2.Rows.Count; hang++)
                    {
                        string strbuttonid = dt2.Rows[hang][0].ToString();
                        string strbuttonname = dt2.Rows[hang][1].ToString();
                        int nbuttonmode = (int)dt2.Rows[hang][2];
                        myBasicQuery mytable = new myBasicQuery(strbuttonid, strbuttonname, nbuttonmode);
                        hashtable[strbuttonid] = mytable;
                    }

                    int noffset = 0;

                    IRow row;
                    nLastRow++;
                    int nInputNumber = 0;
                    for (hang = 0; hang < nLastRow; hang++)
                    {
                        
                        row = sheet.GetRow(hang);
                        // A row never written is not there at all.
                        if (row == null) continue;

                        int nColumnNum = row.LastCellNum;
                        // A row with LastCellNum 0 ends the import at once, committing what was
                        // added so far as if the file were finished.
                        if (nColumnNum == 0)
                        {
                            myRefresh();
                            m_flag = false;
                            myListBox("分析数据完成", 0);
                            myCloseHandle("读取完成");
                            workbook.Close();
                            fs.Close();
                            fs = null;
                            return ;
                        }
                        // Only the first three columns are read; absent cells stay as empty
                        // strings.
                        if (nColumnNum > 3)
                        {
                            nColumnNum = 3;
                        }
                        string[] str = { "", "", "" };
                        for (noffset = 0; noffset < nColumnNum; noffset++)
                        {
                            if (row.GetCell(noffset) != null)
                            {
                                str[noffset] = row.GetCell(noffset).ToString();
                            }

                        }

                        #region 导入数据库或者添加记录到datagridview
                        long ncard = -1;
                        try
                        {
                            // The ID cell must parse as a base-16 number; for example "1234AB0005"
                            // passes, while a text header fails and is only logged.
                            ncard = Convert.ToInt64(str[0], 16);
                        }
                        catch
                        {
                            ncard = -1;
                            myListBox(str[0] + ",不符合卡号规则", 0);
                        }

                        if (ncard != -1)
                        {
                            myListBox("发现编号:" + str[0], 0);

                            // Lookup uses the cell text exactly as written, so case and leading
                            // zeros must match the stored IDs; "1234ab0005" does not match
                            // "1234AB0005".
                            if (!hashtable.ContainsKey(str[0]))
                            {
                                nInputNumber++;
                                string tmpstr = str[1];
                                // Name and note come straight from columns B and C, even when they
                                // are empty.
                                myAddRecord(str[0], tmpstr, str[2]);

                                myUpdateDG(m_nCount);
                                myBasicQuery mytable = new myBasicQuery(str[0], tmpstr, m_nMode);
                                hashtable[str[0]] = mytable;
                                myAddNumber(m_nCount);
                                myListBox(str[0] + " 设置为:" + tmpstr, 0);
                            }
                            else
                            {
                                myBasicQuery mytable = (myBasicQuery)hashtable[str[0]];
                                string strQueryPoint = mytable.SName;
                                int nQueryMode = mytable.NMode;
                                string strModeName = null;
                                switch (nQueryMode)
                                {
                                    case 0:
                                        strModeName = "巡更点";
                                        break;
                                    case 1:
                                        strModeName = "人员";
                                        break;
                                    default:
                                        strModeName = "事件";
                                        break;
                                }

                                myListBox(str[0] + " 已注册:" + strQueryPoint + "(" + strModeName + ")", 0);
                            }
                        }
                        #endregion
                    }
                    // A log entry is written only when at least one row was added.
                    if (nInputNumber != 0)
                    {
                        string strBasicTitle = null;
                        switch (m_nMode)
                        {
                            case 0:
                                strBasicTitle = "巡更点";
                                break;
                            case 1:
                                strBasicTitle = "人员";
                                break;
                            case 2:
                                strBasicTitle = "事件";
                                break;
                            case 3: strBasicTitle = "巡检器";
                                break;
                        }
                        string strWrite = "数据导入-增加:" + strBasicTitle + ":" + nInputNumber.ToString() + "个";
                        string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,6,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
                        write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, strWrite);
                    }
                    workbook.Close();
                    fs.Close();
                    fs = null;
                }
                catch (Exception error)
                {
                    // Rows appended before the exception are still committed before the message is
                    // shown.
                    myRefresh();
                    m_flag = false;
                    MessageBox.Show("异常:" + error.Message);
                    if (workbook != null) workbook.Close();
                    if (fs != null) fs.Close();
                    return ;
                }
                #endregion
            myRefresh();
            m_flag = false;
            myListBox("分析数据完成", 0);
            myCloseHandle("读取完成");
        }
        #endregion

        /// <summary>
        /// Clears the records stored on the reader, on the UI thread, after a confirmation whose
        /// default button is No. Each of up to five attempts asks LuangeMode.findA() which device
        /// function to use. -1 and 0 show the two resource errors, and otherwise the action is
        /// logged with s_mode 4.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (m_flag)
            {
                MessageBox.Show("正在下载数据,请稍候");
                return;
            }

            if (MessageBox.Show("请确认要删除巡检器里的数据", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;


            int nDeleteFlag=0;
            for (int n = 0; n < 5; n++)
            {
                if (LuangeMode.findA() == 1)
                {

                    nDeleteFlag = Usb_Hua_DelData();

                }
                else
                {
                    nDeleteFlag = LuangeMode.OLED_KoDeleteData();
                }
                if (nDeleteFlag == 1)
                {
                    break;
                }
            }
            if (nDeleteFlag == -1)
            {
                MessageBox.Show(Properties.Resources.ReadError1);
                return;
            }
            if (nDeleteFlag == 0)
            {
                MessageBox.Show(Properties.Resources.ReadError2);
                return;
            }
            string strwritelog = "insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,4,#" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)";
            write_RJ(m_connection, strwritelog, LuangeMode.StrUserName, "删除数据");

            MessageBox.Show("删除数据成功");
        }

        #region 窗体设计器生成的代码

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        /// <summary>
        /// Upload button; Load hides it unless LuangeMode.UD is 1 and the mode is 0 or 1.
        /// </summary>
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        /// <summary>
        /// Import button; Load hides it in mode 3.
        /// </summary>
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripButton toolStripButton10;

        /// <summary>
        /// Disposes the designer's component container before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, status bar, log list and grid. The settings other code relies on are
        /// AllowUserToAddRows false, so Rows.Count counts only records; ControlBox false with
        /// KeyPreview true, so the return button and the Alt+F4 handler control closing; and the
        /// marquee progress bar, which shows activity without counting progress.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripButton10,
            this.toolStripButton2,
            this.toolStripButton3,
            this.toolStripButton4,
            this.toolStripButton6,
            this.toolStripButton9,
            this.toolStripButton7,
            this.toolStripButton8,
            this.toolStripButton5});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(903, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = global::Patrol.Properties.Resources.a1g;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(80, 24);
            this.toolStripButton1.Text = "采集数据";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.ForeColor = System.Drawing.Color.Red;
            this.toolStripButton10.Image = global::Patrol.Properties.Resources.a5;
            this.toolStripButton10.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Size = new System.Drawing.Size(104, 24);
            this.toolStripButton10.Text = "删除设备数据";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = global::Patrol.Properties.Resources.D;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton2.Text = "增加";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Image = global::Patrol.Properties.Resources.a11;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton3.Text = "修改";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Image = global::Patrol.Properties.Resources.a5;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton4.Text = "删除";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.Image = global::Patrol.Properties.Resources.a1f;
            this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton6.Text = "导出";
            this.toolStripButton6.Click += new System.EventHandler(this.toolStripButton6_Click);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.Image = global::Patrol.Properties.Resources.document_import_32px_15005_easyicon_net;
            this.toolStripButton9.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton9.Text = "导入";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.Image = global::Patrol.Properties.Resources.a1k;
            this.toolStripButton7.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Size = new System.Drawing.Size(80, 24);
            this.toolStripButton7.Text = "打印预览";
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.Image = global::Patrol.Properties.Resources.server_48px_506276_easyicon_net;
            this.toolStripButton8.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Size = new System.Drawing.Size(80, 24);
            this.toolStripButton8.Text = "上传数据";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.Image = global::Patrol.Properties.Resources.a1d;
            this.toolStripButton5.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Size = new System.Drawing.Size(56, 24);
            this.toolStripButton5.Text = "返回";
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AutoSize = false;
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3});
            this.statusStrip1.Location = new System.Drawing.Point(0, 519);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(903, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(83, 17);
            this.toolStripStatusLabel1.Text = "正在下载数据:";
            this.toolStripStatusLabel1.Visible = false;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.AutoSize = false;
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.toolStripProgressBar1.Visible = false;
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.AutoSize = false;
            this.toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(131, 17);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(47, 17);
            this.toolStripStatusLabel3.Text = "总记录:";
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 12;
            this.listBox1.Location = new System.Drawing.Point(13, 37);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(286, 472);
            this.listBox1.TabIndex = 2;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(312, 38);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new System.Drawing.Size(578, 473);
            this.dataGridView1.TabIndex = 0;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // basicset
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(903, 541);
            this.ControlBox = false;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "basicset";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "basicset";
            this.Load += new System.EventHandler(this.basicset_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.basicset_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
