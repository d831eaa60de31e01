/*
 * Pre-renders dashed horizontal grid lines with value labels into a bitmap once, in init, from one
 * Projection's current Y range. paintOnGraphics then copies that bitmap onto another surface. init
 * must run before paintOnGraphics, and the grid shows a new Y range only after init is called
 * again.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GALTAVEX.graph
{
    /// <summary>
    /// Pairs a label with the value it marks.
    /// </summary>
    public class GridPoint
    {
        public string strPointText;
        public float fValue;

        public GridPoint()
        {

        }

        public GridPoint(string strPointText, float fValue)
        {
            this.strPointText = strPointText;
            this.fValue = fValue;
        }

    }


    public class GridHorizontalPainter
    {
        private Bitmap bitmapGrid;
        private Graphics graphicsGrid;

        private Color colorGridBackground = Color.Black;
        private Color graphBackgroundColor1 = Color.FromArgb(40, 53, 40);
        private Color graphBackgroundColor2 = Color.FromArgb(119, 158, 120);
        private Color colorGridDash;
        float[] dashPatern = { 2, 6 };
        private Pen pen;
        private Font drawFont = new Font("Times New Roman", 10);
        private SolidBrush drawBrush;
        private int Width;
        private int Height;
        private int scalePixelHeight;
        private Projection projection;


        public GridHorizontalPainter()
        {
        }

        public void init(int width, int height, int scalePixelHeight, Projection projection, Color colorGridDash)
        {
            this.Width = width;
            this.Height = height;
            this.scalePixelHeight = scalePixelHeight;
            this.projection = projection;
            this.colorGridDash = colorGridDash;
            drawBrush = new SolidBrush(colorGridDash);
            pen = new Pen(colorGridDash, 1);
            pen.DashPattern = dashPatern;

            // The bitmap covers the plot plus the label strip below it.
            bitmapGrid = new Bitmap(width, height + scalePixelHeight);
            graphicsGrid = Graphics.FromImage(bitmapGrid);
            paintGrid();
        }

        public void paintOnGraphics(Graphics g)
        {
            g.DrawImage(bitmapGrid, 0, 0);
        }

        private void paintGrid()
        {

        LinearGradientBrush background = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), graphBackgroundColor1, graphBackgroundColor2, LinearGradientMode.Vertical);

            int nY;
            float fGridStepY = projection.getGridStep_Y_direction();
            // Example: shown range 10..110 with step 20 gives count (int)(100/20)+1 = 6 and first
            // line ((int)(10/20)+1)*20 = 20, so lines at 20 through 120. Values above the range
            // map to negative y and fall outside the bitmap.
            int gridPointsCountY = (int)(projection.fShownDif_Y / fGridStepY) + 1;
            float fFirstPointY = ((int)(projection.fShownMinY / fGridStepY) + 1f) * fGridStepY;

            float fValue;
            for (int i = 0; i < gridPointsCountY; i++)
            {
                fValue = fFirstPointY + i * fGridStepY;
                nY = projection.convertYtoScreenPoint(fValue);
                graphicsGrid.DrawLine(pen, 0, nY, Width, nY);
                // Each label is drawn at the left edge, starting on its line.
                graphicsGrid.DrawString(fValue.ToString(), drawFont, drawBrush, 0, nY);
            }
        }

    }


}
