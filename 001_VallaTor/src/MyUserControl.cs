using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// The common base of the controls placed on a layout.
    /// </summary>
    public class MyUserControl : UserControl
    {
        /// <summary>
        /// True once the control is being disposed.
        /// </summary>
        public bool MyDisposing { get; private set; }

        protected override void Dispose(bool disposing)
        {
            MyDisposing = true;
            base.Dispose(disposing);
        }
    }
}
