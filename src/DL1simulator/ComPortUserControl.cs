using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace GALTAVEX.DL1simulator
{
    /// <summary>
    /// A page of the DL1/DL2 tools: it starts with the COM port box, the first port chosen, and
    /// onGui runs what its worker thread hands over on the GUI thread.
    /// </summary>
    public class ComPortUserControl : UserControl
    {
        protected ComboBox comboBoxCom = new ComboBox();

        public ComPortUserControl()
        {
            // Sized first, so that the anchored controls keep their margins.
            Size = new Size(580, 390);
            Label labelCom = new Label() { Text = "COM port", Bounds = new Rectangle(10, 13, 70, 20) };
            comboBoxCom.Bounds = new Rectangle(80, 10, 150, 24);
            comboBoxCom.Items.AddRange(SerialPort.GetPortNames());
            if (comboBoxCom.Items.Count > 0) comboBoxCom.SelectedIndex = 0;
            Controls.AddRange(new Control[] { labelCom, comboBoxCom });
        }

        // Once the page is gone it writes nothing.
        protected void onGui(Action action)
        {
            try
            {
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
