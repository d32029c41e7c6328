/*
 * Shows interlock dependency records in a grid dialog; setting Listing rebinds the grid to the
 * supplied list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace VallaTor
{
    public partial class frmInterlockDependent : Form
    {
        public frmInterlockDependent()
        {
            InitializeComponent();
        }

        List<HardwareDataInterlocks> _listing = new List<HardwareDataInterlocks>();
        public List<HardwareDataInterlocks> Listing
        {
            get
            {
                return _listing;
            }
            set
            {
                this.dataGridView1.DataSource = value;
                _listing = value;
            }
        }
    }
}
