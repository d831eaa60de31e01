/*
 * Keeps one curve of up to 2000 points and draws it on a Graphics surface through its Projection.
 * addPoint stores each raw point, a Butterworth-filtered copy in a parallel array, and the running
 * Y minimum and maximum, and asks the projection to rescale whenever the range grows. paintLines
 * converts either the raw or the filtered points to pixels and draws them as a line for live data,
 * or as short marks for data from a file. A lock shared by addPoint and paintLines keeps a paint
 * from reading the arrays while a point is being added. clear and graphFromFileRemoved only rewind
 * the count, so old array contents stay but are not read.
 */
using System;
using System.Drawing;
using MellaBex;
using System.Windows.Forms;


namespace GALTAVEX.graph
{
    public class Graph
    {
        private readonly object LockObject = new Object();
        private const int MAX_GRAPH_POINTS = 2000;
        /// <summary>
        /// Fixed capacity: addPoint ignores points once 2000 are stored, until a clear.
        /// </summary>
        private System.Drawing.PointF[] points = new PointF[MAX_GRAPH_POINTS];
        /// <summary>
        /// Filled in step with points, at the same index, with the same X and a filtered Y.
        /// </summary>
        public  System.Drawing.PointF[] pointsFiltered = new PointF[MAX_GRAPH_POINTS];
        private System.Drawing.Point[] pointsPixel;

        private int nCurrentPointIndex = 0;
        private System.Drawing.PointF previousPoint;
        private Color colorGraphLine;
        private Color colorFontGrid = Color.FromArgb(0, 0, 0);

        private float fReceivedMin_Y;
        private float fReceivedMax_Y;

        private GridHorizontalPainter gridHorizontalPainter = new GridHorizontalPainter();

        public Projection projection;

        /// <summary>
        /// -1 means no selection. Any other value must be below the current count, because
        /// paintLines indexes the pixel array with it.
        /// </summary>
        private int nSelectedIndex = -1;
        private Graphics graphicsEcho;
        private Pen pen;
        private SolidBrush drawBrush;
        private string strName;
        private string unit;

        private bool bFirstPoint = true;

        private MellaBex.ButterworthFilter butterworthFilter = new MellaBex.ButterworthFilter();
        private MellaBex.SimpleFilter simpleFilter;
        private bool bFilterData = false;

        private bool bVisible = true;
        private bool bFromFile = true;

        public Graph(Graphics graphicsEcho,
                   Color colorGraphLine, 
                   string strName, string unit, 
                   bool defaultVisible, 
                   bool bFromFile,
                   float minimumYdif)
        {
            projection = new Projection(minimumYdif);
            this.bFromFile = bFromFile;
            this.graphicsEcho = graphicsEcho;
            this.colorGraphLine = colorGraphLine;
            this.strName = strName;
            this.unit = unit;

            pen = new Pen(colorGraphLine, 2);
            drawBrush = new SolidBrush(colorGraphLine);
            bVisible = defaultVisible;
        }

        public void clear()
        {
            pointsPixel = null;
            bFirstPoint = true;
            nSelectedIndex = -1;
            nCurrentPointIndex = 0;
            projection.clearRange();
            // A fresh filter object; resetting bFirstPoint makes the next addPoint reseed the
            // Butterworth filter and the Y range.
            simpleFilter = new MellaBex.SimpleFilter();
        }

        public void graphFromFileRemoved()
        {
            // Remove traces of previously recorded data, so the user isn't confused about the recordings.
            projection.graphFromFileRemoved();
            pointsPixel = null;
            bFirstPoint = true;
            nSelectedIndex = -1;
            nCurrentPointIndex = 0;
            simpleFilter = new MellaBex.SimpleFilter();
        }

        public void updateGraphics(Graphics graphicsEcho)
        {
            this.graphicsEcho = graphicsEcho;
        }

        public void useFilter(bool bFilterOn)
        {
            bFilterData = bFilterOn;
        }

        public void addPoint(PointF newPoint)
        {
            // Checked before taking the lock, so points beyond capacity are dropped silently.
            if (nCurrentPointIndex >= MAX_GRAPH_POINTS)
                return;

            lock (LockObject)
            {
                points[nCurrentPointIndex] = newPoint;

                if (bFirstPoint)
                {
                    if (bFromFile)
                        projection.checkAutoScrolFromFile(newPoint.Y);
                    else
                        projection.checkAutoscrolFromMeasurment(newPoint.Y);

                    bFirstPoint = false;
                    fReceivedMin_Y = newPoint.Y;
                    fReceivedMax_Y = newPoint.Y;
                    previousPoint = newPoint;
                    // Seeded with the first value, then fed that value ten more times before its
                    // first output is stored.
                    butterworthFilter.InitButterworth_1(500, 0.0002, 4, newPoint.Y);
                    for (int n = 0; n < 10; n++)
                        butterworthFilter.filterData(points[nCurrentPointIndex].Y);

                    pointsFiltered[nCurrentPointIndex].Y = (float)butterworthFilter.filterData(points[nCurrentPointIndex].Y);
                    pointsFiltered[nCurrentPointIndex].X = points[nCurrentPointIndex].X;

                    nCurrentPointIndex++;
                    return;
                }

                pointsFiltered[nCurrentPointIndex].Y = (float)butterworthFilter.filterData(points[nCurrentPointIndex].Y);
                pointsFiltered[nCurrentPointIndex].X = points[nCurrentPointIndex].X;

                // A single value cannot be both below the minimum and above the maximum, so at
                // most one branch runs. The projection is consulted only when the range widens.
                if (fReceivedMin_Y > newPoint.Y)
                {
                    fReceivedMin_Y = newPoint.Y;

                    if (bFromFile)
                        projection.checkAutoScrolFromFile(fReceivedMin_Y);
                    else
                        projection.checkAutoscrolFromMeasurment(fReceivedMin_Y);

                }
                else if (fReceivedMax_Y < newPoint.Y)
                {
                    fReceivedMax_Y = newPoint.Y;

                    if (bFromFile)
                        projection.checkAutoScrolFromFile(fReceivedMax_Y);
                    else
                        projection.checkAutoscrolFromMeasurment(fReceivedMax_Y);
                }
                nCurrentPointIndex++;
            }
        }

        public void clearRange()
        {
            projection.clearRange();
        }

        public void setVisible(bool bVisible)
        {
            this.bVisible = bVisible;
        }

        public void paintLines(Graphics g)
        {
            if (!bVisible)
                return;

            // The horizontal grid is drawn only by the curve named "Zr", so it appears once however
            // many graphs exist.
            if (strName == "Zr")
            {
                Color colorHorizontalLine = Color.FromArgb(224, 187, 0);
                gridHorizontalPainter.init(Projection.nScreenPixelSizeX, Projection.nScreenPixelSizeY, 20, projection, colorHorizontalLine);
                gridHorizontalPainter.paintOnGraphics(g);
            }


            // DrawLines needs at least two points. The grid above is still drawn when there are
            // fewer.
            if (nCurrentPointIndex < 2)
                return;

            lock (LockObject)
            {
                // Rebuilt on every paint from the current count and projection, so scaling changes
                // show at once.
                pointsPixel = new Point[nCurrentPointIndex];

                if (bFilterData)
                {
                    for (int i = 0; i < nCurrentPointIndex; i++)
                    {
                        pointsPixel[i] = projection.convertToScreenPoint(pointsFiltered[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < nCurrentPointIndex; i++)
                    {
                        pointsPixel[i] = projection.convertToScreenPoint(points[i]);
                    }
                }

                // Live data is drawn as a connected line of width 2, and data from a file as
                // 2-by-6 marks centred on each point.
                if (!bFromFile)
                {
                    g.DrawLines(pen, pointsPixel);
                }
                else
                {
                    for (int i = 0; i < nCurrentPointIndex; i++)
                    {
                        g.FillEllipse(drawBrush, pointsPixel[i].X - 1, pointsPixel[i].Y - 3, 2, 6);
                    }
                }

                // The selection is a 6-by-6 square centred on the selected point.
                if (nSelectedIndex >= 0)
                    g.FillRectangle(drawBrush, pointsPixel[nSelectedIndex].X - 3, pointsPixel[nSelectedIndex].Y - 3, 6, 6);
            }
        }

        public void setSelectedPoint(int nIndex)
        {
            nSelectedIndex = nIndex;
        }

        public int getNearestPointIndex(int nXpix)
        {
            float fXreal = projection.convertToRealPoint(nXpix);
            int nNearestIndex = 0;
            // The starting gap is 1,000,000 in X units. The strict comparison keeps the earliest
            // point on ties, and if no point is closer than that, index 0 is returned.
            float fDiff = 1000000;

            if (nCurrentPointIndex == 0)
                return -1;

            for (int i = 0; i < nCurrentPointIndex; i++)
            {
                if (Math.Abs(points[i].X - fXreal) < fDiff)
                {
                    nNearestIndex = i;
                    fDiff = Math.Abs(points[i].X - fXreal);
                }
            }

            return nNearestIndex;
        }

        public PointF getPointInfo(int nIndex)
        {
            // Indexes at or past the count return (-1, -1) instead of stale array contents.
            if (nIndex < nCurrentPointIndex)
                return points[nIndex];
            else
                return new PointF(-1, -1);
        }

        public void printPointInfo(int nIndex, Label label)
        {
            // Only filled slots, below nCurrentPointIndex, are shown.
            if (nIndex >= nCurrentPointIndex || nIndex == -1)
            {
                label.Text = "";
                label.Invalidate();
            }
            else
            {
                label.ForeColor = colorGraphLine;
                // Example: X 12.34 and Y 5.678 with unit "m" show as the name followed by ":
                // 12.3[kHz]  5.68m".
                label.Text = strName + ": " + points[nIndex].X.ToString("#0.0") + "[kHz]  " + points[nIndex].Y.ToString("#0.00") + unit;
                label.Invalidate();
            }
        }
    }
}
