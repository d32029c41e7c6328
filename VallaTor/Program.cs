using System;
using System.Drawing;
using System.Windows.Forms;
using VallaTor.Types;

namespace VallaTor
{
    /// <summary>
    /// The editor's start: the plug-ins beside the program, one presenter, the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(Start(Application.StartupPath));
        }

        /// <summary>
        /// Loads the plug-ins in folder and builds the main window: the control plug-ins by Name
        /// and IconImage (choosing one places its control on the tile), the buttons that save and
        /// load the layout and show the inventory and interlock dependencies, the tile and the
        /// toolbox. The presenter connects the servers with the hardware plug-ins' modules and
        /// lets them go when the window goes.
        /// </summary>
        public static Form Start(string folder)
        {
            EditorPresenter presenter = new EditorPresenter();
            userResources.BasePresenter = presenter;
            userResources.GridXSpacing = 10;
            userResources.GridYSpacing = 10;

            PluginServices services = new PluginServices();
            services.FindPlugins(folder);

            // The buttons' handlers find the presenter in the strip's Tag.
            ToolStrip tools = new ToolStrip();
            tools.Dock = DockStyle.Left;
            tools.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            tools.Tag = presenter;
            foreach (AvailablePlugin available in services.AvailablePlugins)
            {
                IPlugin plugin = available.Instance;
                if (plugin is IStandardHardware) presenter.Hardware.Add((IStandardHardware)plugin);
                if (plugin.Type != PluginType.control) continue;
                presenter.ControlPlugins.Add((Plugin)plugin);
                plugin.Host = presenter;
                AddButton(tools, plugin.Name, plugin.IconImage, new EventHandler(plugin_Click)).Tag = plugin;
            }

            tools.Items.Add(new ToolStripSeparator());
            AddButton(tools, "Save", null, new EventHandler(Save_Click));
            AddButton(tools, "Load", null, new EventHandler(Load_Click));
            AddButton(tools, "Inventory", null, new EventHandler(Inventory_Click));
            AddButton(tools, "Interlocks", null, new EventHandler(Interlocks_Click));
            presenter.ConnectServers();

            Form main = new Form();
            main.Text = "VallaTor";
            main.ClientSize = new Size(900, 560);
            main.Tag = presenter;
            main.Disposed += new EventHandler(main_Disposed);
            presenter.Tile.Dock = DockStyle.Fill;
            presenter.ToolBox.Dock = DockStyle.Right;
            main.Controls.Add(presenter.Tile);
            main.Controls.Add(presenter.ToolBox);
            main.Controls.Add(tools);
            return main;
        }

        private static ToolStripButton AddButton(ToolStrip tools, string name, Image image, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(name, image, click);
            button.Name = name;
            tools.Items.Add(button);
            return button;
        }

        private static EditorPresenter PresenterOf(object button)
        {
            return (EditorPresenter)((ToolStripItem)button).Owner.Tag;
        }

        private static void plugin_Click(object sender, EventArgs e)
        {
            ((IPlugin)((ToolStripItem)sender).Tag).CreateObject(PresenterOf(sender).Tile);
        }

        private static void Save_Click(object sender, EventArgs e)
        {
            ((IBasePresenter)PresenterOf(sender)).SaveConfiguration();
        }

        private static void Load_Click(object sender, EventArgs e)
        {
            ((IBasePresenter)PresenterOf(sender)).LoadConfiguration();
        }

        private static void Inventory_Click(object sender, EventArgs e)
        {
            PresenterOf(sender).ShowInventory();
        }

        private static void Interlocks_Click(object sender, EventArgs e)
        {
            PresenterOf(sender).ShowInterlockDependents();
        }

        private static void main_Disposed(object sender, EventArgs e)
        {
            ((IBasePresenter)((Form)sender).Tag).DisconnectServers();
        }
    }
}
