/*
 * Tests export and import of the setup lists as Excel files. Export is checked by reading the
 * written .xls back with NPOI, and import by feeding a file to the screen and then reading the
 * progress list and the tables. Each test's files go to new paths under the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Patrol.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// A Guid in "N" form is 32 hex digits without hyphens, so each call gives a new file name
        /// that ends in name.
        /// </summary>
        static string Temp(string name) { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name); }

        static string[] Listed() { return Ui.Field<ListBox>(Ui.Open<basicset>(), "listBox1").Items.Cast<string>().ToArray(); }

        /// <summary>
        /// 导入 with this file in the screen; returns the progress list.
        /// </summary>
        static string[] Import(string item, string file, bool logged)
        {
            string[] listed = null;
            // When logged is true, the fourth step holds only once tOperatorRz has a row;
            // otherwise that step always holds.
            Ui.Screen(item,
                Ui.On<basicset>(b => Ui.Click(b, "导入")),
                Ui.ChooseFile(file),
                Ui.Answer(),
                () => !logged || Ui.Rows("select * from tOperatorRz").Count > 0,
                () => { listed = Listed(); return true; });
            return listed;
        }

        [Fact]
        public void ExportWritesTheListAndOpensIt()
        {
            Ui.NewDatabase("insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0A0B0C0D01','大门','东',0),('0A0B0C0D02','后门','',0)");
            // The desktop's opener for the file: xdg-open hands it to $BROWSER when nothing else is set.
            string opened = Temp(".txt"), opener = Temp(".sh");
            // The script writes its first argument to opened, so the test can see which path the
            // export asked to open.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Environment.SetEnvironmentVariable("BROWSER", "sh " + opener);
            string file = Temp("list");
            // The chosen name has no extension, and the export is expected to add .xls.
            Ui.Screen("巡检点设置",
                Ui.On<basicset>(b => Ui.Click(b, "导出")),
                Ui.ChooseFile(file),
                () => File.Exists(opened) && File.ReadAllText(opened).Trim() == file + ".xls");

            ISheet sheet = new HSSFWorkbook(File.OpenRead(file + ".xls")).GetSheetAt(0);
            Assert.Equal("巡检点", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("A1:C1", sheet.GetMergedRegion(0).FormatAsString());
            // LastRowNum is the zero-based index of the last row: with the title, the header and
            // two data rows it is 3, so Range(1, 3) reads rows 1 to 3. The trailing | shows that
            // the empty note is still written as a cell.
            Assert.Equal(new[] { "卡号|名称|备注", "0A0B0C0D01|大门|东", "0A0B0C0D02|后门|" },
                Enumerable.Range(1, sheet.LastRowNum).Select(i => string.Join("|", sheet.GetRow(i).Cells.Select(c => c.StringCellValue))));

            // The same list imported into another kind's screen is already registered.
            string[] listed = Import("人员设置", file + ".xls", false);
            Assert.Contains("0A0B0C0D01 已注册:大门(巡更点)", listed);
            Assert.Contains("0A0B0C0D02 已注册:后门(巡更点)", listed);
            // Known numbers are reported with their own kind, 巡更点, and nothing is added as type 1.
            Assert.Empty(Ui.Rows("select * from tButton where s_buttontype=1"));
        }

        [Fact]
        public void ImportAddsNewNumbersReportsKnownOnesAndRefusesOthers()
        {
            Ui.NewDatabase("insert into tButton(s_buttonid,s_buttonname,s_buttonnote,s_buttontype) values('0A0B0C0D01','大门','',0)");
            string file = Temp(".xlsx");
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("人员");
            string[][] rows = { new[] { "卡号", "名称", "备注" }, new[] { "0A0B0C0D01", "王五", "" }, new[] { "0B0C0D0E0F", "赵六", "夜班" }, new[] { "XYZ", "孙七", "" } };
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < 3; j++)
                    row.CreateCell(j).SetCellValue(rows[i][j]);
            }
            using (var stream = File.Create(file)) book.Write(stream);

            string[] listed = Import("人员设置", file, true);
            // The header row is read as data too, so 卡号 is refused by the same rule as XYZ.
            Assert.Contains("卡号,不符合卡号规则", listed);
            Assert.Contains("0A0B0C0D01 已注册:大门(巡更点)", listed);
            Assert.Contains("XYZ,不符合卡号规则", listed);
            // Only 0B0C0D0E0F is added, with type 1 from the 人员设置 screen, and the .xlsx file shows
            // that import reads XSSF files as well as the exported .xls.
            Assert.Equal(new[] { "0B0C0D0E0F|赵六|夜班|1" }, Ui.Rows("select s_buttonid,s_buttonname,s_buttonnote,s_buttontype from tButton where s_buttontype=1"));
            Assert.Equal(new[] { "数据导入-增加:人员:1个|6" }, Ui.Rows("select s_data,s_mode from tOperatorRz"));
        }
    }
}
