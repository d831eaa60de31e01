/*
 * Lays out upgrade rows as a vertical list inside one WinForms panel. Each add call builds a
 * data-logger or sensor row control from a multicast config model and stacks it below the previous
 * row. One counter gives each row its slot and name suffix, so both kinds share one sequence.
 * clearAll empties the panel and restarts the sequence, so it belongs before a fresh list is
 * added. The deselect methods walk the panel's controls and act only on rows of their own kind.
 */
using GALTAVEX.msg;
using System;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    public class SearchJB70_Container
    {
        private Panel panel;

        /// <summary>
        /// Index of the next row slot; it sets both the row's vertical position and its Name
        /// suffix.
        /// </summary>
        int nCounter = 0;
        private float nDpiScale_W;
        private float nDpiScale_H;

        public SearchJB70_Container(Panel panel, float nDpiScale_W, float nDpiScale_H)
        {
            this.panel = panel;
            this.nDpiScale_W = nDpiScale_W;
            this.nDpiScale_H = nDpiScale_H;
        }

        public void clearAll()
        {
            nCounter = 0;
            panel.Controls.Clear();
            Console.WriteLine("!!! Removed all ");
        }


        public UserControl_DL_Upgrade add(MsgMulticastCfgModel row, int nConnectionPort)
        {
            UserControl_DL_Upgrade c = new UserControl_DL_Upgrade(row, nConnectionPort);
            panel.Controls.Add(c);

            // Rows are stacked 45 scaled units apart: with a scale of 1.5 and a counter of 2, Y is
            // 2 + 2 * 45 * 1.5 = 137.
            c.Location = new System.Drawing.Point((int)(6 * nDpiScale_W), (int)(2 + (nCounter) * 45 * nDpiScale_W));
            c.Name = "userControlSearchRow" + nCounter;
            c.Size = new System.Drawing.Size((int)(993 * nDpiScale_W), (int)(40 * nDpiScale_H));
            nCounter++;

            Console.WriteLine("Added: " + row.Name + ", " + row.SystemType);

            return c;
        }

        public UserControlSensorUpgrade addSensor(MsgMulticastCfgModel row, int nConnectionPort)
        {
            UserControlSensorUpgrade c = new UserControlSensorUpgrade(row, nConnectionPort);
            panel.Controls.Add(c);

            // Same layout and 45-unit pitch as data-logger rows.
            c.Location = new System.Drawing.Point((int)(6 * nDpiScale_W), (int)(2 + (nCounter) * 45 * nDpiScale_W));
            c.Name = "userControlSearchRowSensor" + nCounter;
            c.Size = new System.Drawing.Size((int)(1152 * nDpiScale_W), (int)(38 * nDpiScale_H));
            nCounter++;

            SearchGuiContainerUpgrade.showConnErr(row, c);

            Console.WriteLine("Added: " + row.Name + ", " + row.SystemType);

            return c;
        }

        public void deselectAll_DL()
        {
            foreach (Control ctl in panel.Controls)
            {
                // A failed cast on a sensor row or any other control is swallowed, so only
                // data-logger rows get cleared.
                try
                {
                    ((UserControl_DL_Upgrade)ctl).clearSelection();
                }
                catch { }
            }
        }

        public void deselectAllSensors()
        {
            foreach (Control ctl in panel.Controls)
            {
                // The exact type match skips subclasses of the sensor row as well as data-logger
                // rows.
                if (ctl.GetType() == typeof(UserControlSensorUpgrade)) ((UserControlSensorUpgrade)ctl).clearSelection();
            }
        }

        public void disableSensorFirmwDownl()
        {
            foreach (Control ctl in panel.Controls)
            {
                ctl.BackColor = System.Drawing.Color.Gainsboro;
            }
        }

        public void enableSensorFirmwDownl()
        {
            foreach (Control ctl in panel.Controls)
            {
                ctl.BackColor = System.Drawing.Color.Gainsboro;
            }
        }
    }
}
