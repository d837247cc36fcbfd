using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PremiumMembershipOffer.Tests
{
    public class DialogTests
    {
        [Fact]
        public void OpensWithTheEnglishStringsADisabledActivateButtonAndTheFourItemMenu()
        {
            using (Main dialog = new Main())
            {
                Button activate = dialog.Controls.OfType<Button>().Single();
                Assert.Equal("Activate", activate.Text);
                Assert.False(activate.Enabled);
                Assert.Contains(dialog.Controls.OfType<Label>(), label => label.Text == "Enter activation key:");

                ToolStripItemCollection items = dialog.ContextMenuStrip.Items;
                Assert.Equal(4, items.Count);
                Assert.Equal("Buy Now", items[0].Text);
                Assert.Equal("Go to https://www.example.com", items[1].Text);
                Assert.IsType<ToolStripSeparator>(items[2]);
                Assert.Equal("Show subscription request code", items[3].Text);
            }
        }
    }
}
