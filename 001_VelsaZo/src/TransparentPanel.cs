/*
 * Draws a panel that lets the controls behind it show through, tinted with BackColor at Alfa
 * opacity.
 */
using System.Windows.Forms;
using System.Drawing;

namespace VelsaZo
{
    public class TransparentPanel : Panel
    {
        #region Properties

        /// <summary>
        /// Used as the alpha channel in OnPaint, so it must stay within 0 to 255 for Color.FromArgb
        /// to accept it; the default 0 paints nothing visible.
        /// </summary>
        private int _alfa;
        public int Alfa
        {
            get { return _alfa; }
            set { _alfa = value; }
        }

        #endregion Properties

        // Constructor
        public TransparentPanel()
            : base()
        {
            // With Opaque set, WinForms skips erasing the background, so only the translucent fill
            // in OnPaint is drawn.
            this.SetStyle(ControlStyles.Opaque, true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00000020; //WS_EX_TRANSPARENT
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            //get graphics from the panel object
            Graphics g = e.Graphics;

            // For transparency
            using (SolidBrush b = new SolidBrush(Color.FromArgb(this.Alfa, this.BackColor)))
            {
                g.FillRectangle(b, this.ClientRectangle);
            }

        }
    }
}
