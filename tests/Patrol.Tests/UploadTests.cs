/*
 * Exercises 上传数据 on the staff screen against a separate server process. Serve starts
 * UploadServer.exe under mono on a free port, together with the readers it should accept, collects
 * the process's output lines and points LuangeMode.UPA at it. The tests read the server's login
 * and checkpoint lines to see what the program sent, and the tPatrolNo s_data column to see the
 * token it kept. Dispose kills the process after each test, because xUnit makes a new instance for
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace Patrol.Tests
{
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// The second name holds a space and an ampersand, to show that values reach the server
        /// unchanged.
        /// </summary>
        const string Staff = "insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0B00000001','张三','',1),('0B00000002','李 四&','',1)";
        /// <summary>
        /// The placeholder fills s_data, where the program keeps the login token.
        /// </summary>
        const string Reader = "insert into tPatrolNo(s_patrolnum,s_patrolname,s_patrolnote,s_no,s_data) values('0909012C','0909012C','',3,'{0}')";

        Process server;
        /// <summary>
        /// Filled from the process output callback, so every read and write takes the lock.
        /// </summary>
        readonly List<string> received = new List<string>();

        /// <summary>
        /// Starts the server stand-in on a free port, knowing these readers, with the program's key,
        /// and points the program at it.
        /// </summary>
        void Serve(params string[] readers)
        {
            // Binding to port 0 lets the system choose a free port, which is released again so
            // that the server process can listen on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadServer.exe") + " " + port + " pAtr0l25 " + string.Join(" ", readers))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (received) received.Add(e.Data); };
            server.BeginOutputReadLine();
            while (!Heard("listening")) System.Threading.Thread.Sleep(50);
            LuangeMode.UPA = "http://127.0.0.1:" + port + "/";
        }

        bool Heard(string start) { lock (received) return received.Any(l => l.StartsWith(start)); }

        string[] Lines(string start) { lock (received) return received.Where(l => l.StartsWith(start)).ToArray(); }

        public void Dispose()
        {
            if (server != null) server.Kill();
        }

        static string[] Listed() { return Ui.Field<ListBox>(Ui.Open<basicset>(), "listBox1").Items.Cast<string>().ToArray(); }

        /// <summary>
        /// 上传数据 in 人员设置, answering the message boxes, until the list shows the last line.
        /// </summary>
        static string[] Upload(string last, int uploads = 1)
        {
            string[] listed = null;
            var steps = new List<Func<bool>>();
            for (int n = 1; n <= uploads; n++)
            {
                // A copy of the loop variable, so each lambda compares against its own upload
                // number.
                int done = n;
                steps.AddRange(new[]
                {
                    Ui.On<basicset>(b => Ui.Click(b, "上传数据")),
                    () => { string text; if (Ui.Box(out text) != null) Ui.Answer()(); return Listed().Count(l => l == last) == done; },
                });
            }
            steps.Add(() => { listed = Listed(); return true; });
            Ui.Screen("人员设置", steps.ToArray());
            return listed;
        }

        [Fact]
        public void UploadLogsInKeepsTheTokenAndPostsEveryRow()
        {
            Ui.NewDatabase(Staff, string.Format(Reader, ""));
            Serve("0909012C");
            // Two uploads but a single login line show that the token stored after the first
            // upload is reused by the second.
            Upload("全部上传完成", 2);
            string token = Ui.Rows("select s_data from tPatrolNo").Single();
            Assert.Equal(32, token.Length);
            Assert.Equal(new[] { "login reader=0909012C" }, Lines("login"));
            Assert.Equal(new[]
            {
                "checkpoint name=张三 card=0B00000001 type=1 token=" + token,
                "checkpoint name=李 四& card=0B00000002 type=1 token=" + token,
            }, Lines("checkpoint").Distinct());
            // Two uploads of two rows give four checkpoint lines, made of two identical pairs.
            Assert.Equal(4, Lines("checkpoint").Length);
        }

        [Fact]
        public void AStaleTokenLeadsToANewLogin()
        {
            // A stored token of 32 zeros that the server does not know, which must trigger one
            // fresh login and be replaced.
            Ui.NewDatabase(Staff, string.Format(Reader, new string('0', 32)));
            Serve("0909012C");
            Upload("全部上传完成");
            Assert.Single(Lines("login"));
            Assert.NotEqual(new string('0', 32), Ui.Rows("select s_data from tPatrolNo").Single());
        }

        [Fact]
        public void AnUnknownReaderIsNotRegistered()
        {
            Ui.NewDatabase(Staff, string.Format(Reader, ""));
            Serve("09090001");
            // The server accepts only another reader, so the upload stops at 0909012C:未登记 and
            // posts no rows.
            Assert.Contains("0909012C:未登记", Upload("0909012C:未登记"));
            Assert.Empty(Lines("checkpoint"));
        }

        [Fact]
        public void WithoutAReaderOrAServerNothingIsSent()
        {
            Ui.NewDatabase(Staff);
            // Without a tPatrolNo row the upload stops before contacting any server.
            Upload("没有找到巡检器");
            Assert.Equal("没有找到巡检器", Ui.Boxes.Single());

            Ui.NewDatabase(Staff, string.Format(Reader, ""));
            // No server is started for this address, so the upload ends at 连接服务器失败 and the stored
            // token stays empty.
            LuangeMode.UPA = "http://127.0.0.1:9/";
            Upload("连接服务器失败");
            Assert.Equal("", Ui.Rows("select s_data from tPatrolNo").Single());
        }

        [Fact]
        public void AFailedLoadOfTheReadersLeavesTheScreenUsable()
        {
            string file = Ui.NewDatabase(Staff);
            Ui.Screen("人员设置",
                Ui.On<basicset>(b => { Ui.Sql(file, "drop table tPatrolNo"); Ui.Click(b, "上传数据"); }),
                Ui.Answer(),
                Ui.On<basicset>(b => Ui.Click(b, "上传数据")),
                Ui.Answer());
            // Both clicks show the same table error, so the first failure left the button working.
            Assert.Single(Ui.Boxes.Distinct());
            Assert.Contains("no such table", Ui.Boxes[0]);
        }

        [Fact]
        public void TheButtonIsShownForCheckpointsAndStaffOnly()
        {
            Ui.NewDatabase();
            var shown = new List<bool>();
            foreach (string item in new[] { "巡检点设置", "人员设置", "事件设置", "棒号设置" })
                Ui.Screen(item, Ui.On<basicset>(b => shown.Add(Ui.Field<ToolStripButton>(b, "toolStripButton8").Visible)));
            Assert.Equal(new[] { true, true, false, false }, shown);
        }
    }
}
