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
        /// and IconImage (choosing one places its control on the tile), the tile and the toolbox.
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
                if (plugin.Type != PluginType.control) continue;
                plugin.Host = presenter;
                tools.Items.Add(new ToolStripButton(plugin.Name, plugin.IconImage, (s, e) => plugin.CreateObject(presenter.Tile)) { Name = plugin.Name });
            }

            Form main = new Form { Text = "VallaTor", ClientSize = new Size(900, 560) };
            presenter.Tile.Dock = DockStyle.Fill;
            presenter.ToolBox.Dock = DockStyle.Right;
            main.Controls.Add(presenter.Tile);
            main.Controls.Add(presenter.ToolBox);
            main.Controls.Add(tools);
            return main;
        }
    }
}
