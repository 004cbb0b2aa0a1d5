/*
 * Drives the tag-collection and device-clearing screens end to end. Each test builds a fresh
 * database with Ui.NewDatabase and writes a reader file through Attach, which the program finds
 * through PATROL_READER. It then scripts the screen as Ui.Screen steps and checks the message
 * boxes, the progress list and the rows in tButton, tPatrolNo and tOperatorRz. Download is the
 * shared path for 采集数据. It waits for the log row only when a run is expected to write one. A later
 * Attach replaces the file that the next screen reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Patrol.Tests
{
    public class ReaderTests
    {
        /// <summary>
        /// One tag already registered as staff (type 1), so a download can show that a known tag is
        /// reported and not added a second time.
        /// </summary>
        const string Known = "insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0A0B0C0D01','张三','',1)";

        /// <summary>
        /// Attaches a reader played from a file with these lines; null detaches it.
        /// </summary>
        static string Attach(params string[] lines)
        {
            // A fresh name on every call keeps tests from reading each other's file. With null
            // lines nothing is written, so the variable points at a file that does not exist,
            // which the tests below expect to end as a failed read.
            string file = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N") + ".txt");
            if (lines != null) File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("PATROL_READER", file);
            return file;
        }

        /// <summary>
        /// Reads the progress list of the settings screen by its field name, as plain strings.
        /// </summary>
        static string[] Listed(basicset b) { return Ui.Field<ListBox>(b, "listBox1").Items.Cast<string>().ToArray(); }

        /// <summary>
        /// Clicks 采集数据 in the screen, answers the closing message and waits for the log row
        /// when one is due; returns the progress list.
        /// </summary>
        static string[] Download(string item, bool logged = true)
        {
            // Stays null if the script never reaches its last step.
            string[] listed = null;
            // The fourth step holds the script until a mode 5 log row exists, so the list is read
            // only after the download has logged itself; logged false skips that wait for runs
            // that write no row.
            Ui.Screen(item,
                Ui.On<basicset>(b => Ui.Click(b, "采集数据")),
                Ui.Answer(),
                () => !logged || Ui.Rows("select * from tOperatorRz where s_mode=5").Count > 0,
                Ui.On<basicset>(b => listed = Listed(b)));
            return listed;
        }

        [Fact]
        public void UsbDownloadAddsNewTagsWithRunningNamesAndReportsKnownOnes()
        {
            Ui.NewDatabase(Known);
            // The first line names the reader kind and number, and the rest are tag ids: 01 is
            // Known, while 02 and 03 are new.
            Attach("USB 300", "0A0B0C0D01", "0A0B0C0D02", "0A0B0C0D03");
            string[] listed = Download("巡检点设置");
            Assert.Equal("读取完成", Ui.Boxes.Single());
            Assert.Contains("发现巡检器号:0909012C", listed);
            Assert.Contains("0A0B0C0D01 已注册:张三(人员)", listed);
            // New tags get running names 巡更点1 and 巡更点2 in insertion order and type 0 on the 巡检点设置
            // screen; Known keeps type 1 and so is not selected here.
            Assert.Equal(new[] { "0A0B0C0D02|巡更点1|0", "0A0B0C0D03|巡更点2|0" }, Ui.Rows("select s_buttonid,s_buttonname,s_buttontype from tButton where s_buttontype=0 order by s_autonum"));
            Assert.Equal(new[] { "巡更点(下载数据): 巡检器:0909012C,新自动添加:2个" }, Ui.Rows("select s_data from tOperatorRz where s_mode=5"));
        }

        [Fact]
        public void OledDownloadAddsNewTagsAndKnowsTheVibrationRecord()
        {
            Ui.NewDatabase(Known);
            // AAAAAAAAAA is reported as the vibration record and not added, so 04 is the only new
            // tag; it gets type 2 and the name 事件1 on the 事件设置 screen.
            Attach("OLED 1A2B3C4D", "0A0B0C0D01", "0A0B0C0D04", "AAAAAAAAAA");
            string[] listed = Download("事件设置");
            Assert.Contains("发现巡检器号:1A2B3C4D", listed);
            Assert.Contains("AAAAAAAAAA 已注册:(振动记录)(巡更点)", listed);
            Assert.Equal(new[] { "0A0B0C0D04|事件1|2" }, Ui.Rows("select s_buttonid,s_buttonname,s_buttontype from tButton where s_buttontype=2"));
            Assert.Equal(new[] { "事件(下载数据): 巡检器:1A2B3C4D,新自动添加:1个" }, Ui.Rows("select s_data from tOperatorRz where s_mode=5"));
        }

        [Fact]
        public void TheReaderItselfIsRegisteredOnce()
        {
            Ui.NewDatabase();
            Attach("USB 300", "0A0B0C0D01");
            Download("棒号设置");
            string first = Ui.Boxes.Single();
            // The second run writes no log row, so its wait is skipped.
            Download("棒号设置", false);
            Assert.Equal(new[] { "巡检器编号:0909012C", "巡检器已经登记:0909012C" }, new[] { first, Ui.Boxes.Single() });
            // Two downloads leave a single row, with the reader number used as both number and
            // name.
            Assert.Equal(new[] { "0909012C|0909012C|3" }, Ui.Rows("select s_patrolnum,s_patrolname,s_no from tPatrolNo"));
        }

        [Fact]
        public void AReaderWithoutRecordsOrNoReaderAddsNothing()
        {
            Ui.NewDatabase();
            Attach("OLED 1A2B3C4D");
            // A reader with only its header line ends in 没有数据 and writes no log row.
            Download("巡检点设置", false);
            string first = Ui.Boxes.Single();
            Attach(null);
            Download("巡检点设置", false);
            Assert.Equal(new[] { "没有数据", "下载数据失败" }, new[] { first, Ui.Boxes.Single() });
            Assert.Empty(Ui.Rows("select * from tButton"));
        }

        [Fact]
        public void AFailedLoadOfTheTagsLeavesTheScreenUsable()
        {
            foreach (string reader in new[] { "USB 300", "OLED 1A2B3C4D" })
            {
                // The returned database path lets Ui.Sql drop the table while the screen is still
                // open, so the first click meets the error.
                string file = Ui.NewDatabase();
                Attach(reader, "0A0B0C0D01");
                Ui.Screen("巡检点设置",
                    Ui.On<basicset>(b => { Ui.Sql(file, "drop table tButton"); Ui.Click(b, "采集数据"); }),
                    Ui.Answer(),
                    Ui.On<basicset>(b => Ui.Click(b, "采集数据")),
                    Ui.Answer());
                // Both clicks must end in the same error, compared on the last line of each box,
                // which shows the screen still answered the second click.
                Assert.Equal(new[] { "no such table: tButton" }, Ui.Boxes.Distinct().Select(t => t.Split('\n').Last()));
            }
        }

        [Fact]
        public void ClearingEmptiesTheReaderAndLogsIt()
        {
            foreach (string reader in new[] { "USB 300", "OLED 1A2B3C4D" })
            {
                Ui.NewDatabase();
                // The file is kept so the test can check what clearing left in it.
                string file = Attach(reader, "0A0B0C0D01");
                Ui.Screen("人员设置",
                    Ui.On<basicset>(b => Ui.Click(b, "删除设备数据")),
                    Ui.Answer(DialogResult.Yes),
                    Ui.Answer());
                Assert.Equal("删除数据成功", Ui.Boxes.Last());
                // Clearing leaves only the header line that names the reader.
                Assert.Equal(new[] { reader }, File.ReadAllLines(file));
                // The clear is logged once, with mode 4.
                Assert.Equal(new[] { "删除数据|4" }, Ui.Rows("select s_data,s_mode from tOperatorRz"));
            }
        }

        [Fact]
        public void ClearingWithoutAReaderShowsTheError()
        {
            Ui.NewDatabase();
            // Null lines mean no reader file, so the confirmed clear must fail and log nothing.
            Attach(null);
            Ui.Screen("人员设置",
                Ui.On<basicset>(b => Ui.Click(b, "删除设备数据")),
                Ui.Answer(DialogResult.Yes),
                Ui.Answer());
            Assert.Equal("读取巡检器失败,请重试", Ui.Boxes.Last());
            Assert.Empty(Ui.Rows("select * from tOperatorRz"));
        }
    }
}
