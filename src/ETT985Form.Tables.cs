/*
 * Edits, loads, saves and sends the preset tables shown on the form's table tabs, and resets
 * preset choices when the user edits echosounder or transducer values by hand. A row-header click
 * builds a context menu whose Delete, Copy and Paste handlers act on the shared fields
 * currentDataGridView and currentDataTable, and on the selected row. Copy stores a row in
 * copyDataRow and Paste consumes it, so one copy allows one paste. The file handlers clear a
 * DataTable and unbind its grid, refill the table through textFileWriter, then rebind. Transducer
 * loads also refresh the version label and show the send controls until buttonSendTables_Click_1
 * succeeds.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace GALTAVEX
{
    public partial class ETT985Form : ParentForm
    {
        /// <summary>
        /// Builds a fresh context menu for a row-header click. Delete and Copy are offered only for
        /// a real data row (index above -1), and Delete only when the grid is editable. Paste needs
        /// a copied row and an editable target. The user-defined NMEA cap is checked after Delete
        /// was added, so a full table still offers Delete to lower the count but hides Paste. For
        /// example, at MAX_USER_DEFINED_NMEA_COUNT rows a right-click shows Delete and Copy only.
        /// </summary>
        private void common_RowHeaderMouseClick(System.Windows.Forms.DataGridView dataGridView, int nRowIndex, int nX, int nY, bool readOnly)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem item;
            bool bShowMenu = false;


            if (nRowIndex > -1)
            {
                bShowMenu = true;
                if (!readOnly)
                {
                    item = new MenuItem("Delete");
                    item.Click += new EventHandler(onDataRow_Delete);
                    menu.MenuItems.Add(item);

                }
                item = new MenuItem("Copy");
                item.Click += new EventHandler(onDataRow_Copy);
                menu.MenuItems.Add(item);
            }

            if (dataGridView == dataGridViewNMEA_userDefined && dataTableNmeaUserDefined.Rows.Count >= TableNmeaColumns.MAX_USER_DEFINED_NMEA_COUNT)
                readOnly = true;

            if (copyDataRow != null && !readOnly)
            {
                bShowMenu = true;
                item = new MenuItem("Paste");
                item.Click += new EventHandler(onDataRow_Add);
                menu.MenuItems.Add(item);
            }
            // Pending cell edits are committed and the old selection cleared before the clicked
            // row is selected, because the menu handlers read SelectedRows[0] as their target row.
            dataGridView.Focus();
            dataGridView.EndEdit();
            dataGridView.ClearSelection();
            if (bShowMenu)
            {
                dataGridView.Rows[nRowIndex].Selected = true;
                menu.Show(dataGridView, new System.Drawing.Point(nX, nY));
            }
        }

        /// <summary>
        /// Removes the selected grid row, which also removes the bound DataRow. The new-row
        /// placeholder is skipped because it has no table row behind it. For the user NMEA grid the
        /// row count is checked again, since the cap on that table may now allow pasting.
        /// </summary>
        private void onDataRow_Delete(Object sender, EventArgs e)
        {
            if (currentDataGridView != null && currentDataGridView.SelectedRows[0] != null && !currentDataGridView.SelectedRows[0].IsNewRow)
            {
                currentDataGridView.Rows.Remove(currentDataGridView.SelectedRows[0]);
                if (currentDataGridView == dataGridViewNMEA_userDefined)
                    CheckRowCountUserNmea();
            }

            // Clearing the current grid means a later menu action does nothing until the grid is
            // set again.
            currentDataGridView = null;
        }

        /// <summary>
        /// The grid row index is used directly as an index into currentDataTable, so this relies on
        /// the grid showing the table's rows in table order. Only a reference to the DataRow is
        /// kept; its values are read later at paste time.
        /// </summary>
        private void onDataRow_Copy(Object sender, EventArgs e)
        {
            if (currentDataGridView != null && currentDataGridView.SelectedRows[0] != null)
            {
                int nIndex = currentDataGridView.SelectedRows[0].Index;
                copyDataRow = currentDataTable.Rows[nIndex];
                if (currentDataGridView == dataGridViewNMEA_userDefined)
                    CheckRowCountUserNmea();
            }
            currentDataGridView = null;
        }

        /// <summary>
        /// Pastes by creating a row from currentDataTable's schema and copying the stored row's
        /// ItemArray into it, so the pasted row is independent of the source row. copyDataRow is
        /// cleared even when nothing was pasted, so a new Copy is needed before each paste.
        /// </summary>
        private void onDataRow_Add(Object sender, EventArgs e)
        {
            if (currentDataGridView != null && currentDataGridView.SelectedRows[0] != null && copyDataRow != null)
            {
                DataRow newRow = currentDataTable.NewRow();
                newRow.ItemArray = copyDataRow.ItemArray;
                if (currentDataTable.Rows.Count == 0)
                    currentDataTable.Rows.Clear();
                currentDataTable.Rows.Add(newRow);
                if (currentDataGridView == dataGridViewNMEA_userDefined)
                    CheckRowCountUserNmea();
            }
            copyDataRow = null;
        }


        /// <summary>
        /// The dialog opens in the process's working directory. RestoreDirectory puts that
        /// directory back after the dialog closes, so relative paths such as the fixed presets file
        /// used elsewhere keep resolving the same way.
        /// </summary>
        private void buttonReadNmeaFile_Click(object sender, EventArgs e)
        {
            string fileName;
            // Call the ShowDialog method to show the dialog box.

            String sRootPath = Environment.CurrentDirectory;
            openFileDialogReadNmeaUser.InitialDirectory = sRootPath;
            openFileDialogReadNmeaUser.RestoreDirectory = true;

            DialogResult result1 = openFileDialogReadNmeaUser.ShowDialog();

            // Process input if the user clicked OK.
            if (result1 == DialogResult.OK)
            {
                fileName = openFileDialogReadNmeaUser.FileName;
                // The table is cleared first so the file replaces the rows instead of being
                // appended, with the grid unbound as for the transducer presets file.
                dataGridViewNMEA_userDefined.DataSource = null;
                dataTableNmeaUserDefined.Clear();
                textFileWriter.readNMEAFromFile(fileName, dataTableNmeaUserDefined);
                dataGridViewNMEA_userDefined.DataSource = bindingSourceNmea;
            }
        }

        /// <summary>
        /// validateFormat returns an empty string when the table is acceptable. Any other text is
        /// shown as the error and nothing is written, so an invalid table never reaches the save
        /// dialog.
        /// </summary>
        private void buttonSaveNmeaFile_Click(object sender, EventArgs e)
        {
            string fileName;
            string invalidationString = TableNmeaColumns.validateFormat(dataTableNmeaUserDefined);
            if ( invalidationString != "")
            {
                MessageBox.Show(invalidationString);
                return;
            }
            


            // Call the ShowDialog method to show the dialog box.
            DialogResult result1 = saveFileDialogNmeaUser.ShowDialog();

            // Process input if the user clicked OK.
            if (result1 == DialogResult.OK)
            {
                fileName = saveFileDialogNmeaUser.FileName;
                // An empty file name from the dialog is skipped so no write is attempted without a
                // path.
                if (fileName.Length > 0)
                    textFileWriter.writeNMEAToFile(fileName, dataTableNmeaUserDefined);
            }
        }



        /// <summary>
        /// Counts rows whose Enabled flag is set across both transducer tables, because the limit
        /// applies to their total. For example, 4 enabled skipper rows plus 3 enabled user rows
        /// give 7, and the send is refused if MAX_PRESETS_COUNT is smaller.
        /// </summary>
        private void buttonSendTables_Click_1(object sender, EventArgs e)
        {
            DataRow row;
            int nEnabledRowCount = 0;

            for (int i = 0; i < dataTableTransducerSkipper.Rows.Count; i++)
            {
                row = dataTableTransducerSkipper.Rows[i];
                if ((Boolean)(row["Enabled"]))
                    nEnabledRowCount++;
            }

            for (int i = 0; i < dataTableTransducerUser.Rows.Count; i++)
            {
                row = dataTableTransducerUser.Rows[i];
                if ((Boolean)(row["Enabled"]))
                    nEnabledRowCount++;
            }

            if (nEnabledRowCount > TableTransducerColumns.MAX_PRESETS_COUNT)
            {
                MessageBox.Show("Not permitted to send more than " + TableTransducerColumns.MAX_PRESETS_COUNT + " rows");
                return;
            }
            // The send controls are hidden while sending. On success the tables are read back
            // through readTablesAgain. On failure the controls are shown again so the user can
            // retry.
            labelSendTransTable.Visible = false;
            buttonSendTables.Visible = false;
            if (sendTransducerTables(shownTransducerTableVersionNumber, dataTableTransducerSkipper, dataTableTransducerUser))
                readTablesAgain();
            else
            {
                labelSendTransTable.Visible = true;
                buttonSendTables.Visible = true;
            }

        }

        /// <summary>
        /// After the user preset file replaces dataTableEchosounderUser, the preset combo box is
        /// rebuilt from both tables. User titles come first, then skipper titles, so combo index i
        /// is a user row when i is below the user row count and otherwise a skipper row.
        /// </summary>
        private void buttonReadEchoPresets_Click(object sender, EventArgs e)
        {
            DataRow row;
            string fileName;

            String sRootPath = Environment.CurrentDirectory;
            openFileDialogReadEchoPresets.InitialDirectory = sRootPath;
            openFileDialogReadEchoPresets.RestoreDirectory = true;

            DialogResult result1 = openFileDialogReadEchoPresets.ShowDialog();

            // Process input if the user clicked OK.
            if (result1 == DialogResult.OK)
            {
                fileName = openFileDialogReadEchoPresets.FileName;
                dataGridViewEchoUser.DataSource = null;
                dataTableEchosounderUser.Clear();
                textFileWriter.readEchoPresetsFromFile(fileName, dataTableEchosounderUser);
                dataGridViewEchoUser.DataSource = bindingSourceEchosounderUser;
                comboBoxEchosoundPresets.Items.Clear();

                for (int i = 0; i < dataTableEchosounderUser.Rows.Count; i++)
                {
                    row = dataTableEchosounderUser.Rows[i];
                    comboBoxEchosoundPresets.Items.Add((string)(row[TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex]]));
                }

                for (int i = 0; i < dataTableEchosounderSkipper.Rows.Count; i++)
                {
                    row = dataTableEchosounderSkipper.Rows[i];
                    comboBoxEchosoundPresets.Items.Add((string)(row[TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex]]));
                }
            }
        }
        /// <summary>
        /// Reloads the skipper transducer table from the fixed relative presets file while keeping
        /// the user's Enabled choices. A copy of the old table is taken before clearing, and each
        /// new row takes the Enabled value of the old row with the same Title. Titles that are new
        /// to the file start disabled. For example, if the old table has "A" enabled and the file
        /// holds "A" and "B", then A stays enabled and B is disabled. Null is passed for the user
        /// table, so that table is left as it is.
        /// </summary>
        private void buttonUpdateLastTransdVersion_Click(object sender, EventArgs e)
        {
            DataRow row;
            DataRow newRow;
            String title;

            DataTable tableOldSkipper = dataTableTransducerSkipper.Copy();

            dataGridViewTransducerSkipper.DataSource = null;
            dataTableTransducerSkipper.Clear();
            shownTransducerTableVersionNumber = textFileWriter.readTransducerFromFile("EttPresets\\PresetsTransducer.tp", dataTableTransducerSkipper, null);

            for (int i = 0; i < dataTableTransducerSkipper.Rows.Count; i++)
            {
                row = dataTableTransducerSkipper.Rows[i];
                title = (string)row["Title"];
                newRow = getRow(tableOldSkipper, title);
                if (newRow == null)
                {
                    row["Enabled"] = false;
                }
                else
                {
                    row["Enabled"] = (Boolean)newRow["Enabled"];

                }

            }



            // The version label, the version check and the preset list follow the newly read
            // version. The send controls are shown because the reloaded table has not been sent
            // yet.
            groupBoxSkiperPresets.Text = "Skipper Presets Version: " + shownTransducerTableVersionNumber;
            checkVersion(shownTransducerTableVersionNumber);
            updateTransducerPresets();
            labelSendTransTable.Visible = true;
            buttonSendTables.Visible = true;

        }


        private void tabPageSetup_Click(object sender, EventArgs e)
        {

        }




        /// <summary>
        /// Nothing happens until skipperXmlObject has been set. The update dialog is modal, so the
        /// upgrade count is refreshed only after the dialog closes.
        /// </summary>
        private void buttonUpgradeETTsoftware_Click(object sender, EventArgs e)
        {
            if (skipperXmlObject == null)
                return;
            FormUpdateInfo formNotUpToDate = new FormUpdateInfo(this, 2, skipperXmlObject, "ETT", userPermitions);
            formNotUpToDate.ShowDialog();
            upadateCountOfUprgades();

        }




        private void checkBoxShowActivationCode_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxActivationCode.Visible = checkBoxShowActivationCode.Checked;
        }



        /// <summary>
        /// Shows or hides the three table tabs by adding them to, or removing them from, the tab
        /// control rather than toggling visibility. Pages added again are appended after the
        /// existing tabs.
        /// </summary>
        private void checkBoxShowTablesTab_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxShowTablesTab.Checked)
            {
                tabControlAbout.Controls.Add(tabPageTableEchosounder);
                tabControlAbout.Controls.Add(tabPageTablesTransducer);
                tabControlAbout.Controls.Add(tabTabNmea);
            }
            else
            {
                tabControlAbout.Controls.Remove(tabPageTableEchosounder);
                tabControlAbout.Controls.Remove(tabPageTablesTransducer);
                tabControlAbout.Controls.Remove(tabTabNmea);
            }
        }




        /// <summary>
        /// nValidationErrIndex identifies the field the current echosounder error refers to: 1
        /// frequency, 2 Vpp, 3 bottom width, 4 bottom depth, 5 fish width, 6 fish depth, 7 fish
        /// ratio A, 8 fish ratio B. Each click handler resets its own field's colour but clears the
        /// message only when the error belongs to that field.
        /// </summary>
        private void textBoxEchoFreq_Click_1(object sender, EventArgs e)
        {
            textBoxEchoFreq.ForeColor = Color.Black;
            if (nValidationErrIndex == 1)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxEchoVpp_Click_1(object sender, EventArgs e)
        {
            textBoxEchoVpp.ForeColor = Color.Black;
            if (nValidationErrIndex == 2)
                labelEchoErrMsg.Text = "";
        }
        private void textBoxEchoBottWidht_Click_1(object sender, EventArgs e)
        {
            textBoxEchoBottWidht.ForeColor = Color.Black;
            if (nValidationErrIndex == 3)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxEchoBottDepth_Click_1(object sender, EventArgs e)
        {
            textBoxEchoBottDepth.ForeColor = Color.Black;
            if (nValidationErrIndex == 4)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxEchoFishWidth_Click_1(object sender, EventArgs e)
        {
            textBoxEchoFishWidth.ForeColor = Color.Black;
            if (nValidationErrIndex == 5)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxEchoFishDepth_Click_1(object sender, EventArgs e)
        {
            textBoxEchoFishDepth.ForeColor = Color.Black;
            if (nValidationErrIndex == 6)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxFishRatio_A_Click_1(object sender, EventArgs e)
        {
            textBoxFishRatio_A.ForeColor = Color.Black;
            if (nValidationErrIndex == 7)
                labelEchoErrMsg.Text = "";
        }

        private void textBoxFishRatio_B_Click_1(object sender, EventArgs e)
        {
            textBoxFishRatio_B.ForeColor = Color.Black;
            if (nValidationErrIndex == 8)
                labelEchoErrMsg.Text = "";

        }

        /// <summary>
        /// Editing an echosounder value by hand means the values no longer match a preset. The
        /// combo selection is cleared first, then the prompt text is set, the expected-image shows
        /// the no-preset picture, and the criteria are cleared. The other echosounder handlers
        /// below repeat this.
        /// </summary>
        private void textBoxEchoFreq_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        /// <summary>
        /// The transducer counterparts deselect the transducer preset and hide the design-frequency
        /// panel instead of changing the picture.
        /// </summary>
        private void textBox_endFreq_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxTransdPresets.SelectedIndex = -1;
            comboBoxTransdPresets.Text = "Select preset";
            panelDesignFreq.Visible = false;

            clearCriteria();
        }

        private void textBox_freqStep_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxTransdPresets.SelectedIndex = -1;
            comboBoxTransdPresets.Text = "Select preset";
            panelDesignFreq.Visible = false;
            clearCriteria();
        }

        private void textBoxEchoVpp_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxEchoBottWidht_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxEchoBottDepth_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxEchoFishWidth_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxEchoFishDepth_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxFishRatio_A_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void textBoxFishRatio_B_MouseClick(object sender, MouseEventArgs e)
        {
            comboBoxEchosoundPresets.SelectedIndex = -1;
            comboBoxEchosoundPresets.Text = "Select preset";
            pictureBoxExpectedImage.BackgroundImage = GALTAVEX.Properties.Resources.NotPreset;
            clearCriteria();
        }

        private void checkBoxFishMode_CheckedChanged(object sender, EventArgs e)
        {
            setCheckBoxFish(checkBoxFishMode.Checked);

        }
        /// <summary>
        /// Keeps the check box and the fish-value panel in step when called from code. When it is
        /// called from the CheckedChanged handler the value assigned equals the current one, so
        /// WinForms raises no further CheckedChanged and the handler does not loop.
        /// </summary>
        private void setCheckBoxFish(Boolean bFishOn)
        {
            checkBoxFishMode.Checked = bFishOn;
            if (bFishOn)
            {
                panelFishValues.Enabled = true;
            }
            else
            {
                panelFishValues.Enabled = false;
            }
        }

        /// <summary>
        /// Help windows are opened modeless with Show, so each click opens another window. This
        /// button and button2 show the same help resource.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            HelpForm frmHelp = new HelpForm(global::GALTAVEX.Properties.Resources.Loading_in_new_files_from_SKIPPER);
            frmHelp.Show();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            HelpForm frmHelp = new HelpForm(global::GALTAVEX.Properties.Resources.Loading_in_new_files_from_SKIPPER);
            frmHelp.Show();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            HelpForm frmHelp = new HelpForm(global::GALTAVEX.Properties.Resources.HelpETT);
            frmHelp.Show();
        }

        /// <summary>
        /// Toggles a row's Enabled flag in the DataTable on a click in column 0, but only while the
        /// grid is read-only, since the grid cannot edit the cell then. The bounds check rejects
        /// the header row (-1) and any grid row without a table row. The grid index is used as a
        /// table index, so grid order must match table order.
        /// </summary>
        private void dataGridViewTransducerSkipper_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridViewTransducerSkipper.ReadOnly == false)
                return;

            if (e.ColumnIndex == 0 && e.RowIndex >= 0 && e.RowIndex < dataTableTransducerSkipper.Rows.Count)
            {
                DataRow row = dataTableTransducerSkipper.Rows[e.RowIndex];

                if ((bool)row["Enabled"] == true)
                    row["Enabled"] = false;
                else
                    row["Enabled"] = true;
            }
        }

        private void panelCOMport_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// A "-ETT" first argument opens the transducer test tab. The argument is then cleared so
        /// that it takes effect only once.
        /// </summary>
        private void ETT985Form_Shown(object sender, EventArgs e)
        {
            if (ProgramParams.arg0 == "-ETT")
            {
                tabControlAbout.SelectedTab = tabPageTransducerTest;
                ProgramParams.arg0 = "";
            }
        }

        private void groupBox8_Enter(object sender, EventArgs e)
        {

        }

        private void tabPageTransducerTest_Click(object sender, EventArgs e)
        {

        }

        private void buttonUpdateLastTransdVersion_Click_1(object sender, EventArgs e)
        {

        }

        private void buttonSaveTransducerTable_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The file loads both transducer tables and returns the version that is then shown. The
        /// skipper grid is made visible because the loaded presets are shown there. The send
        /// controls appear because the loaded tables have not been sent to the device yet.
        /// </summary>
        private void buttonReadUserPresetsFromFile_Click(object sender, EventArgs e)
        {
            string fileName;
            // Call the ShowDialog method to show the dialog box.

            String sRootPath = Environment.CurrentDirectory;
            openFileDialogReadTransdPres.InitialDirectory = sRootPath;
            openFileDialogReadTransdPres.RestoreDirectory = true;

            DialogResult result1 = openFileDialogReadTransdPres.ShowDialog();



            // Process input if the user clicked OK.
            if (result1 == DialogResult.OK)
            {
                fileName = openFileDialogReadTransdPres.FileName;
                dataGridViewTransducerSkipper.Visible = true;


                // The file fills both tables, so both are cleared first and the returned version
                // number replaces the shown one. The grids are unbound while refilled, as Mono's
                // grid misses the first row added to an empty bound table; updateTransducerPresets
                // binds them again.
                dataGridViewTransducerSkipper.DataSource = dataGridViewTransducerUser.DataSource = null;
                dataTableTransducerSkipper.Clear();
                dataTableTransducerUser.Clear();


                shownTransducerTableVersionNumber = textFileWriter.readTransducerFromFile(fileName, dataTableTransducerSkipper, dataTableTransducerUser);

                groupBoxSkiperPresets.Text = "Skipper Presets Version: " + shownTransducerTableVersionNumber;
                checkVersion(shownTransducerTableVersionNumber);
                updateTransducerPresets();
                labelSendTransTable.Visible = true;
                buttonSendTables.Visible = true;
            }
        }



#region Windows Form Designer generated code

        /// <summary>
        /// Follows the designer's dispose pattern. The components container is disposed only on an
        /// explicit dispose, where disposing is true, and the base class then releases the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


#endregion
    }
}
