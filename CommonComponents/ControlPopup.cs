namespace VallaTor
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;

    /// <summary>
    /// Contains static text for the standard right-click control popup menu
    /// </summary>
    public class ControlPopupText
    {
        public const string lockSize = "Lock Size";
        public const string allowResize = "Allow Resizing";
        public const string lockLocation = "Lock Location";
        public const string allowMove = "Allow Moving";
    }

    /// <summary>
    /// This a the standard right-click popup menu that is shared by many internal controls
    /// </summary>
    public class ControlPopup : ContextMenuStrip
    {
        private string _allowResize = ControlPopupText.allowResize;   // text to use for the Resize menu item
        public string _allowMove = ControlPopupText.allowMove;   // text to use for the move menu item

        public event PopupEvent OnPopupEvent; // Raised with the selected menu item as the sender

        /// <summary>
        /// Sets the text of the allow resize menu item
        /// If true then allow the resizing of the control that owns the right click popup menu
        /// </summary>
        public bool AllowComponentResize
        {
            set
            {
                // Items[4] is the resize entry only because the constructor adds items in the
                // order Copy, Paste Special, Delete, Properties, resize, move; reordering those
                // Add calls breaks this cast and index.
                ToolStripMenuItem item = (ToolStripMenuItem)this.Items[4];

                // The text offers the opposite action: when resizing is allowed the item reads
                // "Lock Size", otherwise "Allow Resizing".
                if (value)
                {
                    _allowResize = ControlPopupText.lockSize;
                    item.Text = _allowResize;
                }
                else
                {
                    _allowResize = ControlPopupText.allowResize;
                    item.Text = _allowResize;
                }
            }
        }

        /// <summary>
        /// Sets the text of the allow move menu item
        /// If true then allow the relocation of the control that owns the right click popup menu
        /// </summary>
        public bool AllowComponentMove
        {
            set
            {
                // Items[5] is the move entry, relying on the same add order as the resize item at
                // index 4.
                ToolStripMenuItem item = (ToolStripMenuItem)this.Items[5];

                // When moving is allowed the item offers "Lock Location", otherwise "Allow
                // Moving".
                if (value)
                {
                    _allowMove = ControlPopupText.lockLocation;
                    item.Text = _allowMove;
                }
                else
                {
                    _allowMove = ControlPopupText.allowMove;
                    item.Text = _allowMove;
                }
            }
        }

        /// <summary>
        /// Returns the object that was passed in the constructor
        /// </summary>
        private object _Owner;
        public object Owner
        {
            get
            {
                return _Owner;
            }
        }

        /// <summary>
        /// The constructor for the ControlPopup
        /// </summary>
        /// <param name="Owner">Pass the object that owns the ControlPopup</param>
        public ControlPopup(object Owner)
        {
            // store the object that owns the right click component popup
            this._Owner = Owner;

            // set an event handler to catch the "opening" event
            this.Opening += new CancelEventHandler(ControlPopup_Opening);

            // create the context menu strip
            ToolStripMenuItem item0 = new ToolStripMenuItem("Copy");
            item0.Name = "Copy";

            ToolStripMenuItem item2 = new ToolStripMenuItem("Delete");
            item2.Name = "Delete";

            ToolStripMenuItem item3 = new ToolStripMenuItem("Properties");
            item3.Name = "Properties";

            ToolStripMenuItem item4 = new ToolStripMenuItem("AllowResize");
            item4.Name = "AllowResize";

            // update the text inside the menu item according to the saved text
            item4.Text = _allowResize;

            ToolStripMenuItem item5 = new ToolStripMenuItem("AllowMove");
            item5.Name = "AllowMove";

            // update the text inside the menu item according to the saved text
            item5.Text = _allowMove;

            // Created last but added second, so it sits at index 1 between Copy and Delete.
            ToolStripMenuItem item1 = new ToolStripMenuItem("Paste Special");
            item1.Name = "Paste Special";

            // attach a common event handler
            item0.MouseUp += new MouseEventHandler(Item_MouseUp);
            item2.MouseUp += new MouseEventHandler(Item_MouseUp);
            item3.MouseUp += new MouseEventHandler(Item_MouseUp);
            item4.MouseUp += new MouseEventHandler(Item_MouseUp); // allowsize
            item5.MouseUp += new MouseEventHandler(Item_MouseUp); // allowmove
            item1.MouseUp += new MouseEventHandler(Item_MouseUp);

            // This add order fixes the indexes used above: 0 Copy, 1 Paste Special, 2 Delete, 3
            // Properties, 4 resize, 5 move.
            this.Items.Add(item0);
            this.Items.Add(item1);
            this.Items.Add(item2);
            this.Items.Add(item3);
            this.Items.Add(item4);
            this.Items.Add(item5);
        }

        /// <summary>
        /// Called before the popup menu is displayed to allow the last minute config update of the menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlPopup_Opening(object sender, CancelEventArgs e)
        {
            // The owner passed to the constructor must implement IControlPopup, or this cast
            // throws each time the menu opens.
            IControlPopup owner = (IControlPopup)_Owner;
            // Setting both properties here refreshes the lock texts from the owner's current state
            // just before the menu shows.
            AllowComponentMove = owner.AllowMoveUpdate;
            AllowComponentResize = owner.AllowResizeUpdate;

            ToolStripMenuItem pasteSpecialItem;
            // Index 1 is Paste Special, because it is added second even though it is created last.
            pasteSpecialItem = (ToolStripMenuItem)this.Items[1];

            // determine if there is an object in the clipboard
            try
            {
                // Paste Special is enabled only while userResources.pasteObject is set and reading
                // the clipboard does not throw.
                if (userResources.pasteObject != null)
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    // The result is not used; this read only has to complete without an exception,
                    // since any failure falls to the catch and disables the item.
                    MyUserControl i = ((MyUserControl)iData.GetData("Serializable"));
                    pasteSpecialItem.Enabled = true;   // enable the paste special menu
                }
                else
                    pasteSpecialItem.Enabled = false;
            }
            catch
            {
                // Any clipboard or cast failure leaves Paste Special disabled rather than stopping
                // the menu from opening.
                pasteSpecialItem.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the eventing for all of the control popup menu items
        /// </summary>
        /// <param name="sender">The item that is being selected to take the action indicated in the item</param>
        /// <param name="e">Standard mouse event parameters</param>
        private void Item_MouseUp(Object sender, MouseEventArgs e)
        {
            // This throws if no handler is attached to OnPopupEvent, so the owner must subscribe
            // before the menu is used.
            OnPopupEvent(sender, e);
        }
    }
}
