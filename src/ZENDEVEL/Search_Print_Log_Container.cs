/*
 * Shows units found by a UDP multicast search as rows in a group box. The constructor and search
 * clear the box and then call UdpUnitFinder.FindAllUnits with this object as listener.
 * onReceivedUdpMulticast parses two-line config-result messages under a lock. It then uses Invoke
 * to add a row on the UI thread, only for ESN200_JB and ESN100 systems. nCounter is shared state:
 * it sets each row's position and name and is reset by clearAll. Row clicks are passed on to the
 * owning form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using GALTAVEX.msg;

using UDP;
using GALTAVEX.ZENDEVEL.logging;
using GALTAVEX.ZENDEVEL;

namespace GALTAVEX.ZENDEVEL
{
    public class Search_Print_Log_Container
        : IUdpListener
    {

        private GroupBox groupBox;
        /// <summary>
        /// Scale factors multiply the pixel sizes and offsets of each added row.
        /// </summary>
        private float nDpiScale_W, nDpiScale_H;

        UdpUnitFinder udpUnitFinder;
        bool bESN200;
        FormLog form;
        /// <summary>
        /// Counts the rows added since the last clear; it sets the vertical offset and the name
        /// suffix of the next row.
        /// </summary>
        int nCounter = 0;

        /* Need a sync object to not have concurrency */
        private object thisLock = new Object();

        public Search_Print_Log_Container(FormLog form, GroupBox groupBox, float nDpiScale_W, float nDpiScale_H, bool bESN200)
        {
            this.form = form;

            this.groupBox = groupBox;
            this.nDpiScale_W = nDpiScale_W;
            this.nDpiScale_H = nDpiScale_H;
            this.bESN200 = bESN200;

            //Clear gui
            clearAll();

            //Initiate a search
            udpUnitFinder = new UdpUnitFinder();
            udpUnitFinder.FindAllUnits(this);
        }

        public void search()
        {
            clearAll();
            // Clearing first resets the counter, so rows from the new search start at the top
            // again.
            udpUnitFinder.FindAllUnits(this);
        }

        public void clearAll()
        {
            nCounter = 0;
            groupBox.Controls.Clear();
            Console.WriteLine("!!! Removed all ");
        }


        public UserControlSearchPrintESN add(SYSTEM_TYPE SystemType, string SerialNo, string Name, string Ip)
        {
            try
            {
                UserControlSearchPrintESN userControlSearchRow = new UserControlSearchPrintESN(SystemType, SerialNo, Name, Ip);

                // A row is the box width minus 20 pixels wide and 40 pixels high, scaled by the
                // vertical factor.
                userControlSearchRow.Size = new Size(groupBox.Width - 20, (int)(40 * nDpiScale_H));
                groupBox.Controls.Add(userControlSearchRow);

                // The y offset is 21 + nCounter * 45 * nDpiScale_W; e.g. the third row (nCounter
                // 2) at scale 1.5 sits at 156.
                userControlSearchRow.Location = new Point((int)(6 * nDpiScale_W), (int)(21 + nCounter * 45 * nDpiScale_W));

                userControlSearchRow.Name = "userControlSearchRow" + nCounter;
                nCounter++;
                groupBox.Invalidate();

                return userControlSearchRow;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error UserControlSearchRow, add(): " + ex.ToString());
                // Returns null on failure; the caller checks for this before attaching the click
                // handler.
                return null;
            }
        }

        public void sortControls()
        {

        }

        public void onReceivedUdpMulticast(string msg, Int32 port)
        {

            // The lock makes concurrent listener callbacks handle one message at a time. It is
            // still held during Invoke, which waits until the UI thread has run the lambda.
            lock (thisLock)
            {
                if (msg == null)
                    return;
                //Skipper - Config Result message
                if (msg.IndexOf("$" + Msg.TOLKER_SKIPPER + Msg.TYPE_CFG_RESULT + ",") >= 0)
                {
                    // Reached only for messages that contain the skipper config-result tag
                    // followed by a comma; all other messages are ignored.
                    MsgCFGR msgCFGR = new MsgCFGR();


                    try
                    {
                        /////////////////////
                        /////LINE 1//////////
                        int nEnd = msg.IndexOf("\r\n");
                        // Messages without a CRLF are dropped. Row one keeps the CRLF and row two
                        // is everything after it.
                        if (nEnd < 0)
                            return;

                        string msgRow1;
                        string msgRow2;

                        msgRow1 = msg.Substring(0, nEnd + 2);
                        msgRow2 = msg.Substring(nEnd + 2);

                        msgRow1 = Msg.getMulticastGroupMsgBody(msgRow1);
                        msgRow2 = Msg.getMulticastGroupMsgBody(msgRow2);

                        // Both bodies are cut after "$PSKPCFGR" (9 characters), so shorter or
                        // missing bodies drop the message; the empty field before the first comma
                        // stands at index 0, where setParams and setParams2 expect the header.
                        if (msgRow1 == null || msgRow2 == null || msgRow1.Length < 10 || msgRow2.Length < 10)
                            return;

                        //Legacy - but needed for custom fields
                        string[] p = msgRow1.Substring(9).Split(',');
                        msgCFGR.setParams(p);
                        p = msgRow2.Substring(9).Split(',');
                        msgCFGR.setParams2(p);


                        // Invoke runs the lambda on the thread that owns groupBox, where WinForms
                        // controls must be changed.
                        groupBox.Invoke((MethodInvoker)(() => {

                            // The filter reads the type from msgMulticastCfgModel, while add
                            // receives msgCFGR.SystemType.
                            if (msgCFGR.msgMulticastCfgModel.SystemType == SYSTEM_TYPE.ESN200_JB
                                || msgCFGR.msgMulticastCfgModel.SystemType == SYSTEM_TYPE.ESN100)
                            {
                                // The address passed to add is the four Ip elements joined by
                                // dots.
                                UserControlSearchPrintESN userControlSearchRow = 
                                    add(msgCFGR.SystemType, msgCFGR.SerialNo, msgCFGR.Name, 
                                        msgCFGR.Ip[0] + "." + msgCFGR.Ip[1] + "." + msgCFGR.Ip[2] + "." + msgCFGR.Ip[3]);

                                // The handler is attached only to a row that was actually created.
                                if (userControlSearchRow != null)
                                    userControlSearchRow.buttClickEventHandler += new EventHandler(userControlSearchRow_buttClickEventHandler);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error parsing multicast message, onReceivedUdpMulticast(): " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Passes on the clicked row as sender, so the form can tell which unit was chosen.
        /// </summary>
        private void userControlSearchRow_buttClickEventHandler(object sender, EventArgs e)
        {
            form.userControlSelectedTarget(sender, e);
        }

        /// <summary>
        /// Raw byte multicasts are accepted as part of IUdpListener but not handled.
        /// </summary>
        public void onReceivedUdpMulticastRaw(byte[] recBuff, int length, int port)
        {
        }

    }

    
}
