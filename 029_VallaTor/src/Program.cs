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

            ToolStrip tools = new ToolStrip { Dock = DockStyle.Left, LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow };
            foreach (AvailablePlugin available in services.AvailablePlugins)
            {
                IPlugin plugin = available.Instance;
                if (plugin is IStandardHardware) presenter.Hardware.Add((IStandardHardware)plugin);
                if (plugin.Type != PluginType.control) continue;
                presenter.ControlPlugins.Add((Plugin)plugin);
                plugin.Host = presenter;
                tools.Items.Add(new ToolStripButton(plugin.Name, plugin.IconImage, (s, e) => plugin.CreateObject(presenter.Tile)) { Name = plugin.Name });
            }

            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add(new ToolStripButton("Save", null, (s, e) => { using (SaveFileDialog d = new SaveFileDialog()) if (d.ShowDialog() == DialogResult.OK) presenter.SaveLayout(d.FileName); }) { Name = "Save" });
            tools.Items.Add(new ToolStripButton("Load", null, (s, e) => { using (OpenFileDialog d = new OpenFileDialog()) if (d.ShowDialog() == DialogResult.OK) presenter.LoadLayout(d.FileName); }) { Name = "Load" });
            tools.Items.Add(new ToolStripButton("Inventory", null, (s, e) => presenter.ShowInventory()) { Name = "Inventory" });
            tools.Items.Add(new ToolStripButton("Interlocks", null, (s, e) => presenter.ShowInterlockDependents()) { Name = "Interlocks" });
            presenter.ConnectServers();

            Form main = new Form { Text = "VallaTor", ClientSize = new Size(900, 560) };
            main.Disposed += (s, e) => ((IBasePresenter)presenter).DisconnectServers();
            presenter.Tile.Dock = DockStyle.Fill;
            presenter.ToolBox.Dock = DockStyle.Right;
            main.Controls.Add(presenter.Tile);
            main.Controls.Add(presenter.ToolBox);
            main.Controls.Add(tools);
            return main;
        }
    }
}
