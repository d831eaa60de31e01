/*
 * Abstract base form that holds a user permission value and makes subclasses supply closing,
 * transducer-table version checks and echosounder-preset loading.
 */
using GALTAVEX.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    public abstract class ParentForm : Form
    {
        public int userPermitions;

        public abstract void closeForm();

        public abstract void checkTransducerTableVersion();

        public abstract void readEchosounderPresets();

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ParentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(282, 253);
            this.Name = "ParentForm";
            this.ResumeLayout(false);

        }
    }
}
