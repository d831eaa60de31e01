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

        public SelectTestForm(int level) : this(level, Global.isProductionEnabled())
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

            // Software upgrades (page 0): the update feed named in the settings (a URL or a file
            // path) gives the news shown here and the upgrades listed by FormUpdateInfo.
            try
            {
                System.Xml.XmlDocument feed = new System.Xml.XmlDocument();
                feed.Load(Settings.SelectTestFormSettings.Default.UpdateFeed);
                skipperXmlObject = SkipperInfoXmlParser.ParseByXMLDocument(feed);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Update feed not read: " + ex.Message);
            }
            Button buttonUpgrades = new Button() { Text = "Software upgrades", Size = new Size(220, 40) };
            buttonUpgrades.Click += (s, e) => new FormUpdateInfo(this, FormUpdateInfo.PARENT_SELECT_FORM, skipperXmlObject, Global.SKIPPER_SYSTEM, level).ShowDialog(this);
            tabControl.TabPages[0].Controls[0].Controls.Add(buttonUpgrades);
            ListView listViewNews = new ListView() { View = View.Details, FullRowSelect = true, Size = new Size(480, 160) };
            listViewNews.Columns.Add("Date", 90);
            listViewNews.Columns.Add("News", 250);
            listViewNews.Columns.Add("Link", 130);
            if (skipperXmlObject != null)
                foreach (SkipperNews news in skipperXmlObject.NewsList)
                    listViewNews.Items.Add(new ListViewItem(new string[] { news.date, news.news, news.link }));
            tabControl.TabPages[0].Controls[0].Controls.Add(listViewNews);

            addTool(1, "CD401 MR firmware upgrade", () => new CD401_MR(level));
            addTool(1, "NMEA emulator", () => new Nmea_UDP_Form(level));
            addTool(1, "Alert (BAM) tester", () => new Alert.AlertTesterForm(level));
            addTool(2, "EML224 sensor test", () => new CompactDisplay.EML224Form(level));
            addTool(2, "DL1/DL2 sensor tools", () => new GALTAVEX.ZENDEVEL.DL1.FormDL1(level));
            addTool(3, "Networked units", () => new JR6000.JB70.FormJB70(level));
            addTool(3, "ESN log files", () => new GALTAVEX.ZENDEVEL.logging.FormLog(level));
            addTool(3, "ESN raw data", () =>
            {
                Form viewer = new Form() { Text = "ESN raw data", ClientSize = new Size(894, 592), StartPosition = FormStartPosition.CenterScreen };
                viewer.Controls.Add(new GALTAVEX.ZENDEVEL.UserControl_ESN_RawData() { Dock = DockStyle.Fill });
                viewer.FormClosed += (s, e) => new SelectTestForm(level).Show();
                return viewer;
            });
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
