using System;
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

        private readonly TableLayoutPanel table = new TableLayoutPanel();
        private readonly ComboBox faultType = new ComboBox();
        private readonly ComboBox faultPlace = new ComboBox();
        private readonly NumericUpDown maxCurrent = new NumericUpDown();

        public FMETControlObj()
        {
            table.ColumnCount = 2;
            table.RowCount = 4;
            faultType.Name = "FaultType";
            faultType.DropDownStyle = ComboBoxStyle.DropDownList;
            faultType.Dock = DockStyle.Fill;
            faultPlace.Name = "FaultPlace";
            faultPlace.DropDownStyle = ComboBoxStyle.DropDownList;
            faultPlace.Dock = DockStyle.Fill;
            maxCurrent.Name = "MaxCurrent";
            maxCurrent.DecimalPlaces = 4;
            maxCurrent.Increment = 0.0125M;
            maxCurrent.Maximum = 409.5M;
            maxCurrent.Value = 1;
            maxCurrent.Dock = DockStyle.Fill;
            Size = new Size(260, 130);
            BorderStyle = BorderStyle.FixedSingle;
            faultType.Items.AddRange(new object[] { "Open", "VBATT", "GND", "Fault 1", "Fault 2" });
            faultPlace.Items.AddRange(new object[] { "ECM", "Both", "Harness" });
            faultType.SelectedIndex = 0;
            faultPlace.SelectedIndex = 0;
            table.Controls.Add(faultType, 0, 0);
            table.Controls.Add(faultPlace, 1, 0);
            table.Controls.Add(NewButton("SetFault", "Set Fault", new EventHandler(SetFault_Click)), 0, 1);
            table.Controls.Add(NewButton("ClearFault", "Clear Fault", new EventHandler(ClearFault_Click)), 1, 1);
            Label label = new Label();
            label.Text = "Max current (A)";
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleLeft;
            table.Controls.Add(label, 0, 2);
            table.Controls.Add(maxCurrent, 1, 2);
            table.Controls.Add(NewButton("SetMaxCurrent", "Set Max Current", new EventHandler(SetMaxCurrent_Click)), 1, 3);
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

        private static Button NewButton(string name, string text, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Dock = DockStyle.Fill;
            button.Click += click;
            return button;
        }

        private void SetFault_Click(object sender, EventArgs e)
        {
            SendToBoards("SetFault," + faultType.Text + "," + faultPlace.Text);
        }

        private void ClearFault_Click(object sender, EventArgs e)
        {
            SendToBoards("ClearFault");
        }

        private void SetMaxCurrent_Click(object sender, EventArgs e)
        {
            Send("Data:Control Board (FMET),SetMaxCurrent," + maxCurrent.Value);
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
