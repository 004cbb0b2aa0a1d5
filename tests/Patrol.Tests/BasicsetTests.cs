/*
 * Checks the basic setup screen reached from mainform. Most tests start from Ui.NewDatabase(Seed),
 * run a list of UI steps, and then compare the grid, the status text, the message texts and the
 * rows left in tButton, tPatrolNo and tOperatorRz. Fill and AfterARefusedAdd build shared steps,
 * and the last test calls Data_Process.DataFill on its own.
 */
extern alias swf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Grid = swf::System.Windows.Forms.DataGridView;

namespace Patrol.Tests
{
    public class BasicsetTests
    {
        static Grid Rows(basicset b) { return Ui.Field<Grid>(b, "dataGridView1"); }

        static string[] Ids(basicset b)
        {
            // Takes the first cell of each grid row as text, in grid order, to compare with the
            // expected numbers.
            return Rows(b).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()).ToArray();
        }

        static string Count(basicset b) { return Ui.Field<ToolStripStatusLabel>(b, "toolStripStatusLabel3").Text; }

        static void Fill(ambasic d, string id, string name, string note)
        {
            Ui.Field<TextBox>(d, "textBox1").Text = id;
            Ui.Field<TextBox>(d, "textBox2").Text = name;
            Ui.Field<TextBox>(d, "textBox3").Text = note;
            // The boxes are set directly before 确定 is clicked, so the caller reads DID, DName and
            // DNote exactly as typed here.
            Ui.Field<Button>(d, "button1").PerformClick();
        }

        /// <summary>
        /// In 巡检点设置, adds a number that is there already, which the database refuses, then
        /// works through the steps and leaves, answering the refusal shown again on the way out.
        /// </summary>
        static void AfterARefusedAdd(params Func<bool>[] steps)
        {
            // 0A0B0C0D01 is already seeded as 大门, which makes this add the refused one.
            var all = new List<Func<bool>>
            {
                Ui.On<mainform>(f => Ui.Click(f, "巡检点设置")),
                Ui.On<basicset>(b => Ui.Click(b, "增加")),
                Ui.On<ambasic>(d => Fill(d, "0A0B0C0D01", "", "")),
                Ui.Answer(),
            };
            all.AddRange(steps);
            all.AddRange(new[] { Ui.On<basicset>(b => Ui.Click(b, "返回")), Ui.Answer(), Ui.Closed<basicset>(), Ui.On<mainform>(f => f.Close()), Ui.Closed<mainform>() });
            Ui.Run(() => Application.Run(new mainform()), all.ToArray());
        }

        /// <summary>
        /// Seed puts two type 0 rows and one row each of types 1 and 2 in tButton, plus one
        /// tPatrolNo row, so the four kinds list 2, 1, 1 and 1 numbers.
        /// </summary>
        const string Seed = "insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0A0B0C0D01','大门','',0),('0A0B0C0D02','后门','',0),('0B00000001','张三','',1),('0C00000001','火警','',2);"
            + "insert into tPatrolNo(s_patrolnum,s_patrolname,s_patrolnote,s_no,s_data) values('0909012C','一号机','',3,'')";

        [Fact]
        public void ListsEachKindWithItsCount()
        {
            var expected = new Dictionary<string, string[]>
            {
                { "巡检点设置", new[] { "0A0B0C0D01", "0A0B0C0D02" } },
                { "人员设置", new[] { "0B00000001" } },
                { "事件设置", new[] { "0C00000001" } },
                { "棒号设置", new[] { "0909012C" } },
            };
            foreach (var kind in expected)
            {
                Ui.NewDatabase(Seed);
                string[] ids = null;
                string count = null;
                Ui.Screen(kind.Key, Ui.On<basicset>(b => { ids = Ids(b); count = Count(b); }));
                Assert.Equal(kind.Value, ids);
                // For 巡检点设置 this expects "总记录:2".
                Assert.Equal("总记录:" + kind.Value.Length, count);
            }
        }

        [Fact]
        public void AddSavesTheRowAndLogsIt()
        {
            Ui.NewDatabase(Seed);
            string title = null;
            Ui.Screen("巡检点设置",
                Ui.On<basicset>(b => Ui.Click(b, "增加")),
                Ui.On<ambasic>(d => { title = d.Text; Fill(d, "0A0B0C0D03", "仓库", "北"); }),
                Ui.Closed<ambasic>());
            Assert.Contains("巡检点", title);
            // The s_autonum of 5 follows the four seeded tButton rows, and the new row takes type
            // 0 from the screen it was added in.
            Assert.Equal(new[] { "1|0A0B0C0D01|大门||0", "2|0A0B0C0D02|后门||0", "5|0A0B0C0D03|仓库|北|0" },
                Ui.Rows("select * from tButton where s_buttontype=0 order by s_autonum"));
            // The log names the kind 巡更点, not the 巡检点 in the dialog title, with user admin and
            // mode 6.
            Assert.Equal(new[] { "admin|增加:巡更点 编号:0A0B0C0D03 名称:仓库|6" }, Ui.Rows("select s_user,s_data,s_mode from tOperatorRz"));
        }

        [Fact]
        public void EditSavesTheChangeAndLogsIt()
        {
            Ui.NewDatabase(Seed);
            string shown = null;
            Ui.Screen("人员设置",
                Ui.On<basicset>(b => Ui.Click(b, "修改")),
                Ui.On<ambasic>(d => { shown = Ui.Field<TextBox>(d, "textBox1").Text + "," + Ui.Field<TextBox>(d, "textBox2").Text; Fill(d, "0B00000001", "李四", "夜班"); }),
                Ui.Closed<ambasic>());
            // The prefilled 0B00000001 and 张三 show that the dialog opened for editing with the
            // first row's values.
            Assert.Equal("0B00000001,张三", shown);
            Assert.Equal(new[] { "0B00000001|李四|夜班" }, Ui.Rows("select s_buttonid,s_buttonname,s_buttonnote from tButton where s_buttontype=1"));
            // The log keeps the new name and the old one, 原名称:张三.
            Assert.Equal(new[] { "修改:人员编号:0B00000001 名称:李四 原名称:张三|6" }, Ui.Rows("select s_data,s_mode from tOperatorRz"));

            AfterARefusedAdd(
                Ui.On<basicset>(b => Ui.Click(b, "修改")),
                Ui.Answer(),
                Ui.On<ambasic>(d => { shown = Ui.Field<TextBox>(d, "textBox2").Text; d.Close(); }),
                Ui.Closed<ambasic>());
            // After the refused add, 修改 opens with 大门, the seeded row for 0A0B0C0D01.
            Assert.Equal("大门", shown);
        }

        [Fact]
        public void DeleteAsksFirstThenRemovesTheRowAndLogsIt()
        {
            Ui.NewDatabase(Seed);
            Ui.Screen("棒号设置",
                Ui.On<basicset>(b => Ui.Click(b, "删除")),
                Ui.Answer(DialogResult.No),
                Ui.On<basicset>(b => Ui.Click(b, "删除")),
                Ui.Answer(DialogResult.Yes),
                Ui.NoBox());
            // The first answer is No, so the row survives and the same question is asked again;
            // only the Yes deletes it.
            Assert.Equal(2, Ui.Boxes.Count(t => t == "请确认是否要删除编号为:0909012C"));
            Assert.Empty(Ui.Rows("select * from tPatrolNo"));
            Assert.Equal(new[] { "删除:巡检器 编号:0909012C 名称:一号机|6" }, Ui.Rows("select s_data,s_mode from tOperatorRz"));

            AfterARefusedAdd(
                Ui.On<basicset>(b => Ui.Click(b, "删除")),
                Ui.Answer(),
                Ui.Answer(DialogResult.No));
            // Here the confirmation is the third message and names 0A0B0C0D01, the first seeded
            // row of this kind.
            Assert.Equal("请确认是否要删除编号为:0A0B0C0D01", Ui.Boxes[2]);
        }

        [Fact]
        public void AltF4DoesNotCloseIt()
        {
            Ui.NewDatabase(Seed);
            var keys = new KeyEventArgs(Keys.Alt | Keys.F4);
            bool open = false;
            // OnKeyDown is protected, so it is called by reflection with Alt+F4; afterwards
            // Handled must be true and the screen still open.
            Ui.Screen("事件设置",
                Ui.On<basicset>(b => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] { keys })),
                () => { open = Ui.Open<basicset>() != null; return true; });
            Assert.True(keys.Handled);
            Assert.True(open);
        }

        [Fact]
        public void WithoutTheDatabaseFileTheErrorIsShown()
        {
            // mMdbPath is static, so this path stays set for later code in the same process until
            // something assigns it again.
            LuangeMode.mMdbPath = "/nonexistent/patrol.mdb";
            Ui.Run(() => Application.Run(new mainform()),
                Ui.On<mainform>(f => Ui.Click(f, "巡检点设置")), Ui.Answer(), Ui.NoBox(),
                Ui.On<basicset>(b => Ui.Click(b, "返回")), Ui.Answer(), Ui.Closed<basicset>(),
                Ui.On<mainform>(f => f.Close()), Ui.Closed<mainform>());
            // The first message is expected to be the file-not-found text for that path.
            Assert.Equal("Could not find file '/nonexistent/patrol.mdb'.", Ui.Boxes[0]);
        }

        [Fact]
        public void DataFillRefillsTheTable()
        {
            string file = Ui.NewDatabase(Seed);
            var ds = new DataSet();
            new Data_Process().DataFill("select s_buttonid from tButton", "T", ds);
            Ui.Sql(file, "insert into tButton(s_buttonid) values('0D00000001')");
            new Data_Process().DataFill("select s_buttonid from tButton", "T", ds);
            // Seed has four tButton rows and one more is inserted between the fills, so 5 shows
            // that the second fill replaced the table's rows; appending to the earlier 4 would
            // give 9.
            Assert.Equal(5, ds.Tables["T"].Rows.Count);
        }
    }
}
