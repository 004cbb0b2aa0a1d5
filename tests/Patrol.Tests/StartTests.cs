/*
 * Walks the main window's menu. It records the item texts, then opens each settings screen and
 * both report screens in turn, records each form's title, closes the form and finally exits
 * through 退出. The steps are built as a list because the four settings items repeat the same open,
 * return and closed sequence. No message box may appear on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Patrol.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOffersItsItemsAndEachOpensItsScreen()
        {
            Ui.NewDatabase();
            string[] items = null;
            var opened = new List<string>();
            var steps = new List<Func<bool>>
            {
                Ui.On<mainform>(f => items = f.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray())
            };
            foreach (string item in new[] { "巡检点设置", "人员设置", "事件设置", "棒号设置" })
            {
                steps.Add(Ui.On<mainform>(f => Ui.Click(f, item)));
                // 返回 closes the settings screen, and the next step waits for it to be gone before
                // the next menu click.
                steps.Add(Ui.On<basicset>(b => { opened.Add(b.Text); Ui.Click(b, "返回"); }));
                steps.Add(Ui.Closed<basicset>());
            }
            steps.Add(Ui.On<mainform>(f => Ui.Click(f, "计划考核")));
            steps.Add(Ui.On<dsCheckPlan>(f => { opened.Add(f.Text); f.Close(); }));
            steps.Add(Ui.Closed<dsCheckPlan>());
            steps.Add(Ui.On<mainform>(f => Ui.Click(f, "图表统计")));
            steps.Add(Ui.On<gPrintRecord>(f => { opened.Add(f.Text); f.Close(); }));
            steps.Add(Ui.Closed<gPrintRecord>());
            steps.Add(Ui.On<mainform>(f => Ui.Click(f, "退出")));
            steps.Add(Ui.Closed<mainform>());
            Ui.Run(() => Application.Run(new mainform()), steps.ToArray());

            Assert.Equal(new[] { "巡检点设置", "人员设置", "事件设置", "棒号设置", "计划考核", "图表统计", "退出" }, items);
            // The report windows carry their own titles, not the menu texts.
            Assert.Equal(new[] { "巡检点设置", "人员设置", "事件设置", "棒号设置", "计划考核　打印预览", "巡检记录 (图表统计)" }, opened);
            Assert.Empty(Ui.Boxes);
        }
    }
}
