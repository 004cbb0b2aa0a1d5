using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Patrol.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOffersItsItems()
        {
            Ui.NewDatabase();
            string[] items = null;
            Ui.Run(() => Application.Run(new mainform()),
                Ui.On<mainform>(f =>
                {
                    items = f.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                    Ui.Click(f, "退出");
                }));
            Assert.Equal(new[] { "巡检点设置", "人员设置", "事件设置", "棒号设置", "计划考核", "图表统计", "退出" }, items);
        }
    }
}
