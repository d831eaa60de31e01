/*
 * Maps data coordinates to screen pixels. The X scale and the pixel size are static and shared by
 * every instance, while each instance keeps its own Y range. That range is the union of the
 * extremes seen from live measurements and from a loaded file, widened to at least minimumYdif.
 * autoScrolUpdate recomputes it, and callers must also run it after setSize, which only updates X.
 * Grid steps on both axes are a power of ten, or a half or a fifth of one, chosen from the shown
 * span.
 */
using System.Drawing;

namespace GALTAVEX.graph
{
    public class Projection
    {
        public static float fShownX_start;   // отображаемые границы по X
        public static float fShownX_end;

        /// <summary>
        /// Pixel size of the plot, shared by all instances. Y conversions subtract from
        /// nScreenPixelSizeY because screen y grows downward.
        /// </summary>
        public static int nScreenPixelSizeX;
        public static int nScreenPixelSizeY;

        private static float fScreenCoef_X;
        private float fScreenCoef_Y;

        public static float fShownDif_X;
        public float fShownDif_Y = 0;

        public float minimumYdif;

        /// <summary>
        /// Point counts per source; autoScrolUpdate does nothing until they total at least 2.
        /// </summary>
        private int pointsCount = 0;
        private int pointsCountFromFile = 0;

        /// <summary>
        /// These start as inverted sentinels so the first real value replaces them; the same holds
        /// for the min/max pairs below.
        /// </summary>
        public float fShownMinY = float.MaxValue;
        public float fShownMaxY = float.MinValue;

        private float fMinY_FromMeasur = float.MaxValue;
        private float fMaxY_FromMeasur = float.MinValue;

        private float fMinY_FromFile = float.MaxValue;
        private float fMaxY_FromFile = float.MinValue;



        public Projection(float minimumYdif)
        {
            this.minimumYdif = minimumYdif;
        }

        /// <summary>
        /// Updates the shared pixel size and the X scale only; each instance's Y scale needs
        /// autoScrolUpdate afterwards.
        /// </summary>
        public static void setSize(int screenPixelSizeX, int screenPixelSizeY)
        {
            nScreenPixelSizeX = screenPixelSizeX;
            nScreenPixelSizeY = screenPixelSizeY;
            recalculateX();
        }

        public static void setShownRangeX(float shownX_start, float shownX_end)
        {
            Projection.fShownX_start = shownX_start;
            Projection.fShownX_end = shownX_end;
            recalculateX();
        }

        private static void recalculateX()
        {
            // Example: a window of 10..60 over 500 px gives a span of 50 and 10 px per unit.
            fShownDif_X = fShownX_end - fShownX_start;
            fScreenCoef_X = nScreenPixelSizeX / fShownDif_X;
        }

        public Point convertToScreenPoint(PointF point)
        {
            Point screenPoint = new Point();
            // Adding 0.5 before truncating rounds non-negative offsets to the nearest pixel; Y is
            // subtracted from the pixel height so that larger values sit higher.
            screenPoint.X = (int)((point.X - fShownX_start) * fScreenCoef_X + 0.5);
            screenPoint.Y = nScreenPixelSizeY - (int)((point.Y - fShownMinY) * fScreenCoef_Y + 0.5);
            return screenPoint;
        }

        public float convertToRealPoint(int nX)
        {
            // Inverse of the X mapping, without rounding: with start 10 and 10 px per unit, pixel
            // 150 gives 25.
            return nX / fScreenCoef_X + fShownX_start;
        }

        public static int convertXtoScreen(float fX)
        {
            return (int)((fX - fShownX_start) * fScreenCoef_X + 0.5);
        }

        /// <summary>
        /// Forgets the file source's extremes and count, then rescales from the live data alone.
        /// </summary>
        public void graphFromFileRemoved()
        {
            fMinY_FromFile = float.MaxValue;
            fMaxY_FromFile = float.MinValue;
            pointsCountFromFile = 0;
            autoScrolUpdate();
        }

        public void clearRange()
        {
            fMinY_FromMeasur = float.MaxValue;
            fMaxY_FromMeasur = float.MinValue;
            pointsCount = 0;
            autoScrolUpdate();
        }

        /// <summary>
        /// Always rescales, even when the value does not move an extreme.
        /// </summary>
        public void checkAutoScrolFromFile(float fValue)
        {
            if (fValue < fMinY_FromFile)
                fMinY_FromFile = fValue;
            if(fValue>fMaxY_FromFile)
                fMaxY_FromFile = fValue;
            pointsCountFromFile++;
            autoScrolUpdate();
        }

        /// <summary>
        /// Counts the point first, then rescales only when the value moves the minimum or the
        /// maximum. A value inside the current range leaves the scale unchanged.
        /// </summary>
        public void checkAutoscrolFromMeasurment(float fValue)
        {
            pointsCount++;
            if (fMinY_FromMeasur>fValue)
            {
                fMinY_FromMeasur = fValue;
                autoScrolUpdate();
            }
            
            if (fMaxY_FromMeasur < fValue)
            {
                fMaxY_FromMeasur = fValue;
                autoScrolUpdate();
            }
        }

        public void autoScrolUpdate()
        {
            if (pointsCountFromFile + pointsCount < 2)
                return;
            
            float minY;

            // Taking the smaller minimum and the larger maximum merges both sources; a source with
            // no points still holds its sentinels and so never wins.
            if (fMinY_FromMeasur < fMinY_FromFile)
                minY = fMinY_FromMeasur;
            else
                minY = fMinY_FromFile;

            float maxY;
            if (fMaxY_FromMeasur < fMaxY_FromFile)
                maxY = fMaxY_FromFile;
            else
                maxY = fMaxY_FromMeasur;

            float fDif = maxY - minY;

            // All values equal: a coefficient of 0 maps every point to the bottom row, and the
            // previous shown range is kept.
            if (fDif <= 0)
            {
                fScreenCoef_Y = 0;
            }
            else
            {
                // Pads a narrow span evenly. Example: minimumYdif 100 and data 40..80 add 30 on
                // each side, giving 10..110; on 300 px that is 3 px per unit.
                if (fDif < minimumYdif)
                {
                    fShownMinY = minY - (minimumYdif - fDif) / 2;
                    fShownMaxY = maxY + (minimumYdif - fDif) / 2;
                }
                else
                {
                    fShownMinY = minY;
                    fShownMaxY = maxY;
                }
                fShownDif_Y = fShownMaxY - fShownMinY;
                fScreenCoef_Y = nScreenPixelSizeY / fShownDif_Y;
            }
        }

        /// <summary>
        /// Divides 10000 by ten until it fits in the span, then returns a fifth of it if the span
        /// holds it once and half if twice. Example: span 50 ends at 10, which fits 5 times, so the
        /// step is 10. Span 15 ends at 10, which fits once, so the step is 2.
        /// </summary>
        public static float getGridStep_X_direction()
        {
            //We wont show more than 10 points. First step will be 10.000. If there would be only 5 points it will be 2. If there would be 0-1 pts then the 5th part will be shown.
            float fTest = 10000;

            for (int i = 0; i < 10; i++)
            {
                if (fTest > fShownDif_X)
                {
                    fTest /= 10;
                }
                else
                {
                    int nTest = (int)(fShownDif_X / fTest);
                    if (nTest == 1)
                        return fTest / 5;
                    if (nTest == 2)
                        return fTest / 2;
                    return fTest;
                }
            }
            // Reached only when none of the ten tested powers fit the span.
            return fShownDif_X / 5;
        }

        /// <summary>
        /// Same rule as the X step, starting at 10^8. Example: span 100 reaches 100, which fits
        /// once, so the step is 20.
        /// </summary>
        public float getGridStep_Y_direction()
        {
            float fTest = 100000000;

            for (int i = 0; i < 10; i++)
            {
                if (fTest > fShownDif_Y)
                {
                    fTest /= 10;
                }
                else
                {
                    int nTest = (int)(fShownDif_Y / fTest);
                    if (nTest == 1)
                        return fTest / 5;
                    if (nTest == 2)
                        return fTest / 2;
                    return fTest;
                }
            }
            return fShownDif_Y / 5;
        }

        /// <summary>
        /// Example: range 10..110 on 300 px with value 60 gives 300 - (int)(50 * 3 + 0.5) = 150,
        /// which is mid-height.
        /// </summary>
        public int convertYtoScreenPoint(float fY)
        {
            return nScreenPixelSizeY - (int)((fY - fShownMinY) * fScreenCoef_Y + 0.5);
        }
    }

}
