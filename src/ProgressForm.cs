/*
 * Window holding the single Progress bar built by InitializeComponent; disposing it also releases
 * the designer components container when that is non-null.
 */
using System.Windows.Forms;

namespace ZaldeRix
{
    public partial class ProgressForm : Form
    {
        /// <summary>
        /// Constractor(good morning)
        /// </summary>
        public ProgressForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
