using System.Drawing;
using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// The FMET control tool: it chooses a fault type and place and sets or clears that fault on
    /// the FMET control board and relay boards, and sets the control board's maximum current, all
    /// through the server named by Pipename. The relay boards close the relays the switches on the
    /// layout chose before.
    /// </summary>
    public class FMETControlObj : MyUserControl
    {
        /// <summary>
        /// The boards that take FMETControl SetFault and ClearFault, by their ModuleName (016, 005,
        /// 011, 009). The relay boards take no fault type or place; the control board reads both.
        /// </summary>
        private static readonly string[] Boards = { "Control Board (FMET)", "Relay Board 2 (FMET)", "Relay Board 3 (FMET)", "Relay Board 5 (FMET)" };

        private readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, RowCount = 4 };
        private readonly ComboBox faultType = new ComboBox { Name = "FaultType", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly ComboBox faultPlace = new ComboBox { Name = "FaultPlace", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly NumericUpDown maxCurrent = new NumericUpDown { Name = "MaxCurrent", DecimalPlaces = 4, Increment = 0.0125M, Maximum = 409.5M, Value = 1, Dock = DockStyle.Fill };

        public FMETControlObj()
        {
            Size = new Size(260, 130);
            BorderStyle = BorderStyle.FixedSingle;
            faultType.Items.AddRange(new object[] { "Open", "VBATT", "GND", "Fault 1", "Fault 2" });
            faultPlace.Items.AddRange(new object[] { "ECM", "Both", "Harness" });
            faultType.SelectedIndex = 0;
            faultPlace.SelectedIndex = 0;
            table.Controls.Add(faultType, 0, 0);
            table.Controls.Add(faultPlace, 1, 0);
            table.Controls.Add(NewButton("SetFault", "Set Fault", () => SendToBoards("SetFault," + faultType.Text + "," + faultPlace.Text)), 0, 1);
            table.Controls.Add(NewButton("ClearFault", "Clear Fault", () => SendToBoards("ClearFault")), 1, 1);
            table.Controls.Add(new Label { Text = "Max current (A)", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 2);
            table.Controls.Add(maxCurrent, 1, 2);
            table.Controls.Add(NewButton("SetMaxCurrent", "Set Max Current", () => Send("Data:Control Board (FMET),SetMaxCurrent," + maxCurrent.Value)), 1, 3);
            BaseComponent = table;
        }

        /// <summary>
        /// The font of the choosers, buttons and entry.
        /// </summary>
        public override Font TextFont { get { return table.Font; } set { table.Font = value; } }

        /// <summary>
        /// The tool's ForeColor, which its texts take.
        /// </summary>
        public override Color TextForeColor { get { return ForeColor; } set { ForeColor = value; } }

        private static Button NewButton(string name, string text, System.Action click)
        {
            Button button = new Button { Name = name, Text = text, Dock = DockStyle.Fill };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// Sends "FMETControl:board,args" to each FMET board.
        /// </summary>
        private void SendToBoards(string args)
        {
            foreach (string board in Boards)
                Send("FMETControl:" + board + "," + args);
        }

        private void Send(string msg)
        {
            ((ServerList)userResources.BasePresenter.ServerList).GetServer(Pipename).SendMsg(msg);
        }
    }
}
