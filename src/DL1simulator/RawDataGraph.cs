/*
 * Plots two arrays of dB levels as polylines across the panel: setData stores them and
 * invalidates, then OnPaint draws channel 1 blue and channel 2 red.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// Draws the two channels of the last raw measurement as lines, channel 1 blue and channel 2
    /// red, over the sample index; the level axis runs from -200 dB (bottom) to 0 dB (top).
    /// </summary>
    public class RawDataGraph : Panel
    {
        private const float MIN_DB = -200f;
        private const float MAX_DB = 0f;

        internal float[] ch1 = null;
        internal float[] ch2 = null;

        public RawDataGraph()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public void setData(float[] ch1, float[] ch2)
        {
            this.ch1 = ch1;
            this.ch2 = ch2;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            drawChannel(e.Graphics, ch1, Pens.Blue);
            drawChannel(e.Graphics, ch2, Pens.Red);
        }

        private void drawChannel(Graphics g, float[] values, Pen pen)
        {
            // A channel is skipped when it is null, has fewer than two values, or the client area
            // is under 2 pixels either way, since a line needs two points and the scale divides by
            // Length - 1.
            if (values == null || values.Length < 2 || ClientSize.Width < 2 || ClientSize.Height < 2)
                return;

            PointF[] points = new PointF[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                float fValue = values[i];
                if (fValue < MIN_DB) fValue = MIN_DB;
                if (fValue > MAX_DB) fValue = MAX_DB;
                // Each value is clamped to -200..0 dB first; with 5 values, width 101 and height
                // 201, index 2 at -50 dB lands at (50, 50).
                points[i] = new PointF(i * (ClientSize.Width - 1) / (float)(values.Length - 1),
                    (MAX_DB - fValue) * (ClientSize.Height - 1) / (MAX_DB - MIN_DB));
            }
            g.DrawLines(pen, points);
        }
    }
}
