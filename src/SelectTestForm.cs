using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    /// <summary>
    /// The launcher. Its one number is both the start page and the user level that it hands to
    /// each tool it opens (0 read-only, 1 skipper tables locked, 2 production, 3 service). It hides
    /// while a tool is open; the tool makes a new launcher when it closes.
    /// </summary>
    public class SelectTestForm : Form
    {
        private readonly int level;
        private readonly TabControl tabControl = new TabControl();
        // The update feed, handed to the tools that list upgrades; null when there is none.
        private SkipperXmlObject skipperXmlObject = null;

        public SelectTestForm(int level) : this(level, false)
        {
        }

        public SelectTestForm(int level, bool production)
        {
            // Must run before any setting is read.
            new ClearOldSettings().clearIfWrong();
            this.level = level;

            Text = production ? "Service Software - production" : "Service Software";
            ClientSize = new Size(520, 360);
            StartPosition = FormStartPosition.CenterScreen;
            tabControl.Dock = DockStyle.Fill;
            foreach (string title in new string[] { "ETT985", "Repeater / NMEA", "Sensors", "Service" })
            {
                TabPage page = new TabPage(title);
                page.Controls.Add(new FlowLayoutPanel() { Dock = DockStyle.Fill, Padding = new Padding(10) });
                tabControl.TabPages.Add(page);
            }
            Controls.Add(tabControl);
            tabControl.SelectedIndex = Math.Max(0, Math.Min(level, tabControl.TabCount - 1));
            FormClosed += SelectTestForm_FormClosed;

            addTool(0, "ETT985 tester", () => new ETT985Form(level, skipperXmlObject));
            // "-ETT" as the first argument opens the tester at once.
            if (ProgramParams.arg0 == "-ETT") Shown += (s, e) => openTool(new ETT985Form(level, skipperXmlObject));

            // Software upgrades (page 0)

            addTool(1, "CD401 MR firmware upgrade", () => new CD401_MR(level));

            // NMEA emulator (page 1)

            // Alert (BAM) tester (page 1)

            // EML224 sensor test (page 2)

            // DL1/DL2 sensor tools (page 2)

            // Networked units (page 3)

            // ESN logs and raw data (page 3)
        }

        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// Puts a button on a page that opens the tool made by the function.
        /// </summary>
        private void addTool(int page, string text, Func<Form> createTool)
        {
            Button button = new Button() { Text = text, Size = new Size(220, 40) };
            button.Click += (s, e) => openTool(createTool());
            tabControl.TabPages[page].Controls[0].Controls.Add(button);
        }

        private void openTool(Form tool)
        {
            Hide();
            tool.Show();
        }

        private void SelectTestForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing) Application.Exit();
        }
    }
}
