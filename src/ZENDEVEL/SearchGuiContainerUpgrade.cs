/*
 * Lays out found units and their sensors as rows in a group box, scaling positions by a DPI
 * factor. A running counter, shared by add and addSensor and reset by clearAll, gives each new row
 * its slot and name suffix, so a sensor added right after a unit appears beneath it. deselectAll
 * resets every row's background, and showConnErr marks a sensor row with the connection-error
 * image.
 */
using GALTAVEX.ZENDEVEL;
using GALTAVEX.msg;
using GALTAVEX.Properties;
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;


namespace GALTAVEX.ZENDEVEL
{
/**
 * Wrapper around the group box showing found units and sensors for upgrade.
 */
    public class SearchGuiContainerUpgrade
    {
        GroupBox   groupBox;
        private float nDpiScale_W;
        private float nDpiScale_H;
        /// <summary>
        /// Counts rows placed since the last clearAll; it fixes the next row's vertical slot and
        /// name suffix.
        /// </summary>
        private int nCounter = 0;

        public SearchGuiContainerUpgrade(GroupBox groupBox, float nDpiScale_W, float nDpiScale_H)
        {
            this.groupBox = groupBox;
            this.nDpiScale_W = nDpiScale_W;
            this.nDpiScale_H = nDpiScale_H;
        }

        public void clearAll()
        {
            nCounter = 0;
            groupBox.Controls.Clear();
            System.Console.WriteLine("!!! Removed all ");
        }

        public void deselectAll()
        {
            foreach (Control control in groupBox.Controls)
            {
                control.BackColor = Color.Gainsboro;
            }
        }

        /// <summary>
        /// Places the unit row 6 px in and 21 + n×45 px down, with n the counter; the width scale
        /// multiplies the 6 and the 45 step but not the 21. For example, at scale 1.5 the third row
        /// (n = 2) lands at y = 21 + 135 = 156. Any error is logged and null is returned.
        /// </summary>
        public UserControl_DL_Upgrade add(MsgMulticastCfgModel row, int nConnectionPort)
        {
            try
            {
                UserControl_DL_Upgrade userControlRow = new UserControl_DL_Upgrade(row, nConnectionPort);
                groupBox.Controls.Add(userControlRow);

                userControlRow.Location = new System.Drawing.Point((int)(6f * nDpiScale_W), (int)(21 + nCounter * 45 * nDpiScale_W));
                userControlRow.Name = "userControlSearchRow" + nCounter.ToString();
                nCounter++;

           
            System.Console.WriteLine("Added: " + row.Name + ", " + row.SystemType);

                return userControlRow;

            } catch (System.Exception e)
            {
                {
                    System.Console.WriteLine("Error UserControlSearchRow, add(): "+e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Places the sensor one slot below the previous row, 82 px in, with the whole y value
        /// scaled: after one unit (counter 1) at scale 1 it sits at y = 21 + 0 + 42 = 63. Unlike
        /// add, errors are not caught.
        /// </summary>
        public UserControlSensorUpgrade addSensor(MsgMulticastCfgModel row, int nConnectionPort)
        {

            UserControlSensorUpgrade userControlRow = new UserControlSensorUpgrade(row, nConnectionPort);
            groupBox.Controls.Add(userControlRow);

            userControlRow.Location = new System.Drawing.Point((int)(82f * nDpiScale_W), (int)((21 + (nCounter - 1) * 45 + 42) * nDpiScale_W));
            userControlRow.Name = "userControlSearchRowSensor" + nCounter.ToString();
            nCounter++;

            showConnErr(row, userControlRow);

            System.Console.WriteLine("Added: " + row.Name + ", " + row.SystemType);

            return userControlRow;             
        }

        // Also used by SearchJB70_Container.addSensor.
        internal static void showConnErr(MsgMulticastCfgModel row, UserControlSensorUpgrade userControlRow)
        {
            // Only these two exact text values select the error image; any other serial or
            // firmware leaves the row as built.
            if ((row.DL1_serNo == "1-16") || (row.FirmwareVer == "2.0X"))
            {
                userControlRow.pictureBox3.BackgroundImage = Resources.Conn_err;
            }
        }
        public void sortControls()
        {
        }
    }
}
