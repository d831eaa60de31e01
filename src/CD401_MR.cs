/*
 * Runs a firmware upgrade over a serial port. The user picks a COM port and a binary file, and
 * Start sends an upgrade request; the device's text replies, parsed in onBootDataReceived, then
 * move the process forward step by step. When the device reports WAITING_BINARY_DOWNLOAD, a
 * background thread writes the file in 256-byte pages through RS232Module, while a one-second
 * timer turns nSentBytes/nTotalBytes into the progress bar. The flags, counters and strMsg are
 * shared by the UI thread, the serial receive handler, the timer and the sending thread, so UI
 * changes from the last three go through the Invoke helpers. stopSending resets the flags, resets
 * the buttons and reopens the port with the receive handler.
 */
namespace GALTAVEX
{
  public class CD401_MR : System.Windows.Forms.Form
  {
    private bool bConnectedRs232 = false;
    private RS232Module rs232Module = new RS232Module();
    /// <summary>
    /// Size of each chunk the sending thread writes; a 1000-byte file goes out as 256 + 256 + 256 +
    /// 232 bytes.
    /// </summary>
    private const int AT91C_IFLASH_PAGE_SIZE = 256;
    public string strSelectedCOMport = "";
    private bool bUpgradeStarted = false;
    /// <summary>
    /// Written by the sending thread and read by OnTimedEvent once a second to compute the
    /// percentage.
    /// </summary>
    private long nSentBytes = 0;
    private long nTotalBytes = 0;
    private int userPermitions;
    private static CD401_MR thisInstance;
    private System.Timers.Timer aTimer;
    private bool bSendRuning;
    /// <summary>
    /// Receive buffer; onBootDataReceived skips any read larger than 5000 bytes, so a read always
    /// fits.
    /// </summary>
    private byte[] buff = new byte[5000];
    /// <summary>
    /// Received text kept between receive events, so a reply split across two reads is joined
    /// before it is matched.
    /// </summary>
    private string strMsg = "";
    private System.Windows.Forms.Button buttonUpgrade;
    private System.Windows.Forms.OpenFileDialog openFileDialog_upgrade;
    private System.Windows.Forms.Label labelFileName;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.Label labelConnectedTo;
    private System.Windows.Forms.Button buttonChangeComPort;
    private System.Windows.Forms.Button buttonStopSending;
    private System.Windows.Forms.Button buttonOpenFile;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label label35;
    private System.Windows.Forms.Label label25;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label labelBoot;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Label LabProgress;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.Button button1;
    private System.ComponentModel.IContainer components = null;

    public CD401_MR(int userPermitions)
    {
      this.InitializeComponent();
      this.userPermitions = userPermitions;
      CD401_MR.thisInstance = this;
    }

    private void CD401_MR_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      // Closing this form opens a new SelectTestForm with the same permission value.
      new global::GALTAVEX.SelectTestForm(this.userPermitions).Show();
    }

    /// <summary>
    /// The transfer runs on its own thread so the serial receive handler that calls this returns at
    /// once; IsBackground keeps the thread from holding the process open, and the timer starts
    /// progress polling.
    /// </summary>
    private void startFileSending()
    {
      System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.SendingThreadImplementation));
      thread.IsBackground = true;
      thread.Start();
      this.startTimer();
    }

    public void SendingThreadImplementation()
    {
      string fileName = this.labelFileName.Text;
      System.IO.FileStream fileStream = null;
      try
      {
        // The link is switched to 115200 baud with XOn/XOff flow control before the file is opened
        // or any page is written.
        this.rs232Module.changeBaud(115200, System.IO.Ports.Handshake.XOnXOff);
        fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fileStream);
        this.nTotalBytes = fileStream.Length;
        this.nSentBytes = 0L;
        this.bSendRuning = true;
        this.updateProgress(0);
        System.Threading.Thread.Sleep(100);
        // The first page is sent outside the loop; if it fails, the loop condition on sent skips
        // all further pages. For a file under 256 bytes ReadBytes returns fewer bytes, and
        // firstPage.Length counts only what was read.
        byte[] firstPage = binaryReader.ReadBytes(AT91C_IFLASH_PAGE_SIZE);
        bool sent = this.rs232Module.SendCommand(firstPage);
        if (sent)
          this.nSentBytes += firstPage.Length;
        else
          System.Windows.Forms.MessageBox.Show("Error sending data");
        // Ends when a send fails, when bSendRuning is cleared (Stop, closing the form, or a device
        // status message), or when every byte has been sent.
        while (sent && this.bSendRuning && this.nSentBytes < this.nTotalBytes)
        {
          if (this.nTotalBytes - this.nSentBytes >= AT91C_IFLASH_PAGE_SIZE)
          {
            byte[] page = binaryReader.ReadBytes(AT91C_IFLASH_PAGE_SIZE);
            sent = this.rs232Module.SendCommand(page);
            if (!sent)
            {
              System.Windows.Forms.MessageBox.Show("Error sending data");
              break;
            }
            this.nSentBytes += AT91C_IFLASH_PAGE_SIZE;
          }
          else
          {
            // Tail page: with 1000 bytes total and 768 sent, this reads and sends 232 bytes, and
            // the break below ends the loop.
            byte[] page = binaryReader.ReadBytes((int) (this.nTotalBytes - this.nSentBytes));
            sent = this.rs232Module.SendCommand(page);
            if (!sent)
            {
              System.Windows.Forms.MessageBox.Show("Error sending data");
              break;
            }
            this.nSentBytes += this.nTotalBytes - this.nSentBytes;
            break;
          }
          System.Console.WriteLine("Sent: " + this.nSentBytes.ToString());
        }
        System.Threading.Thread.Sleep(2000);
        // nTotalBytes is copied first because stopSending, through enableDownloading(true), can
        // reset it to zero before the percentage below divides by it.
        long totalBytes = this.nTotalBytes;
        this.stopSending();
        if (this.nSentBytes < totalBytes)
        {
          // For example, 512 of 1000 bytes sent shows 51% and the byte count.
          this.updateProgress((int) (this.nSentBytes * 100L / totalBytes));
          this.updateStatus("Not finished. Sent " + this.nSentBytes.ToString() + " bytes");
        }
        else
        {
          // Zero empties the percent label as well as the bar.
          this.updateProgress(0);
          this.updateStatus("Success, file sent");
        }
        fileStream.Close();
        binaryReader.Close();
      }
      catch (System.Exception ex)
      {
        if (fileStream != null)
          fileStream.Close();
        // The form was closed during the transfer: there is nothing left to reset or to tell.
        if (this.IsDisposed)
          return;
        this.stopSending();
        System.Windows.Forms.MessageBox.Show("Error sending file: " + fileName + " " + ex.ToString());
      }
      // Reached after success or after a handled error; the return for a disposed form skips it.
      this.bSendRuning = false;
    }

    /// <summary>
    /// The file label starts as "-", so a length of one or less counts as no file. Setting
    /// bUpgradeStarted is what lets onBootDataReceived act on replies; without it all input is
    /// dropped.
    /// </summary>
    private void buttonUpgrade_Click(object sender, System.EventArgs e)
    {
      this.updateStatusUp("");
      if (this.labelFileName.Text.Length <= 1)
        return;
      this.enableDownloading(false);
      this.bUpgradeStarted = true;
      // After this request the rest of the upgrade is driven only by device replies handled in
      // onBootDataReceived.
      this.rs232Module.SendCommand("$PSKPCPPCUPGD,0,48,4\r\n");
      System.Console.WriteLine("Sent: $PSKPCPPCUPGD,0,48,4");
      this.labelStatus.Text = "Waiting on message from the Compact. If no displayed firmware on MR, please restart MR.";
      this.updateProgress(0);
    }

    /// <summary>
    /// Swaps which of Start and Stop is enabled; enabling also zeroes nTotalBytes, so OnTimedEvent
    /// then reports 0. It is also called from inside stopSending's delegate, already on the UI
    /// thread, where Invoke runs the delegate directly.
    /// </summary>
    private void enableDownloading(bool bEnable)
    {
      this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
      {
        if (bEnable)
        {
          this.nTotalBytes = 0L;
          this.buttonUpgrade.Enabled = true;
          this.buttonStopSending.Enabled = false;
        }
        else
        {
          this.buttonUpgrade.Enabled = false;
          this.buttonStopSending.Enabled = true;
        }
      }));
    }

    /// <summary>
    /// Skips the first 14 characters, the length of the prefix, and takes the text up to the next
    /// comma: "$PSKPCPPCBOOT,2.05,x" yields "2.05", which is also shown in labelBoot. It returns ""
    /// when there is no comma after the first character of the rest.
    /// </summary>
    private string getBootVersion(string msg)
    {
      if (msg.IndexOf("$PSKPCPPCBOOT,") >= 0)
      {
        msg = msg.Substring(14);
        if (msg.Length == 0)
          return "";
        if (msg.IndexOf(",") > 0)
        {
          string version = msg.Substring(0, msg.IndexOf(","));
          this.updateStatusBoot("BOOT VER.: " + version);
          return version;
        }
      }
      return "";
    }

    /// <summary>
    /// Receive handler for every port opened in this form. It does nothing until an upgrade has
    /// been started, appends new bytes as ASCII to strMsg, then cuts strMsg into segments that each
    /// begin with '$' and acts on the first known reply in each segment.
    /// </summary>
    private void onBootDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
    {
      if (!this.bUpgradeStarted || sender == null)
        return;
      System.IO.Ports.SerialPort serialPort = (System.IO.Ports.SerialPort) sender;
      int bytesToRead = serialPort.BytesToRead;
      // An empty or oversized read returns without reading, so those bytes stay in the port's
      // buffer.
      if (bytesToRead <= 0 || bytesToRead > 5000)
        return;
      serialPort.Read(this.buff, 0, bytesToRead);
      string received = System.Text.Encoding.ASCII.GetString(this.buff, 0, bytesToRead);
      this.strMsg += received;
      System.Console.WriteLine("Rec: " + this.strMsg);
      // Text with no '$' is only logged and stays in strMsg.
      if (this.strMsg.IndexOf("$") < 0)
      {
        System.Console.WriteLine("no start, remove: " + this.strMsg);
      }
      else
      {
        if (this.strMsg.IndexOf("$PSKPCPPCBOOT,") >= 0)
          this.getBootVersion(this.strMsg);
        int startIndex = this.strMsg.IndexOf("$");
        // Anything before the first '$' is discarded, so strMsg now starts with '$'.
        this.strMsg = this.strMsg.Remove(0, startIndex);
        bool segmentComplete = true;
        // Each pass cuts the text up to the next '$'. With strMsg "$A,1$B", the first pass handles
        // "$A,1" and leaves "$B"; the second finds no further '$', handles "$B" as an incomplete
        // segment and leaves it in strMsg, and startIndex of -1 ends the loop.
        while (startIndex >= 0)
        {
          startIndex = this.strMsg.IndexOf('$', 1);
          if (startIndex < 0)
          {
            System.Console.WriteLine("No more, rest: " + this.strMsg);
            segmentComplete = false;
          }
          else
            segmentComplete = true;
          string segment;
          if (segmentComplete)
          {
            segment = this.strMsg.Substring(0, startIndex);
            this.strMsg = this.strMsg.Remove(0, startIndex);
            System.Console.WriteLine("found line: " + segment);
          }
          else
          {
            segment = this.strMsg;
          }
          // ACK and NACK end the loop at once; any segments after them stay in strMsg for the next
          // receive event.
          if (segment.IndexOf("$PSKPCPPCFBCK,ACK,1") > -1)
          {
            System.Console.WriteLine("!!! ACK!");
            this.updateStatusUp("ACK received. Please restart Compact display. Upgrade process will resume automatically after the Compact is restarted. Do not restart Service Software until upgrade process is finished.");
            this.updateStatus("");
            // An incomplete segment that matched is emptied from strMsg so the next event does not
            // act on it again.
            if (!segmentComplete)
              this.strMsg = "";
            break;
          }
          if (segment.IndexOf("$PSKPCPPCFBCK,NACK,0") > -1)
          {
            System.Console.WriteLine("!!! NACK!");
            this.updateStatusUp("NACK received, normal if MR software ver. < 1.21. Please restart Compact display. Upgrade process will resume automatically after the Compact is restarted. Do not restart Service Software until upgrade process is finished.");
            this.updateStatus("");
            if (!segmentComplete)
              this.strMsg = "";
            break;
          }
          if (segment.IndexOf("WAITING_RX_COMMAND") > -1)
          {
            this.updateStatusUp("");
            System.Console.WriteLine("!!! WAITING_RX_COMMAND!");
            this.updateStatus("Sent boot command, high speed");
            // The boot command is sent, then the port is reopened with a true second argument, as
            // button1_Click also does before it sends a file.
            this.rs232Module.SendCommand("$PSKPPCCPBOOT,1,NOW\r\n");
            System.Console.WriteLine("Sent: $PSKPPCCPBOOT,1,NOW");
            this.rs232Module.OpenCom(this.strSelectedCOMport, true, System.IO.Ports.Handshake.None, new System.Action<object, System.IO.Ports.SerialDataReceivedEventArgs>(this.onBootDataReceived));
            if (!segmentComplete)
              this.strMsg = "";
          }
          else if (segment.IndexOf("WAITING_BINARY_DOWNLOAD") > -1)
          {
            this.updateStatusUp("");
            System.Console.WriteLine("!!! WAITING_BINARY_DOWNLOAD!");
            // A transfer starts only if none is running; the same reply during a transfer is
            // reported as unexpected and changes nothing.
            if (!this.bSendRuning)
            {
              this.updateStatus("Sending binary file, please wait");
              this.startFileSending();
            }
            else
              this.updateStatus("Unexpected command received. Please restart application and Compact");
            if (!segmentComplete)
              this.strMsg = "";
          }
          else if (segment.IndexOf("UNABLE_TO_ERASE_EXTERNAL_FLASH") > -1)
          {
            this.updateStatusUp("");
            System.Console.WriteLine("!!! UNABLE_TO_ERASE_EXTERNAL_FLASH!");
            this.updateStatus("Unable to erase external flash");
            // Clearing bSendRuning makes a running transfer stop at its next page check.
            this.bSendRuning = false;
            if (!segmentComplete)
              this.strMsg = "";
          }
          else if (segment.IndexOf("UPLOAD_AUTO,COPYING_EEPROM_TO_FLASH,") > -1)
          {
            this.updateStatusUp("");
            System.Console.WriteLine("!!! UPLOAD_AUTO,COPYING_EEPROM_TO_FLASH,!");
            this.updateStatus("UPGRADE FINISHED");
            this.bSendRuning = false;
            if (!segmentComplete)
              this.strMsg = "";
          }
        }
      }
    }

    /// <summary>
    /// stopSending runs first and may reopen the port; Close then shuts it, so the caller starts
    /// from a closed port.
    /// </summary>
    private void closeSerial()
    {
      this.stopSending();
      this.rs232Module.Close();
    }

    /// <summary>
    /// Cancelling the dialog keeps the earlier file. Start is enabled only when a file is set and
    /// the port is connected.
    /// </summary>
    private void buttonOpenFile_Click(object sender, System.EventArgs e)
    {
      this.updateStatusUp("");
      if (this.openFileDialog_upgrade.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        string fileName = this.openFileDialog_upgrade.FileName;
        this.labelFileName.Text = fileName;
      }
      if (this.labelFileName.Text.Length <= 1 || !this.bConnectedRs232)
        return;
      this.enableDownloading(true);
    }

    private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
    {
      // For example, 768 of 1000 bytes gives 76; with no total known it reports 0.
      int progress = this.nTotalBytes <= 0L ? 0 : (int) (this.nSentBytes * 100L / this.nTotalBytes);
      this.updateProgress(progress);
    }

    /// <summary>
    /// After the modal dialog returns, an empty strSelectedCOMport is taken as no port chosen.
    /// </summary>
    private void selectComPort()
    {
      string[] strArray = this.rs232Module.DetectComPorts();
      new global::GALTAVEX.SelectComPortMR(this, strArray).ShowDialog(this);
      if (this.strSelectedCOMport.Length == 0)
      {
        this.labelConnectedTo.Text = "Not connected";
        this.labelConnectedTo.ForeColor = System.Drawing.Color.Red;
      }
      else
      {
        this.labelConnectedTo.ForeColor = System.Drawing.Color.Gray;
        // The flag is cleared before the port is closed and reopened, so a failed open leaves it
        // false.
        this.bConnectedRs232 = false;
        this.closeSerial();
        if (this.rs232Module.OpenCom(this.strSelectedCOMport, false, System.IO.Ports.Handshake.None, new System.Action<object, System.IO.Ports.SerialDataReceivedEventArgs>(this.onBootDataReceived)))
        {
          this.bConnectedRs232 = true;
          this.labelConnectedTo.Text = "Connected to " + this.strSelectedCOMport;
        }
        else
        {
          this.labelConnectedTo.Text = "Error connecting to " + this.strSelectedCOMport;
          this.labelConnectedTo.ForeColor = System.Drawing.Color.Red;
        }
        if (this.labelFileName.Text.Length <= 1 || !this.bConnectedRs232)
          return;
        this.enableDownloading(true);
      }
    }

    /// <summary>
    /// Everything runs in one Invoke, so the sending thread can call it too. It clears both flags,
    /// sets the buttons from whether a file and a connection exist, and reopens the selected port
    /// with a false second argument and the receive handler; with no port selected it stops before
    /// reopening.
    /// </summary>
    private void stopSending()
    {
      this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
      {
        try
        {
          this.stopTimer();
        }
        catch
        {
        }
        this.bSendRuning = false;
        this.bUpgradeStarted = false;
        if (this.labelFileName.Text.Length > 1 && this.bConnectedRs232)
          this.enableDownloading(true);
        else
          this.enableDownloading(false);
        if (this.strSelectedCOMport == null || this.strSelectedCOMport.Length <= 0)
          return;
        this.rs232Module.OpenCom(this.strSelectedCOMport, false, System.IO.Ports.Handshake.None, new System.Action<object, System.IO.Ports.SerialDataReceivedEventArgs>(this.onBootDataReceived));
      }));
    }

    private void buttonStopSending_Click(object sender, System.EventArgs e)
    {
      this.updateStatusUp("");
      this.stopSending();
    }

    /// <summary>
    /// Zero empties the percent label. Any exception from the controls, such as an out-of-range bar
    /// value, is swallowed.
    /// </summary>
    private void updateProgress(int progress)
    {
      this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
      {
        try
        {
          if (progress > 0)
            this.LabProgress.Text = progress.ToString() + "%";
          else
            this.LabProgress.Text = "";
          this.progressBar1.Value = progress;
        }
        catch
        {
        }
      }));
    }

    private void updateStatus(string msg)
    {
      // labelStatus holds the lower status text; updateStatusUp and updateStatusBoot below set
      // label9 and labelBoot in the same way.
      this.Invoke(new System.Windows.Forms.MethodInvoker(() => this.labelStatus.Text = msg));
    }

    private void updateStatusUp(string msg)
    {
      this.Invoke(new System.Windows.Forms.MethodInvoker(() => this.label9.Text = msg));
    }

    private void updateStatusBoot(string msg)
    {
      this.Invoke(new System.Windows.Forms.MethodInvoker(() => this.labelBoot.Text = msg));
    }

    /// <summary>
    /// A new timer is created on each call and fires every second on a thread-pool thread;
    /// OnTimedEvent reaches the controls only through updateProgress.
    /// </summary>
    private void startTimer()
    {
      this.aTimer = new System.Timers.Timer();
      this.aTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent);
      this.aTimer.Interval = 1000.0;
      this.aTimer.Enabled = true;
    }

    public void stopTimer()
    {
      // aTimer is still null before the first transfer.
      if (this.aTimer == null)
        return;
      this.aTimer.Enabled = false;
      this.aTimer.Stop();
    }

    private void buttonChangeComPort_Click(object sender, System.EventArgs e)
    {
      this.updateStatusBoot("");
      this.selectComPort();
    }

    private void labelConnectedTo_Click(object sender, System.EventArgs e)
    {
    }

    private void label35_Click(object sender, System.EventArgs e)
    {
    }

    private void label6_Click(object sender, System.EventArgs e)
    {
    }

    private void label25_Click(object sender, System.EventArgs e)
    {
    }

    private void CD401_MR_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      // A transfer still running stops at its next page, and its progress timer with it.
      this.bSendRuning = false;
      this.stopTimer();
      this.rs232Module.Close();
    }

    /// <summary>
    /// The second Start button skips the upgrade request and reply handshake: it reopens the port
    /// with a true second argument, waits 300 ms, then starts the transfer directly, with no check
    /// that a file is set.
    /// </summary>
    private void button1_Click(object sender, System.EventArgs e)
    {
      this.rs232Module.OpenCom(this.strSelectedCOMport, true, System.IO.Ports.Handshake.None, new System.Action<object, System.IO.Ports.SerialDataReceivedEventArgs>(this.onBootDataReceived));
      System.Threading.Thread.Sleep(300);
      this.updateStatus("Sending binary file, please wait");
      this.startFileSending();
    }

    /// <summary>
    /// The designer container is disposed only on an explicit dispose, then the base form cleans
    /// up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Start and Stop begin disabled, and labelFileName begins as "-", which the
    /// length checks treat as no file chosen.
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonUpgrade = new System.Windows.Forms.Button();
      this.openFileDialog_upgrade = new System.Windows.Forms.OpenFileDialog();
      this.labelFileName = new System.Windows.Forms.Label();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.labelConnectedTo = new System.Windows.Forms.Label();
      this.buttonChangeComPort = new System.Windows.Forms.Button();
      this.buttonStopSending = new System.Windows.Forms.Button();
      this.buttonOpenFile = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.labelStatus = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.label6 = new System.Windows.Forms.Label();
      this.label35 = new System.Windows.Forms.Label();
      this.label25 = new System.Windows.Forms.Label();
      this.LabProgress = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.labelBoot = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) this.pictureBox1).BeginInit();
      this.groupBox3.SuspendLayout();
      this.SuspendLayout();
      this.buttonUpgrade.Enabled = false;
      this.buttonUpgrade.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.buttonUpgrade.Location = new System.Drawing.Point(21, 137);
      this.buttonUpgrade.Name = "buttonUpgrade";
      this.buttonUpgrade.Size = new System.Drawing.Size(161, 34);
      this.buttonUpgrade.TabIndex = 0;
      this.buttonUpgrade.Text = "Start";
      this.buttonUpgrade.UseVisualStyleBackColor = true;
      this.buttonUpgrade.Click += new System.EventHandler(this.buttonUpgrade_Click);
      this.labelFileName.AutoSize = true;
      this.labelFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.labelFileName.Location = new System.Drawing.Point(72, 105);
      this.labelFileName.Name = "labelFileName";
      this.labelFileName.Size = new System.Drawing.Size(13, 17);
      this.labelFileName.TabIndex = 1;
      this.labelFileName.Text = "-";
      this.progressBar1.Location = new System.Drawing.Point(21, 177);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(342, 15);
      this.progressBar1.TabIndex = 0;
      this.labelConnectedTo.AutoSize = true;
      this.labelConnectedTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.labelConnectedTo.ForeColor = System.Drawing.Color.Gray;
      this.labelConnectedTo.Location = new System.Drawing.Point(124, 42);
      this.labelConnectedTo.Name = "labelConnectedTo";
      this.labelConnectedTo.Size = new System.Drawing.Size(108, 17);
      this.labelConnectedTo.TabIndex = 3;
      this.labelConnectedTo.Text = "COM port: none";
      this.labelConnectedTo.Click += new System.EventHandler(this.labelConnectedTo_Click);
      this.buttonChangeComPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.buttonChangeComPort.Location = new System.Drawing.Point(21, 37);
      this.buttonChangeComPort.Name = "buttonChangeComPort";
      this.buttonChangeComPort.Size = new System.Drawing.Size(97, 27);
      this.buttonChangeComPort.TabIndex = 22;
      this.buttonChangeComPort.Text = "COM Port";
      this.buttonChangeComPort.UseVisualStyleBackColor = true;
      this.buttonChangeComPort.Click += new System.EventHandler(this.buttonChangeComPort_Click);
      this.buttonStopSending.Enabled = false;
      this.buttonStopSending.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.buttonStopSending.Location = new System.Drawing.Point(202, 137);
      this.buttonStopSending.Name = "buttonStopSending";
      this.buttonStopSending.Size = new System.Drawing.Size(161, 31);
      this.buttonStopSending.TabIndex = 23;
      this.buttonStopSending.Text = "Stop";
      this.buttonStopSending.UseVisualStyleBackColor = true;
      this.buttonStopSending.Click += new System.EventHandler(this.buttonStopSending_Click);
      this.buttonOpenFile.BackgroundImage = GALTAVEX.Properties.Resources.openFile;
      this.buttonOpenFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.buttonOpenFile.Location = new System.Drawing.Point(26, 96);
      this.buttonOpenFile.Name = "buttonOpenFile";
      this.buttonOpenFile.Size = new System.Drawing.Size(40, 35);
      this.buttonOpenFile.TabIndex = 24;
      this.buttonOpenFile.UseVisualStyleBackColor = true;
      this.buttonOpenFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.label1.ForeColor = System.Drawing.Color.Gray;
      this.label1.Location = new System.Drawing.Point(23, 76);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(95, 17);
      this.label1.TabIndex = 25;
      this.label1.Text = "Firmware File:";
      this.label2.AutoSize = true;
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.label2.ForeColor = System.Drawing.Color.Gray;
      this.label2.Location = new System.Drawing.Point(20, 201);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(52, 17);
      this.label2.TabIndex = 27;
      this.label2.Text = "Status:";
      this.groupBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
      this.groupBox1.Controls.Add(this.button1);
      this.groupBox1.Controls.Add(this.labelStatus);
      this.groupBox1.Controls.Add(this.pictureBox1);
      this.groupBox1.Controls.Add(this.groupBox3);
      this.groupBox1.Controls.Add(this.LabProgress);
      this.groupBox1.Controls.Add(this.label9);
      this.groupBox1.Controls.Add(this.progressBar1);
      this.groupBox1.Controls.Add(this.labelBoot);
      this.groupBox1.Controls.Add(this.buttonStopSending);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.buttonUpgrade);
      this.groupBox1.Controls.Add(this.labelFileName);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.buttonOpenFile);
      this.groupBox1.Controls.Add(this.labelConnectedTo);
      this.groupBox1.Controls.Add(this.buttonChangeComPort);
      this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this.groupBox1.Location = new System.Drawing.Point(12, 0);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(1169, 685);
      this.groupBox1.TabIndex = 28;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Firmware upgrade";
      this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this.labelStatus.ForeColor = System.Drawing.Color.FromArgb(192, 64, 0);
      this.labelStatus.Location = new System.Drawing.Point(572, 191);
      this.labelStatus.Name = "labelStatus";
      this.labelStatus.Size = new System.Drawing.Size(460, 68);
      this.labelStatus.TabIndex = 32;
      this.labelStatus.Text = "-";
      this.pictureBox1.Image = GALTAVEX.Properties.Resources.CD401_MR2;
      this.pictureBox1.Location = new System.Drawing.Point(30, 422);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(1117, 388);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 28;
      this.pictureBox1.TabStop = false;
      this.groupBox3.BackColor = System.Drawing.SystemColors.ActiveBorder;
      this.groupBox3.Controls.Add(this.label6);
      this.groupBox3.Controls.Add(this.label35);
      this.groupBox3.Controls.Add(this.label25);
      this.groupBox3.Location = new System.Drawing.Point(26, 262);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(1121, 140);
      this.groupBox3.TabIndex = 31;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "CD401 DL1";
      this.label6.AutoSize = true;
      this.label6.BackColor = System.Drawing.Color.Transparent;
      this.label6.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.label6.ForeColor = System.Drawing.Color.Black;
      this.label6.Location = new System.Drawing.Point(6, 43);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(555, 17);
      this.label6.TabIndex = 87;
      this.label6.Text = "1. Connect the NMEA1in; Yellow /Green to NMEA(422) output of the adapter ;+(B)/-(A) ";
      this.label6.Click += new System.EventHandler(this.label6_Click);
      this.label35.AutoSize = true;
      this.label35.BackColor = System.Drawing.Color.Transparent;
      this.label35.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.label35.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.label35.Location = new System.Drawing.Point(6, 91);
      this.label35.Name = "label35";
      this.label35.Size = new System.Drawing.Size(341, 17);
      this.label35.TabIndex = 84;
      this.label35.Text = "3. Connect the Red and blue wires to power (24VDC)";
      this.label35.Click += new System.EventHandler(this.label35_Click);
      this.label25.AutoSize = true;
      this.label25.BackColor = System.Drawing.Color.Transparent;
      this.label25.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.label25.Location = new System.Drawing.Point(6, 67);
      this.label25.Name = "label25";
      this.label25.Size = new System.Drawing.Size(507, 17);
      this.label25.TabIndex = 83;
      this.label25.Text = "2. Connect the NMEA1out; Pink/Orange to the NMEA(422) input of the adapter ";
      this.label25.Click += new System.EventHandler(this.label25_Click);
      this.LabProgress.AutoSize = true;
      this.LabProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this.LabProgress.ForeColor = System.Drawing.Color.Gray;
      this.LabProgress.Location = new System.Drawing.Point(467, 241);
      this.LabProgress.Name = "LabProgress";
      this.LabProgress.Size = new System.Drawing.Size(13, 18);
      this.LabProgress.TabIndex = 30;
      this.LabProgress.Text = "-";
      this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this.label9.ForeColor = System.Drawing.Color.FromArgb(192, 64, 0);
      this.label9.Location = new System.Drawing.Point(26, 220);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(460, 68);
      this.label9.TabIndex = 29;
      this.label9.Text = "-";
      this.labelBoot.AutoSize = true;
      this.labelBoot.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this.labelBoot.ForeColor = System.Drawing.Color.Gray;
      this.labelBoot.Location = new System.Drawing.Point(318, 199);
      this.labelBoot.Name = "labelBoot";
      this.labelBoot.Size = new System.Drawing.Size(132, 18);
      this.labelBoot.TabIndex = 28;
      this.labelBoot.Text = "Boot ver. unknown";
      this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f);
      this.button1.Location = new System.Drawing.Point(470, 134);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(161, 34);
      this.button1.TabIndex = 33;
      this.button1.Text = "Start";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      this.AutoScaleDimensions = new System.Drawing.SizeF(120f, 120f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(1182, 697);
      this.Controls.Add(this.groupBox1);
      this.Name = nameof (CD401_MR);
      this.Text = "CD401 Multi Repeater";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CD401_MR_FormClosing);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CD401_MR_FormClosed);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize) this.pictureBox1).EndInit();
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
