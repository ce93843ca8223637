// Stand-in for the maker's application framework: the application object, its main window and
// its Options dialog. The program's own application class derives from it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application.ApplicationOptions;
using Cyvovo.Core.Log;
using Cyvovo.Core.Model;
using Cyvovo.Core.Tools;
using Cyvovo.Core.UI;

namespace Cyvovo.Core.Application
{
    public abstract class ApplicationBase
    {
        protected ApplicationBase(string title)
        {
            Title = title;
            Instance = this;
            Directory.CreateDirectory(EnvironmentBase.UserDataPath);
            ActionCreator = new ActionCreator(ActionManager);
            UI.EditActions.EditAction.AddTo(ActionManager);
        }

        public static ApplicationBase Instance { get; private set; }

        public static DataManager DataManager { get; } = new DataManager();

        public string Title { get; }

        /// <summary>The main window; made when the application starts, null before.</summary>
        public ApplicationMainForm MainForm { get; private set; }

        public ActionManager ActionManager { get; } = new ActionManager();

        public ActionCreator ActionCreator { get; }

        public ToolManager ToolManager { get; } = new ToolManager();

        public ApplicationConfiguration Configuration { get; } = new ApplicationConfiguration();

        public ObjectInfoProvider ObjectInfoProvider { get; } = new ObjectInfoProvider();

        public static IUserLog GetUserLogger(Type type)
        {
            return UserLogManager.GetLogger(type);
        }

        /// <summary>The option pages shown by the Options dialog, made anew each time it opens.</summary>
        public IList<Type> OptionsPanelTypes { get; } = new List<Type>();

        protected ApplicationMainForm CreateMainForm()
        {
            MainForm = new ApplicationMainForm(this);
            return MainForm;
        }

        /// <summary>Shows a view in the main window.</summary>
        public void AddView(Control view)
        {
            MainForm.AddView(view);
        }

        public DialogResult ShowOptionsDialog()
        {
            List<OptionsPanel> panels = OptionsPanelTypes.Select(t => (OptionsPanel)Activator.CreateInstance(t)).ToList();
            using (var dialog = new OptionsDialog(panels))
            {
                return dialog.ShowDialog(MainForm);
            }
        }
    }

    /// <summary>The files where the application keeps the user's settings and layouts.</summary>
    public class ApplicationConfiguration
    {
        public string SettingsFilename => Settings.XmlSettingsProvider.SettingsFile;

        public string ExplorerViewLayoutFilename => Path.Combine(EnvironmentBase.UserDataPath, "ExplorerViewLayout.xml");
    }

    public class ApplicationMainForm : Form
    {
        private readonly Panel m_ViewPanel;

        public ApplicationMainForm(ApplicationBase application)
        {
            Text = application.Title;
            Size = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;

            var menu = new MenuStrip();
            var fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => Close()));
            var toolsMenu = new ToolStripMenuItem("&Tools");
            toolsMenu.DropDownItems.Add(new ToolStripMenuItem("&Options...", null, (s, e) => application.ShowOptionsDialog()));
            menu.Items.Add(fileMenu);
            menu.Items.Add(toolsMenu);

            m_ViewPanel = new Panel { Dock = DockStyle.Fill };
            Controls.Add(m_ViewPanel);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>Mono has no Control.DeviceDpi: the main window answers it from its own graphics.</summary>
        public new int DeviceDpi
        {
            // This property hides Control.DeviceDpi only where the form is typed as
            // ApplicationMainForm; code holding it as a Form or Control still reads the Windows
            // Forms property, which is per monitor, while this one reads DpiX from a new Graphics
            // of the form each time.
            get
            {
                using (Graphics graphics = CreateGraphics())
                {
                    return (int)graphics.DpiX;
                }
            }
        }

        public void AddView(Control view)
        {
            view.Dock = DockStyle.Fill;
            m_ViewPanel.Controls.Add(view);
        }
    }
}
