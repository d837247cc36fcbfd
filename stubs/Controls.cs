// Stand-in for the maker's control library (DVDVideoSoft.Controls): the premium subscription panel
// at the top of the dialog, which here shows only its title text.
using System.Drawing;
using System.Windows.Forms;

namespace DVDVideoSoft.Controls
{
    public class PremiumSubscription : UserControl
    {
        private readonly Label titleLabel = new Label();

        public PremiumSubscription()
        {
            titleLabel.Dock = DockStyle.Fill;
            titleLabel.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(titleLabel);
        }

        public Point GlobalLocation { get; set; }

        public bool ShowBackground { get; set; }

        public string TitleText
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }
    }
}
