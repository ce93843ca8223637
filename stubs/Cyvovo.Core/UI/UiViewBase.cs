// Stand-in for the maker's view framework: the base of a view shown in the main window, with the
// plug-in types found in the program's assemblies, and the interfaces a view may offer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Plugins;

namespace Cyvovo.Core.UI
{
    public class UiViewBase : UserControl
    {
        /// <summary>The plug-in classes in the loaded assemblies.</summary>
        public IEnumerable<Type> PluginTypes =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(IPlugin).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract);

        /// <summary>Lets the view create the plug-ins it uses; the application calls it once.</summary>
        public virtual void InitializePlugins()
        {
        }
    }

    public interface IClipboardSupport
    {
        bool CanCopy();

        bool CanCut();

        bool CanPaste();

        void Copy();

        void Cut();

        void Paste();
    }

    public interface IContextHelp
    {
        string ContextHelpID { get; }
    }
}
