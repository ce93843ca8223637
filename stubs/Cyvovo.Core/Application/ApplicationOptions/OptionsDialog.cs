// Stand-in for the maker's Options dialog: lists the option pages.
using System.Collections.Generic;
using System.Windows.Forms;
using Cyvovo.Core.UI;

namespace Cyvovo.Core.Application.ApplicationOptions
{
    public class OptionsDialog : Form
    {
        public OptionsDialog(IEnumerable<OptionsPanel> panels)
        {
            Panels = new List<OptionsPanel>(panels);
        }

        public IList<OptionsPanel> Panels { get; }
    }
}
