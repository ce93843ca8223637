// Stand-in for the maker's options framework: the base of a page in the Options dialog. A page
// edits its AppSettings; the dialog lists it by MenuText and HeaderText, shows HeaderText and
// HeaderIcon above it, and saves (OK) or reloads (Cancel) the settings.
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Cyvovo.Core.UI
{
    public class OptionsPanel : UserControl
    {
        protected Image m_HeaderIcon;

        public OptionsPanel(ApplicationSettingsBase settings)
        {
            AppSettings = settings;
        }

        public ApplicationSettingsBase AppSettings { get; }

        public string MenuText { get; set; }

        public string HeaderText { get; set; }

        public Image HeaderIcon => m_HeaderIcon;
    }
}
