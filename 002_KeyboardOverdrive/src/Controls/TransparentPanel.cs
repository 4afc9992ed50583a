/*
 * A panel that paints itself as one fill of its BackColor using Alfa as the alpha, so whatever
 * lies behind it shows through. The Opaque style stops the usual background erase, so OnPaint
 * alone draws it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardOverdrive.Controls
{
    public class TransparentPanel : Panel
    {
        int _alfa;

        public int Alfa
        {
            get { return _alfa; }
            set { _alfa = value; }
        }

        public TransparentPanel()
            : base()
        {
            this.SetStyle(ControlStyles.Opaque, true);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle = cp.ExStyle | 0x00000020; // WS_EX_TRANSPARENT
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Alfa must be between 0 and 255 or FromArgb throws; 0 draws nothing visible and 255
            // gives a solid fill.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(Alfa, BackColor)))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
        }
    }
}
