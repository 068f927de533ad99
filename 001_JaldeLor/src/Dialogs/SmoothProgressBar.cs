using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeLor
{
    /// <summary>
    /// Progress bar drawn as one continuous block (no segments), used by RunningDialog. Value is
    /// kept within Minimum..Maximum; the filled part is (Value - Minimum) / (Maximum - Minimum) of
    /// the inner width.
    /// </summary>
    public class SmoothProgressBar : Control
    {
        private int minimum = 0;
        private int maximum = 100;
        private int value = 0;
        private Color progressBarColor = SystemColors.Highlight;

        public SmoothProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.Size = new Size(100, 20);
        }

        /// <summary>
        /// Lower bound. A minimum above Maximum moves Maximum up with it.
        /// </summary>
        [DefaultValue(0)]
        public int Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                if (maximum < minimum) maximum = minimum;
                if (this.value < minimum) this.value = minimum;
                Invalidate();
            }
        }

        /// <summary>
        /// Upper bound. A maximum below Minimum moves Minimum down with it.
        /// </summary>
        [DefaultValue(100)]
        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (minimum > maximum) minimum = maximum;
                if (this.value > maximum) this.value = maximum;
                Invalidate();
            }
        }

        /// <summary>
        /// Current position; values outside Minimum..Maximum are clamped.
        /// </summary>
        [DefaultValue(0)]
        public int Value
        {
            get { return value; }
            set
            {
                int newValue = Math.Max(minimum, Math.Min(maximum, value));
                if (newValue != this.value)
                {
                    this.value = newValue;
                    Invalidate();
                    // The dialogs that use it run their jobs on the UI thread, so the bar is
                    // repainted at once rather than when the message loop gets to it.
                    Update();
                }
            }
        }

        public Color ProgressBarColor
        {
            get { return progressBarColor; }
            set
            {
                progressBarColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = this.ClientRectangle;
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            using (SolidBrush background = new SolidBrush(this.BackColor))
            {
                g.FillRectangle(background, bounds);
            }

            int range = maximum - minimum;
            int innerWidth = bounds.Width - 2;
            int filledWidth = range > 0 ? (int)((long)(value - minimum) * innerWidth / range) : 0;
            if (filledWidth > 0)
            {
                using (SolidBrush bar = new SolidBrush(progressBarColor))
                {
                    g.FillRectangle(bar, bounds.X + 1, bounds.Y + 1, filledWidth, bounds.Height - 2);
                }
            }

            ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenOuter);
        }
    }
}
