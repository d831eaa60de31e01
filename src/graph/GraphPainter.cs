/*
 * Draws live and file-loaded curves for Zr, Ph, Bt and Gt into one off-screen bitmap that a
 * PictureBox shows, along with a frequency grid, a result band and an optional boundary box. Each
 * kind of curve has a live Graph and a file Graph that share one Projection, so both scale
 * together on Y. The X window lives in static Projection fields shared by every Projection. Most
 * setters end in paintAll, which redraws the whole bitmap on the form's UI thread and invalidates
 * the PictureBox. resize rebuilds the bitmap and hands the new Graphics to every Graph before it
 * repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Print;

namespace GALTAVEX.graph
{
    public class GraphPainter : PrintPane
    {
        /// <summary>
        /// Drawing surface for bitmapEcho; every paint in this class goes through it, and resize
        /// replaces both together.
        /// </summary>
        private Graphics graphicsEcho;
        private PictureBox pictureBox1;
        private Bitmap bitmapEcho;

        /// <summary>
        /// Live curves, fed one point each per onReceivedMeasurment call; graphZ also supplies the
        /// index used for mouse selection.
        /// </summary>
        private Graph graphZ;
        private Graph graphPh;
        private Graph graphBt;
        private Graph graphGt;

        /// <summary>
        /// Curves loaded from a file; the constructor gives each one the matching live curve's
        /// Projection, so live and file data share one Y scale.
        /// </summary>
        private Graph graphZ_file;
        private Graph graphPh_file;
        private Graph graphBt_file;
        private Graph graphGt_file;

        //Color
        private Color graphBackgroundColor1 = Color.FromArgb(0, 5, 2);
        private Color graphBackgroundColor2 = Color.FromArgb(6, 16, 4);
        private Color colorFontGrid = Color.Black;
        private Color colorGridBackground = Color.FromArgb(170, 170, 170);
        private Color colorGridDash = Color.FromArgb(224, 187, 0);

        private SolidBrush bandwidthBrush = new SolidBrush(Color.FromArgb(170, 34, 34, 34));
        /// <summary>
        /// Translucent fill (alpha 51) for the band between fBandStartFreq and fBandEndFreq; it is
        /// drawn over the background and under the grid and curves.
        /// </summary>
        private SolidBrush bandwidthBrush2 = new SolidBrush(Color.FromArgb(51, 224, 187, 0));
        /// <summary>
        /// White pen shared by the resonance line and the boundary box.
        /// </summary>
        private Pen resFreqPen = new Pen(Color.FromArgb(255, 255, 255), 1);

        /// <summary>
        /// Height in pixels of the strip under the plot that holds the kHz labels; Height excludes
        /// this strip.
        /// </summary>
        private int scalePixelHeight = 20;

        private ETT985Form form;

        //Result
        bool bPaintBoundary = false;
        /// <summary>
        /// Zero means there is no result: paintResult then draws nothing, and clear resets the
        /// value to zero.
        /// </summary>
        float fResFreq = 0;
        float fBandStartFreq;
        float fBandEndFreq;
        /// <summary>
        /// Boundary box limits, set by setBoundary: fMin..fMax on the frequency axis and Zmin..Zmax
        /// in graphZ's Y scale.
        /// </summary>
        float fMin = 0;
        float fMax = 0;
        int Qmax = 0;
        int Zmin;
        int Zmax;

        /// <summary>
        /// Scales the label strip to the form, then sizes the plot and the static X projection
        /// before any curve is created, builds the curves and attaches the mouse handlers.
        /// </summary>
        public GraphPainter(PictureBox pictureBox, ETT985Form form)
        {
            this.form = form;
            pictureBox1 = pictureBox;
            SizeF formScale = form.CurrentAutoScaleDimensions;
            // Example: an auto-scale width of 144 gives 1.2, so the 20 px strip becomes 24 px; at
            // 120 it stays 20.
            float fScaleX = formScale.Width / 120f;
            scalePixelHeight = (int)(scalePixelHeight * fScaleX);

            Width = pictureBox1.Width;
            // The plot area ends above the label strip, while the bitmap keeps the full PictureBox
            // height.
            Height =  pictureBox1.Height - scalePixelHeight;

            bitmapEcho = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            graphicsEcho = Graphics.FromImage(bitmapEcho);
            pictureBox1.Image = bitmapEcho;


            Projection.setSize(Width, Height);

            graphZ = new Graph(graphicsEcho, Color.FromArgb(224, 187, 0), "Zr", "[Ohm]", true, false, 100);
            graphPh = new Graph(graphicsEcho, Color.Red, "Ph", "[deg]", false, false, 15);
            graphBt = new Graph(graphicsEcho, Color.FromArgb(0, 51, 222), "Bt", "[mS]", false, false, 0.2f);
            graphGt = new Graph(graphicsEcho, Color.FromArgb(38, 127, 0), "Gt", "[mS]", true, false, 0.2f);
            // Resets the ranges of the four live curves; the next lines give their projections to
            // the file curves as well.
            clearRange();

            graphZ_file = new Graph(graphicsEcho, Color.FromArgb(224, 187, 0), "Zr", "[Ohm]", true, true, 100);
            graphZ_file.projection = graphZ.projection;
            graphPh_file = new Graph(graphicsEcho, Color.Red, "Ph", "[deg]", false, true, 15);
            graphPh_file.projection = graphPh.projection;
            graphBt_file = new Graph(graphicsEcho, Color.FromArgb(0, 51, 222), "Bt", "[mS]", false, true, 0.2f);
            graphBt_file.projection = graphBt.projection;
            graphGt_file = new Graph(graphicsEcho, Color.FromArgb(38, 127, 0), "Gt", "[mS]", true, true, 0.2f);
            graphGt_file.projection = graphGt.projection;

            // Initial X window is 10 to 60, which paintGrid turns into lines at 20, 30, 40 and 50.
            Projection.setShownRangeX(10, 60);

            pictureBox.MouseMove += new MouseEventHandler(graph_MouseMove);
            pictureBox.MouseLeave += new EventHandler(graph_MouseLeave);
        }

        public void resize()
        {
            // A zero-sized PictureBox, such as one on a minimized form, would make new Bitmap
            // throw, so nothing changes until it has a size again.
            if (pictureBox1.Width == 0 || pictureBox1.Height == 0)
                return;

            SizeF formScale = form.CurrentAutoScaleDimensions;
            float fScaleX = formScale.Width / 120f;
            // Scaled from the strip's 20 px at 120 DPI, not from the value already scaled.
            scalePixelHeight = (int)(20 * fScaleX);

            Width = pictureBox1.Width;
            Height = pictureBox1.Height - scalePixelHeight;

            Bitmap oldBitmap = bitmapEcho;
            Graphics oldGraphics = graphicsEcho;
            bitmapEcho = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            graphicsEcho = Graphics.FromImage(bitmapEcho);
            pictureBox1.Image = bitmapEcho;

            // Each Graph holds its own reference to the drawing surface. All eight must get the
            // new one before paintAll, or they would keep drawing into the old bitmap.
            graphZ.updateGraphics(graphicsEcho);
            graphZ_file.updateGraphics(graphicsEcho);

            graphPh.updateGraphics(graphicsEcho);
            graphPh_file.updateGraphics(graphicsEcho);

            graphBt.updateGraphics(graphicsEcho);
            graphBt_file.updateGraphics(graphicsEcho);

            graphGt.updateGraphics(graphicsEcho);
            graphGt_file.updateGraphics(graphicsEcho);

            Projection.setSize(Width, Height);

            // Only the four live projections are refreshed, because the file curves share these
            // same objects. This recomputes each Y coefficient for the new pixel height.
            graphZ.projection.autoScrolUpdate();
            graphPh.projection.autoScrolUpdate();
            graphBt.projection.autoScrolUpdate();
            graphGt.projection.autoScrolUpdate();

            paintAll(graphicsEcho);
            // Freed after the paints already queued with them have run.
            form.BeginInvoke((MethodInvoker)(() => { oldGraphics.Dispose(); oldBitmap.Dispose(); }));
        }

        /// <summary>
        /// Turns the boundary box on or off and repaints; addMeasurmentsFromFile and
        /// graphFromFileRemoved also set this flag.
        /// </summary>
        public void useBoundary(Boolean bOn)
        {
            bPaintBoundary = bOn;
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Index 1 to 4 selects Zr, Ph, Bt or Gt, and the live and file curve of that kind change
        /// together. Any other index changes nothing but still repaints.
        /// </summary>
        public void setGraphVisible(int nGraphIndex, Boolean bShown)
        {
            if (nGraphIndex == 1)
            {
                graphZ.setVisible(bShown);
                graphZ_file.setVisible(bShown);
            }
            else if (nGraphIndex == 2)
            {
                graphPh.setVisible(bShown);
                graphPh_file.setVisible(bShown);
            }
            else if (nGraphIndex == 3)
            {
                graphBt.setVisible(bShown);
                graphBt_file.setVisible(bShown);
            }
            else if (nGraphIndex == 4)
            {
                graphGt.setVisible(bShown);
                graphGt_file.setVisible(bShown);
            }

            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Finds the point nearest the cursor on the live Zr curve and selects that same index on
        /// all four live curves. The indices match because onReceivedMeasurment adds one point to
        /// each curve per call. File curves get no selection.
        /// </summary>
        private void graph_MouseMove(object sender, MouseEventArgs e)
        {
            int nPointIndex = graphZ.getNearestPointIndex(e.X);
            graphZ.setSelectedPoint(nPointIndex);
            graphZ.printPointInfo(nPointIndex, form.labelPointInfo1);
            graphPh.setSelectedPoint(nPointIndex);
            graphPh.printPointInfo(nPointIndex, form.labelPointInfo2);
            graphBt.setSelectedPoint(nPointIndex);
            graphBt.printPointInfo(nPointIndex, form.labelPointInfo3);
            graphGt.setSelectedPoint(nPointIndex);
            graphGt.printPointInfo(nPointIndex, form.labelPointInfo4);
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Index -1 clears the selection and the four info labels.
        /// </summary>
        private void graph_MouseLeave(object sender, EventArgs e)
        {
            graphZ.setSelectedPoint(-1);
            graphZ.printPointInfo(-1, form.labelPointInfo1);
            graphPh.setSelectedPoint(-1);
            graphPh.printPointInfo(-1, form.labelPointInfo2);
            graphBt.setSelectedPoint(-1);
            graphBt.printPointInfo(-1, form.labelPointInfo3);
            graphGt.setSelectedPoint(-1);
            graphGt.printPointInfo(-1, form.labelPointInfo4);
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Changes the X window of every curve at once, since it is static in Projection.
        /// </summary>
        public void setShownRangeX(float fXstart, float fXend)
        {
            Projection.setShownRangeX(fXstart, fXend);
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Replaces any loaded file curves: old points are removed, the boundary flag is set, then
        /// point i of each array is added at x = FreqMem[i] / 10. Every data array must be at least
        /// as long as FreqMem. Example: FreqMem[i] = 255 plots at x = 25.5.
        /// </summary>
        public void addMeasurmentsFromFile(TransducerMeasurments transducerMeasurments)
        {
            graphFromFileRemoved();
            graphFromFileShown();
            for (int i = 0; i < transducerMeasurments.FreqMem.Length; i++)
            {
                graphZ_file.addPoint(new PointF(transducerMeasurments.FreqMem[i] / 10f, (float)transducerMeasurments.ZrMem[i]));
                graphPh_file.addPoint(new PointF(transducerMeasurments.FreqMem[i] / 10f, (float)transducerMeasurments.PhaseMem[i]));
                graphBt_file.addPoint(new PointF(transducerMeasurments.FreqMem[i] / 10f, (float)transducerMeasurments.BtMem[i]));
                graphGt_file.addPoint(new PointF(transducerMeasurments.FreqMem[i] / 10f, (float)transducerMeasurments.GtMem[i]));
            }
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Adds one measurement to all four live curves at the same x, and repaints the whole
        /// bitmap for each point.
        /// </summary>
        public void onReceivedMeasurment(float x, float Zr, float Ph, float Bt, float Gt)
        {
            graphZ.addPoint(new PointF(x, Zr));
            graphPh.addPoint(new PointF(x, Ph));
            graphBt.addPoint(new PointF(x, Bt));
            graphGt.addPoint(new PointF(x, Gt));
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Runs the drawing on the form's UI thread through Invoke, which blocks the caller until
        /// drawing ends. Background, band and grid come first, then each live curve followed by its
        /// file curve. Invalidate makes the PictureBox show the updated bitmap.
        /// </summary>
        public void paintAll(Graphics g)
        {
            form.Invoke((MethodInvoker)(() =>
            {
                paintGraphCommon(g);
                graphZ.paintLines(g);
                graphZ_file.paintLines(g);
                graphPh.paintLines(g);
                graphPh_file.paintLines(g);
                graphBt.paintLines(g);
                graphBt_file.paintLines(g);
                graphGt.paintLines(g);
                graphGt_file.paintLines(g);
                pictureBox1.Invalidate();
            }));
        }

        /// <summary>
        /// Draws the same grid and curves as paintAll but without the background fills, then a
        /// results table starting 20 px below Height, one row every 20 px.
        /// </summary>
        public override void paintAllNotBackground(Graphics g)
        {
            form.Invoke((MethodInvoker)(() =>
            {
                paintGrid(g);
                graphZ.paintLines(g);
                graphZ_file.paintLines(g);
                graphPh.paintLines(g);
                graphPh_file.paintLines(g);
                graphBt.paintLines(g);
                graphBt_file.paintLines(g);
                graphGt.paintLines(g);
                graphGt_file.paintLines(g);
                Font drawFont = new Font("Times New Roman", 10);
                Font drawFont1 = new Font("Times New Roman", 10, FontStyle.Bold);
                SolidBrush drawOk;
                SolidBrush drawBrush = new SolidBrush(colorFontGrid);
                SolidBrush drawBrushOk = new SolidBrush(Color.Green);
                SolidBrush drawBrushFail = new SolidBrush(Color.Red);

                // The results array is read by fixed positions: 0..2 and 76..77 for the header,
                // then groups of four per row; it must hold at least 78 entries.
                string[] strResultsboard = TransducerTest.getTransducerTesetObject().getTransducerTestResultsStrings();
                g.DrawString(strResultsboard[0], drawFont1, drawBrush, 10, Height + 20);
                g.DrawString(strResultsboard[1], drawFont1, drawBrush, 190, Height + 20);
                g.DrawString(strResultsboard[2], drawFont1, drawBrush, 270, Height + 20);
                g.DrawString("GALTAVEX ID: " + strResultsboard[76], drawFont1, drawBrush, 330, Height + 20);
                g.DrawString(strResultsboard[77], drawFont1, drawBrush, 450, Height + 20);
                // Row i uses entries 4i..4i+3; with 78 entries the loop ends at i=18, so entries
                // 76 and 77 are never read as a row.
                for (int i = 1; i < strResultsboard.Length/4; i++)
                {
                    // Rows 1 and 2 are pass/fail rows: green when their second column starts with
                    // "OK", red otherwise. All other rows use the grid font color.
                    if(i==1 || i==2)
                    {
                        if (strResultsboard[4 * i + 1].StartsWith("OK"))
                        {
                            drawOk = drawBrushOk;
                        }
                        else
                        {
                            drawOk = drawBrushFail;
                        }
                    } else
                    {
                        drawOk = drawBrush;
                    }

                    // Four columns at x = 10, 190, 270 and 330; row 1 lands at Height + 40.
                    g.DrawString(strResultsboard[4 * i], drawFont, drawOk, 10, Height + 20 + i * 20);
                    g.DrawString(strResultsboard[4 * i + 1], drawFont, drawOk, 190, Height + 20 + i * 20);
                    g.DrawString(strResultsboard[4 * i + 2], drawFont, drawOk, 270, Height + 20 + i * 20);
                    g.DrawString(strResultsboard[4 * i + 3], drawFont, drawOk, 330, Height + 20 + i * 20);

                }

            }));
        }

        /// <summary>
        /// Fills the plot with a vertical gradient and the label strip with grey, then draws the
        /// boundary, the result band and line, and the grid on top of them. The caller draws the
        /// curves afterwards.
        /// </summary>
        private void paintGraphCommon(Graphics g)
        {
            LinearGradientBrush background = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), graphBackgroundColor1, graphBackgroundColor2, LinearGradientMode.Vertical);
            g.FillRectangle(background, 0, 0, Width, Height);
            SolidBrush bottomTextBackground = new SolidBrush(colorGridBackground);
            g.FillRectangle(bottomTextBackground, 0, Height, Width, scalePixelHeight);
            paintBoundary(g);
            paintResult(g, bandwidthBrush);
            paintGrid(g);
        }

        /// <summary>
        /// Draws dashed vertical lines at multiples of the grid step strictly inside the X window.
        /// Example: window 10..60 with step 10 gives count (int)(50/10)-1 = 4 and first line
        /// ((int)(10/10)+1)*10 = 20, so lines at 20, 30, 40 and 50.
        /// </summary>
        private void paintGrid(Graphics g)
        {
            float[] dashPatern = { 2, 6 };

            Pen pen = new Pen(colorGridDash, 1);
            pen.DashPattern = dashPatern;

            //Paint Vertical
            int nX;
            Font drawFont = new Font("Times New Roman", 10);
            SolidBrush drawBrush = new SolidBrush(colorFontGrid);
            float fGridStepX = Projection.getGridStep_X_direction();
            int gridPointsCountX = (int)(Projection.fShownDif_X / fGridStepX) - 1;
            float fFirstPointX = ((int)(Projection.fShownX_start / fGridStepX) + 1) * fGridStepX;
            for (int i = 0; i < gridPointsCountX; i++)
            {
                nX = Projection.convertXtoScreen(fFirstPointX + i * fGridStepX);
                g.DrawLine(pen, nX, 0, Projection.convertXtoScreen(fFirstPointX + i * fGridStepX), Height);
                // Each label starts 10 px left of its line, at y = Height, inside the label strip.
                g.DrawString((fFirstPointX + i * fGridStepX).ToString() + "[kHz]", drawFont, drawBrush, nX - 10, Height);
            }
        }

        /// <summary>
        /// Draws nothing until setResult gives a non-zero frequency. Otherwise it draws the band
        /// fill first and then the white resonance line over it.
        /// </summary>
        public void paintResult(Graphics g, Brush bandwidthBrush)
        {
            if (fResFreq == 0)
                return;

            int x1;
            x1 = Projection.convertXtoScreen(fResFreq);

            paintBandwidth(g, fResFreq);

            g.DrawLine(resFreqPen, x1, 0, x1, Height);
        }

        /// <summary>
        /// Draws a rectangle over fMin..fMax and Zmin..Zmax. The fifth point repeats the first so
        /// that DrawLines closes the shape. Y uses graphZ's projection, so the box follows the Zr
        /// scale.
        /// </summary>
        private void paintBoundary(Graphics g)
        {
            if (bPaintBoundary)
            {
                //Paint Boundary
                int x1 = Projection.convertXtoScreen(fMin);
                int x2 = Projection.convertXtoScreen(fMax);
                int y1 = graphZ.projection.convertYtoScreenPoint(Zmin);
                int y2 = graphZ.projection.convertYtoScreenPoint(Zmax);

                Point[] points = new Point[5];
                points[0] = new Point(x1, y1);
                points[1] = new Point(x1, y2);
                points[2] = new Point(x2, y2);
                points[3] = new Point(x2, y1);
                points[4] = new Point(x1, y1);

                g.DrawLines(resFreqPen, points);
            }
        }

        private void paintBandwidth(Graphics g, float fRes)
        {
            // Both band edges use the shared X scale; the fill spans x2 - x1 pixels over the full
            // plot height.
            int x1 = Projection.convertXtoScreen(fBandStartFreq);
            int x2 = Projection.convertXtoScreen(fBandEndFreq);
            g.FillRectangle(bandwidthBrush2, x1, 0, x2 - x1, Height);
        }

        /// <summary>
        /// Stores the resonance frequency and band edges and repaints; a zero frequency hides them.
        /// </summary>
        public void setResult(float fResFreq, float fBandStartFreq, float fBandEndFreq)
        {
            this.fResFreq = fResFreq;
            this.fBandStartFreq = fBandStartFreq;
            this.fBandEndFreq = fBandEndFreq;
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Stores the boundary limits and repaints; the box shows only while bPaintBoundary is set.
        /// </summary>
        public void setBoundary(float fMin, float fMax, int Qmax, int Zmin, int Zmax)
        {
            this.fMin = fMin;
            this.fMax = fMax;
            this.Qmax = Qmax;
            this.Zmin = Zmin;
            this.Zmax = Zmax;
            paintAll(graphicsEcho);
        }

        /// <summary>
        /// Empties only the live curves and the result; file curves and the boundary box stay.
        /// There is no repaint here, so the change shows on the next paintAll.
        /// </summary>
        public void clear()
        {
            graphZ.clear();
            graphPh.clear();
            graphBt.clear();
            graphGt.clear();
            fResFreq = 0;
            fBandStartFreq = 0;
            fBandEndFreq = 0;
        }

        /// <summary>
        /// Resets the ranges of the four live curves, without repainting.
        /// </summary>
        public void clearRange()
        {
            graphZ.clearRange();
            graphPh.clearRange();
            graphBt.clearRange();
            graphGt.clearRange();
        }

        /// <summary>
        /// Clears the file curves and hides the boundary box, without repainting.
        /// </summary>
        public void graphFromFileRemoved()
        {
            bPaintBoundary = false;
            graphZ_file.graphFromFileRemoved();
            graphPh_file.graphFromFileRemoved();
            graphBt_file.graphFromFileRemoved();
            graphGt_file.graphFromFileRemoved();
        }

        /// <summary>
        /// Only re-enables the boundary box; addMeasurmentsFromFile adds the points and repaints
        /// afterwards.
        /// </summary>
        public void graphFromFileShown()
        {
            bPaintBoundary = true;
        }
    }
}
