/*
 * Shows a replayed raw record file. replayFile names the file, clears the count and hands this
 * control to a new RawDL_data_FromFile, which calls setModeText and addRawDataMeasurment back.
 * Both methods check InvokeRequired and repost themselves with BeginInvoke, so the label, graph
 * and count change only on the GUI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// Replays a raw record file (as RawDataRS232UserControl saves it) through RawDL_data_FromFile,
    /// showing the mode of each record and drawing its two channels. The replay calls in from its
    /// own thread.
    /// </summary>
    public class RawDataDL2FromFileUserControl : UserControl
    {
        private Button buttonOpen = new Button();
        private Label labelFile = new Label();
        internal Label labelMode = new Label();
        internal RawDataGraph graph = new RawDataGraph();
        internal int nMeasurments = 0;

        public RawDataDL2FromFileUserControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            // Sized first, so that the anchored controls keep their margins.
            Size = new Size(595, 390);
            buttonOpen.Text = "Open file";
            buttonOpen.Bounds = new Rectangle(10, 8, 90, 28);
            buttonOpen.Click += buttonOpen_Click;
            labelFile.Bounds = new Rectangle(110, 13, 470, 20);
            labelMode.Bounds = new Rectangle(10, 44, 200, 22);
            labelMode.ForeColor = Color.White;
            labelMode.BackColor = Color.Black;
            labelMode.TextAlign = ContentAlignment.MiddleCenter;

            graph.Bounds = new Rectangle(10, 74, 575, 306);
            graph.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Controls.AddRange(new Control[] { buttonOpen, labelFile, labelMode, graph });
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Raw data (*.dat)|*.dat|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                replayFile(openFileDialog.FileName);
        }

        internal void replayFile(string strFileName)
        {
            labelFile.Text = strFileName;
            // The count starts from zero again for each file, and only addRawDataMeasurment raises
            // it.
            nMeasurments = 0;
            new RawDL_data_FromFile(this).ReadFile(strFileName);
        }

        public void setModeText(string strMode, Color backColor)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues this same method on the GUI thread and returns at once, so
                // the calling thread does not wait for the label to change.
                BeginInvoke(new Action<string, Color>(setModeText), strMode, backColor);
                return;
            }
            labelMode.Text = strMode;
            labelMode.BackColor = backColor;
        }

        public void addRawDataMeasurment(float[] ch1, float[] ch2)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<float[], float[]>(addRawDataMeasurment), ch1, ch2);
                return;
            }
            nMeasurments++;
            graph.setData(ch1, ch2);
        }
    }
}
