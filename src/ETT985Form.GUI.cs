/*
 * Handles user edits on the form's echosounder and transducer preset grids, the echosounder
 * simulator text boxes, transducer measurement files and the About tab's jump labels. Grid cell
 * edits and text-box Validated events pass text to the static TableEchosounderColumns and
 * TableTransducerColumns checkers. These return an empty string on success or a message, and the
 * result colors the cell or box red or black and fills an error label. The text-box validators
 * share nValidationErrIndex, so a message can be cleared only by the field that posted it.
 * Starting the echo reruns those validators, scales the texts to integers and hands them to
 * msgDispatcher, and stopping unlocks the inputs again. Preset saves write the tables through
 * textFileWriter and reread them, and right clicks on row headers record the active grid and table
 * before the shared row menu opens.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;






namespace GALTAVEX
{
    public partial class ETT985Form : ParentForm
    {


        /********** VALIDATING USER EDITS ***************/
        private void dataGridViewEchoSkipper_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Checks a skipper echosounder cell once editing ends: first the text format, then,
            // only if that passes, a cross-field or range check. Any non-empty message marks the
            // cell red.
            bool errVal = false;
            string val, errMessg;
            string colName = dataGridViewEchoSkipper.Columns[e.ColumnIndex].HeaderText;
            // The fish column is skipped entirely, so its cell keeps whatever color and row error
            // text it already had.
            if (e.ColumnIndex == TableEchosounderColumns.FishIndex)
            {
                return;
            }
            // An empty cell arrives as DBNull and is checked as an empty string; any other value
            // is cast straight to string, so the column must hold text.
            if (dataGridViewEchoSkipper.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == DBNull.Value)
                val = "";
            else
                val = (string)dataGridViewEchoSkipper.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            Console.WriteLine("CELL VALIDATION: " + colName);

            // The skipper grid passes true as the third argument, while the user grid handler
            // passes false for the same column.
            errMessg = TableEchosounderColumns.validateFormat(e.ColumnIndex, val, true);
            if (errMessg.Length > 0)
            {
                errVal = true;
            }
            else
            {
                if (e.ColumnIndex == TableEchosounderColumns.FishWidthIndex)
                {
                    // Fish width is judged against the bottom width in the same row. The grid row
                    // index is used directly as the DataTable row index, so this relies on grid
                    // rows staying in table order.
                    errMessg = TableEchosounderColumns.validateFishWidth(val, (string)dataTableEchosounderSkipper.Rows[e.RowIndex][TableEchosounderColumns.BottomWidthIndex]);
                }
                else
                if (e.ColumnIndex == TableEchosounderColumns.FishDepthIndex)
                {
                    // Fish depth is judged the same way, against the bottom depth in that table
                    // row, which must hold a string for the cast.
                    errMessg = TableEchosounderColumns.validateFishDepth(val, (string)dataTableEchosounderSkipper.Rows[e.RowIndex][TableEchosounderColumns.BottomDepthIndex]);
                }
                else
                {
                    errMessg = TableEchosounderColumns.validateValue(e.ColumnIndex, val);
                }
                if (errMessg.Length > 0)
                {
                    errVal = true;
                }

            }

            if (errVal)
            {
                // The message goes both to the row's ErrorText, which shows an error glyph in the
                // row header, and to the shared echo label, which also gets the row number.
                dataGridViewEchoSkipper.Rows[e.RowIndex].ErrorText = errMessg + ". Change a value or press \"Esc\" to cancel.";
                labelErrorEchoUserMsg.Text = errMessg + ". Change a value or press \"Esc\" to cancel. Row: " + e.RowIndex.ToString();
                dataGridViewEchoSkipper[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Red;
            }
            else
            {
                // A passing value clears the row error and the label even if another cell in the
                // same row failed earlier.
                dataGridViewEchoSkipper[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Black;
                labelErrorEchoUserMsg.Text = "";
                dataGridViewEchoSkipper.Rows[e.RowIndex].ErrorText = "";
            }
        }
        /// <summary>
        /// Runs the same checks as the skipper handler, but on the user grid and
        /// dataTableEchosounderUser, with false passed to validateFormat. Errors go to the same
        /// labelErrorEchoUserMsg label that the skipper grid uses.
        /// </summary>
        private void dataGridViewEchoUser_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {

            bool errVal = false;
            string val, errMessg;
            string colName = dataGridViewEchoUser.Columns[e.ColumnIndex].HeaderText;
            if (e.ColumnIndex == TableEchosounderColumns.FishIndex)
            {
                return;
            }
            if (dataGridViewEchoUser.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == DBNull.Value)
                val = "";
            else
                val = (string)dataGridViewEchoUser.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            Console.WriteLine("CELL VALIDATION: " + colName);

            errMessg = TableEchosounderColumns.validateFormat(e.ColumnIndex, val, false);
            if (errMessg.Length > 0)
            {
                errVal = true;
            }
            else
            {
                if (e.ColumnIndex == TableEchosounderColumns.FishWidthIndex)
                {
                    // Bottom width is read from dataTableEchosounderUser at the grid's row index,
                    // so that cell must hold a string for the direct cast.
                    errMessg = TableEchosounderColumns.validateFishWidth(val, (string)dataTableEchosounderUser.Rows[e.RowIndex][TableEchosounderColumns.BottomWidthIndex]);
                }
                else
                if (e.ColumnIndex == TableEchosounderColumns.FishDepthIndex)
                {
                    errMessg = TableEchosounderColumns.validateFishDepth(val, (string)dataTableEchosounderUser.Rows[e.RowIndex][TableEchosounderColumns.BottomDepthIndex]);
                }
                else
                {
                    errMessg = TableEchosounderColumns.validateValue(e.ColumnIndex, val);
                }
                if (errMessg.Length > 0)
                {
                    errVal = true;
                }

            }

            if (errVal)
            {
                dataGridViewEchoUser.Rows[e.RowIndex].ErrorText = errMessg + ". Change a value or press \"Esc\" to cancel.";
                labelErrorEchoUserMsg.Text = errMessg + ". Change a value or press \"Esc\" to cancel. Row: " + e.RowIndex.ToString();
                dataGridViewEchoUser[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Red;
            }
            else
            {
                dataGridViewEchoUser[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Black;
                labelErrorEchoUserMsg.Text = "";
                dataGridViewEchoUser.Rows[e.RowIndex].ErrorText = "";
            }
        }
        /// <summary>
        /// Checks a skipper transducer cell, with the column found by its header text rather than
        /// its index. Column 0 is never checked.
        /// </summary>
        private void dataGridViewTransducerSkipper_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            bool errVal = false;
            string val,errMessg;

            if (e.ColumnIndex == 0)
                return;

            if (dataGridViewTransducerSkipper.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == DBNull.Value)
                val = "";
            else
                val = (string)dataGridViewTransducerSkipper.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;

            // The skipper handler passes true here, and the user handler passes false.
            errMessg = TableTransducerColumns.validateFormat(dataGridViewTransducerSkipper.Columns[e.ColumnIndex].HeaderText, val, true);
            if (errMessg.Length > 0)
            {
                errVal = true;
            }
            else
            {
                errMessg = TableTransducerColumns.validateValue(dataGridViewTransducerSkipper.Columns[e.ColumnIndex].HeaderText, val);
                if (errMessg.Length > 0)
                {
                    errVal = true;
                }

            }

            if (errVal)
            {
                dataGridViewTransducerSkipper.Rows[e.RowIndex].ErrorText = errMessg + ". Change a value or press \"Esc\" to cancel.";
                labelSkipperError.Text = errMessg + ". Change a value or press \"Esc\" to cancel. Row: " + e.RowIndex.ToString();
                dataGridViewTransducerSkipper[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Red;
            }
            else
            {
                dataGridViewTransducerSkipper[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Black;
                labelSkipperError.Text = "";
                dataGridViewTransducerSkipper.Rows[e.RowIndex].ErrorText = "";
            }
            // The send label and button appear after every finished edit, whether or not the value
            // passed.
            labelSendTransTable.Visible = true;
            buttonSendTables.Visible = true;
        }
        /// <summary>
        /// Follows the same flow as the skipper transducer handler, but shows errors on
        /// labelUserError and passes false to validateFormat.
        /// </summary>
        private void dataGridViewTransducerUser_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            bool errVal = false;
            string val, errMessg;

            if (e.ColumnIndex == 0)
                return;

            if (dataGridViewTransducerUser.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == DBNull.Value)
                val = "";
            else
                val = (string)dataGridViewTransducerUser.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;

            errMessg = TableTransducerColumns.validateFormat(dataGridViewTransducerUser.Columns[e.ColumnIndex].HeaderText, val, false);
            if (errMessg.Length > 0)
            {
                errVal = true;
            }
            else
            {
                errMessg = TableTransducerColumns.validateValue(dataGridViewTransducerUser.Columns[e.ColumnIndex].HeaderText, val);
                if (errMessg.Length > 0)
                {
                    errVal = true;
                }

            }

            if (errVal)
            {
                dataGridViewTransducerUser.Rows[e.RowIndex].ErrorText = errMessg + ". Change a value or press \"Esc\" to cancel.";
                labelUserError.Text = errMessg + ". Change a value or press \"Esc\" to cancel. Row: " + e.RowIndex.ToString();
                dataGridViewTransducerUser[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Red;
            }
            else
            {
                dataGridViewTransducerUser[e.ColumnIndex, e.RowIndex].Style.ForeColor = Color.Black;
                labelUserError.Text = "";
                dataGridViewTransducerUser.Rows[e.RowIndex].ErrorText = "";
            }
            labelSendTransTable.Visible = true;
            buttonSendTables.Visible = true;
        }
        private void dataGridViewNMEA_userDefined_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {

        }

        /*********** SEND ECHOTABLE *****************/

        private void textBoxEchoFreq_Validated(object sender, EventArgs e)
        {
            // Validated fires after focus leaves the box. The return value is dropped here and is
            // used only by the start button.
            validateEchoFreq();
        }
        /// <summary>
        /// Checks the frequency with validateFreq alone, with no separate format step. Each
        /// text-box validator owns one number in nValidationErrIndex, from 1 for frequency to 8 for
        /// fish ratio B. A failure stores that number and its message, and a pass clears
        /// labelEchoErrMsg only if that number is still stored. For example, if Vpp fails (index 2)
        /// and frequency then passes, the index is 2 and not 1, so the Vpp message stays.
        /// </summary>
        private bool validateEchoFreq()
        {
            string errMessg = "";

            errMessg = TableEchosounderColumns.validateFreq(textBoxEchoFreq.Text);
            if (errMessg.Length > 0)
            {
                textBoxEchoFreq.ForeColor = Color.Red;
                labelEchoErrMsg.Text = "Wrong Frequency, " + errMessg;
                nValidationErrIndex = 1;
                return false;
            }
            else
            {
                textBoxEchoFreq.ForeColor = Color.Black;
                if (nValidationErrIndex == 1)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxEchoVpp_Validated(object sender, EventArgs e)
        {
            validateVpp();
        }
        /// <summary>
        /// Vpp is format-checked against the VppIndex column with true, then range-checked only if
        /// the format passed. A failure stores index 2.
        /// </summary>
        private bool validateVpp()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFormat(TableEchosounderColumns.VppIndex, textBoxEchoVpp.Text, true);
            if (errMessg.Length == 0)
            {
                errMessg = TableEchosounderColumns.validateValue(TableEchosounderColumns.VppIndex, textBoxEchoVpp.Text);
            }
            if (errMessg.Length > 0)
            {
                textBoxEchoVpp.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 2;
                return false;
            }
            else
            {
                textBoxEchoVpp.ForeColor = Color.Black;
                if (nValidationErrIndex == 2)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxEchoBottWidht_Validated(object sender, EventArgs e)
        {
            validateBottWidht();
        }
        /// <summary>
        /// Bottom width follows the Vpp pattern with BottomWidthIndex and stores index 3 on
        /// failure.
        /// </summary>
        private bool validateBottWidht()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFormat(TableEchosounderColumns.BottomWidthIndex, textBoxEchoBottWidht.Text, true);
            if (errMessg.Length == 0)
            {
                errMessg = TableEchosounderColumns.validateValue(TableEchosounderColumns.BottomWidthIndex, textBoxEchoBottWidht.Text);
            }
            if (errMessg.Length > 0)
            {
                textBoxEchoBottWidht.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 3;
                return false;
            }
            else
            {
                textBoxEchoBottWidht.ForeColor = Color.Black;
                if (nValidationErrIndex == 3)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxEchoBottDepth_Validated(object sender, EventArgs e)
        {
            validateBottDepth();
        }
        /// <summary>
        /// Bottom depth follows the same pattern with BottomDepthIndex and stores index 4 on
        /// failure.
        /// </summary>
        private bool validateBottDepth()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFormat(TableEchosounderColumns.BottomDepthIndex, textBoxEchoBottDepth.Text, true);
            if (errMessg.Length == 0)
            {
                errMessg = TableEchosounderColumns.validateValue(TableEchosounderColumns.BottomDepthIndex, textBoxEchoBottDepth.Text);
            }
            if (errMessg.Length > 0)
            {
                textBoxEchoBottDepth.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 4;
                return false;
            }
            else
            {
                textBoxEchoBottDepth.ForeColor = Color.Black;
                if (nValidationErrIndex == 4)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxEchoFishWidth_Validated(object sender, EventArgs e)
        {
            validateFishWidth();
        }
        /// <summary>
        /// Fish width is checked against the current bottom width text box, not the grid, so
        /// editing the bottom width changes this result only when this method runs again. A failure
        /// stores index 5.
        /// </summary>
        private bool validateFishWidth()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFishWidth(textBoxEchoFishWidth.Text, textBoxEchoBottWidht.Text);
            if (errMessg.Length > 0)
            {
                textBoxEchoFishWidth.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 5;
                return false;
            }
            else
            {
                textBoxEchoFishWidth.ForeColor = Color.Black;
                if (nValidationErrIndex == 5)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxEchoFishDepth_Validated(object sender, EventArgs e)
        {
            validateFishDepth();
        }
        /// <summary>
        /// Fish depth is checked against the bottom depth text box and stores index 6 on failure.
        /// </summary>
        private bool validateFishDepth()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFishDepth(textBoxEchoFishDepth.Text, textBoxEchoBottDepth.Text);
            if (errMessg.Length > 0)
            {
                textBoxEchoFishDepth.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 6;
                return false;
            }
            else
            {
                textBoxEchoFishDepth.ForeColor = Color.Black;
                if (nValidationErrIndex == 6)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxFishRatio_A_Validated(object sender, EventArgs e)
        {
            validateFishRatio_A();
        }
        /// <summary>
        /// Fish ratio A is checked with the FishOnCountIndex column rules and stores index 7 on
        /// failure.
        /// </summary>
        private bool validateFishRatio_A()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFormat(TableEchosounderColumns.FishOnCountIndex, textBoxFishRatio_A.Text, true);
            if (errMessg.Length == 0)
            {
                errMessg = TableEchosounderColumns.validateValue(TableEchosounderColumns.FishOnCountIndex, textBoxFishRatio_A.Text);
            }
            if (errMessg.Length > 0)
            {
                textBoxFishRatio_A.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 7;
                return false;
            }
            else
            {
                textBoxFishRatio_A.ForeColor = Color.Black;
                if (nValidationErrIndex == 7)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }
        }
        private void textBoxFishRatio_B_Validated(object sender, EventArgs e)
        {
            validateFishRatio_B();
        }
        /// <summary>
        /// Fish ratio B is checked with the FishOffCountIndex column rules and stores index 8 on
        /// failure.
        /// </summary>
        private bool validateFishRatio_B()
        {
            string errMessg = "";
            errMessg = TableEchosounderColumns.validateFormat(TableEchosounderColumns.FishOffCountIndex, textBoxFishRatio_B.Text, true);
            if (errMessg.Length == 0)
            {
                errMessg = TableEchosounderColumns.validateValue(TableEchosounderColumns.FishOffCountIndex, textBoxFishRatio_B.Text);
            }
            if (errMessg.Length > 0)
            {
                textBoxFishRatio_B.ForeColor = Color.Red;
                labelEchoErrMsg.Text = errMessg;
                nValidationErrIndex = 8;
                return false;
            }
            else
            {
                textBoxFishRatio_B.ForeColor = Color.Black;
                if (nValidationErrIndex == 8)
                {
                    labelEchoErrMsg.Text = "";
                    nValidationErrIndex = 0;
                }
                return true;
            }

        }

        /*********************** TRANSDUCER TEST **************************/
        private void textBox_startFreq_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicking the start frequency box clears the preset choice (index -1 with placeholder
            // text) and hides the design frequency panel.
            comboBoxTransdPresets.SelectedIndex = -1;
            comboBoxTransdPresets.Text = "Select preset";
            panelDesignFreq.Visible = false;
        }
        private void buttonSaveTransdTest_Click(object sender, EventArgs e)
        {
            string filename;
            // Measurements are saved only when the dialog returns OK with a non-empty name.
            // RestoreDirectory puts the working directory back afterwards, which the load handler
            // relies on when it builds its folder from Environment.CurrentDirectory.
            saveFileDialogTransdMeasur.InitialDirectory = DEFAULT_USER_MEASURMENT_FILES;
            saveFileDialogTransdMeasur.RestoreDirectory = true;
            DialogResult res = saveFileDialogTransdMeasur.ShowDialog();
            if (res == DialogResult.OK)
            {
                filename = saveFileDialogTransdMeasur.FileName;
                if (filename.Length > 0)
                    msgDispatcher.transducerTest.saveMeasurments(filename);
            }
        }
        private void buttonShowTransFromFile_Click(object sender, EventArgs e)
        {
            string filename;
            // The load folder is built from the current directory rather than from
            // DEFAULT_USER_MEASURMENT_FILES.
            string measurmentsFilesDir = Environment.CurrentDirectory + "\\UserMeasurmentsFiles";
            openFileTransMeassur.InitialDirectory = measurmentsFilesDir;
            openFileTransMeassur.RestoreDirectory = true;
            DialogResult res = openFileTransMeassur.ShowDialog();
            if (res == DialogResult.OK)
            {
                filename = openFileTransMeassur.FileName;
                // A null result leaves the graph unchanged.
                TransducerMeasurments measurments = FileReadWrite.readTransducerMeasurments(filename);
                if (measurments != null)
                {
                    // The first and last FreqMem entries, divided by 10, set the shown X range
                    // after the file's data is added to the graph. For example, entries 1000 and
                    // 2000 give a range of 100 to 200.
                    float start = measurments.FreqMem[0] / 10;
                    float stop = measurments.FreqMem[(measurments.FreqMem.Length - 1)] / 10;
                    trasducerGraphPainter.addMeasurmentsFromFile(measurments);
                    trasducerGraphPainter.setShownRangeX(start, stop);

                }
            }

        }

        private void ETT985Form_Resize(object sender, EventArgs e)
        {
            // The painter can be null if a resize fires before it has been created.
            if (trasducerGraphPainter != null)
                trasducerGraphPainter.resize();

        }

        private void label84_Click(object sender, EventArgs e)
        {

        }

        private void pictureBoxTrasducerGraph_Click(object sender, EventArgs e)
        {

        }
        /**********ABOUT TAB      *******/
        //SCROLL RICH TEXT BOX TO DEST field
        private void labelAbout_Click(object sender, EventArgs e)
        {
            // These jump labels move the caret to fixed character offsets in richTextBox1 and
            // scroll to it. The offsets used by the other labels must change whenever the text
            // before a section changes length.
            richTextBox1.SelectionStart = 0;
            richTextBox1.ScrollToCaret();
        }

        //SCROLL RICH TEXT BOX TO PRODUCT FEATURES field
        private void label73_Click_1(object sender, EventArgs e)
        {
            richTextBox1.SelectionStart = 1451;
            richTextBox1.ScrollToCaret();
        }

        //SCROLL RICH TEXT BOX TO DELIVER CONTENT field
        private void label74_Click(object sender, EventArgs e)
        {
            richTextBox1.SelectionStart = 2117;
            richTextBox1.ScrollToCaret();
        }

        //SCROLL RICH TEXT BOX TO ADDITIONAL INFORMATION field
        private void label75_Click(object sender, EventArgs e)
        {
            richTextBox1.SelectionStart = 3207;
            richTextBox1.ScrollToCaret();
        }

        //SCROLL RICH TEXT BOX TO INFORMATION & CONTACT field
        private void label76_Click(object sender, EventArgs e)
        {
            richTextBox1.SelectionStart = 3336;
            richTextBox1.ScrollToCaret();
        }

        private void textBox_startFreq_TextChanged_1(object sender, EventArgs e)
        {

        }

        private void buttonEchosounderStartEchoSending_Click(object sender, EventArgs e)
        {
            // Validates, converts and sends the echo simulation parameters, then locks the inputs
            // until Stop is pressed.
            bool b;
            int freq, vpp, botW, botD, fishW, fishD, fishR1, fishR2;
            b = true;
            if (checkBoxFishMode.Checked)
            {
                // The && chain stops at the first failing validator, so only that box turns red
                // and only its message shows.
                b =
                    validateEchoFreq()
                    && validateVpp()
                    && validateBottWidht()
                    && validateBottDepth()
                    && validateFishWidth()
                    && validateFishDepth()
                    && validateFishRatio_A()
                    && validateFishRatio_B();
            }
            else
            {
                // Without fish mode the four fish boxes are not checked, and they are later sent
                // as zero.
                b =
                    validateEchoFreq()
                    && validateVpp()
                    && validateBottWidht()
                    && validateBottDepth();

            }
            if (!b)
            {
                MessageBox.Show("Check your parameters");
                return;
            }

            // Each conversion has its own catch so that the message names the bad field. The whole
            // method returns without sending on the first failure.
            try
            {
                float test = RegionalSettings.convertToFloat(textBoxEchoVpp.Text);
                // Vpp is sent in hundredths, so 1.25 becomes 125. The int cast truncates, so
                // digits past the second decimal are dropped (1.257 gives 125).
                vpp = (int)(100f * test);
            }
            catch
            {
                MessageBox.Show("Wrong Vpp parameter");
                return;
            }

            try
            {
                float test = RegionalSettings.convertToFloat(textBoxEchoFreq.Text);
                // Frequency is sent in tenths, so 50.5 becomes 505, with truncation as for Vpp.
                freq = (int)(10f * test);
            }
            catch
            {
                MessageBox.Show("Wrong frequency parameter");
                return;
            }

            try
            {
                // Bottom width is sent unscaled and must be a whole number, because int.Parse
                // rejects decimal text.
                botW = int.Parse(textBoxEchoBottWidht.Text);
            }
            catch
            {
                MessageBox.Show("Wrong bottom width parameter");
                return;
            }

            try
            {
                float test = RegionalSettings.convertToFloat(textBoxEchoBottDepth.Text);
                // Bottom depth is sent in tenths, like frequency.
                botD = (int)(10f * test);
            }
            catch
            {
                MessageBox.Show("Wrong bootom depth parameter");
                return;
            }
            if (checkBoxFishMode.Checked)
            {
                try
                {
                    // Fish width is sent unscaled and, like bottom width, must be a whole number.
                    fishW = int.Parse(textBoxEchoFishWidth.Text);
                }
                catch
                {
                    MessageBox.Show("Wrong fish width parameter");
                    return;
                }
                try
                {
                    float test = RegionalSettings.convertToFloat(textBoxEchoFishDepth.Text);
                    // Fish depth is sent in tenths, like bottom depth.
                    fishD = (int)(10f * test);
                }
                catch
                {
                    MessageBox.Show("Wrong fish depth parameter");
                    return;
                }
                try
                {
                    // The ON and OFF ratio counts are whole numbers sent as typed.
                    fishR1 = int.Parse(textBoxFishRatio_A.Text);
                }
                catch
                {
                    MessageBox.Show("Wrong fish ratio ON parameter");
                    return;
                }
                try
                {
                    fishR2 = int.Parse(textBoxFishRatio_B.Text);
                }
                catch
                {
                    MessageBox.Show("Wrong fish ratio OFF parameter");
                    return;
                }

            }
            else
            {
                fishW = fishD = fishR1 = fishR2 = 0;
            }

            // Inputs are locked only after every conversion has succeeded. Any earlier return
            // leaves the controls editable and sends nothing.
            buttonEchosounderStartEchoSending.Visible = false;

            comboBoxEchosoundPresets.Enabled = false;
            textBoxEchoFreq.Enabled = false;
            checkBoxTrackFreq.Enabled = false;
            textBoxEchoVpp.Enabled =
            textBoxEchoBottWidht.Enabled =
            textBoxEchoBottDepth.Enabled =
            textBoxEchoFishWidth.Enabled =
            textBoxEchoFishDepth.Enabled =
            textBoxFishRatio_A.Enabled =
            textBoxFishRatio_B.Enabled = false;

            buttonStopEcho.Visible = true;

            // The arguments go in this order: fish flag, Vpp, frequency, bottom width, bottom
            // depth, fish width, fish depth, ON count, OFF count.
            msgDispatcher.echoSendButtonPushed(checkBoxFishMode.Checked, vpp, freq, botW, botD, fishW, fishD, fishR1, fishR2);

        }

        /// <summary>
        /// Undoes every lock set when sending started, then tells the dispatcher to stop.
        /// </summary>
        private void buttonStopEcho_Click(object sender, EventArgs e)
        {
            buttonEchosounderStartEchoSending.Visible = true;
            buttonStopEcho.Visible = false;
            comboBoxEchosoundPresets.Enabled = true;
            textBoxEchoFreq.Enabled = true;
            checkBoxTrackFreq.Enabled = true;
            textBoxEchoVpp.Enabled =
            textBoxEchoBottWidht.Enabled =
            textBoxEchoBottDepth.Enabled =
            textBoxEchoFishWidth.Enabled =
            textBoxEchoFishDepth.Enabled =
            textBoxFishRatio_A.Enabled =
            textBoxFishRatio_B.Enabled = true;
            msgDispatcher.echoStopButtonPushed();
        }

        public void readTransducerTableFromDefaultFile()
        {
            // Both grids are detached and both tables emptied before one presets file fills the
            // skipper and user tables. The version string it returns becomes the shown version and
            // appears in the group title.
            dataGridViewTransducerSkipper.DataSource = dataGridViewTransducerUser.DataSource = null;
            dataTableTransducerSkipper.Clear();
            dataTableTransducerUser.Clear();
            shownTransducerTableVersionNumber = textFileWriter.readTransducerFromFile("EttPresets\\PresetsTransducer.tp", dataTableTransducerSkipper, dataTableTransducerUser);
            groupBoxSkiperPresets.Text = "Skipper Presets Version: " + shownTransducerTableVersionNumber;
            updateTransducerPresets();
        }

        private void buttonSaveSkipperTransducer_Click(object sender, EventArgs e)
        {
            string fname = "";

            // Only userPermitions 2 can save skipper transducer presets; any other value does
            // nothing. The wanted version is set to the marker 0.00 before the modal
            // FormGetPresetsVersion2 opens with this form. If it still reads 0.00 after the dialog
            // closes, the save is abandoned.
            if (userPermitions == 2)
            {
                wantedTransducerTableVersionNumber = "0.00";
                new FormGetPresetsVersion2(this, shownTransducerTableVersionNumber, 1).ShowDialog();
                if (wantedTransducerTableVersionNumber == "0.00")
                    return;
                // The chosen version goes into both the group title and the suggested file name,
                // so 1.20 gives PresetsTransducer_R1.20.tp.
                shownTransducerTableVersionNumber = wantedTransducerTableVersionNumber;
                groupBoxSkiperPresets.Text = "Skipper Presets Version: " + shownTransducerTableVersionNumber;

                saveFileDialogTransdSkippPresets.FileName = "PresetsTransducer_R" + shownTransducerTableVersionNumber + ".tp";
                DialogResult dialogRes = saveFileDialogTransdSkippPresets.ShowDialog();
                if (dialogRes == DialogResult.OK)
                {
                    fname = saveFileDialogTransdSkippPresets.FileName;
                    if (fname.Length > 0)
                    {
                        // Only the skipper table is written, with null passed for the user table.
                        // checkVersion then runs whether or not the write succeeded.
                        if (textFileWriter.writeTransducerToFile(shownTransducerTableVersionNumber, fname, dataTableTransducerSkipper, null))
                            MessageBox.Show("Saved presets version " + shownTransducerTableVersionNumber + " to file " + fname);
                        checkVersion(shownTransducerTableVersionNumber);
                    }
                    else
                    {
                        // An OK result with an empty file name reloads the presets list instead of
                        // saving.
                        updateTransducerPresets();
                    }

                }

            }

        }

        /// <summary>
        /// Writes both tables under the currently shown version, with no permission check and no
        /// version prompt.
        /// </summary>
        private void buttonSaveTransducerTable_Click(object sender, EventArgs e)
        {
            string fname="";
            DialogResult dialogRes = saveFileDialogTransdSkippPresets.ShowDialog();
            if (dialogRes == DialogResult.OK)
            {
                fname = saveFileDialogTransdSkippPresets.FileName;
                if (fname.Length > 0)
                {
                    if (textFileWriter.writeTransducerToFile(shownTransducerTableVersionNumber, fname, dataTableTransducerSkipper, dataTableTransducerUser))
                        MessageBox.Show("Saved user presets to file " + fname);
                }
                else
                {
                    updateTransducerPresets();
                }
            }
        }

        private void checkVersion(string version)
        {
            // Nothing changes when the PC table version is empty or no version is given.
            if (Version.PC_transdTableVersion == "" || version == null)
                return;
            // When compareVersionsNumbers returns 1 for the PC version and the given version, the
            // upgrade button shows with the PC version. Any other result hides it.
            if (Version.compareVersionsNumbers(Version.PC_transdTableVersion, version) == 1)
            {
                buttonUpdateLastTransdVersion.Text = "Upgrade Skipper table to " + Version.PC_transdTableVersion;
                buttonUpdateLastTransdVersion.Visible = true;
            }
            else
            {
                buttonUpdateLastTransdVersion.Visible = false;
            }

        }

        public override void checkTransducerTableVersion()
        {

            // Invoke runs the check on the UI thread and blocks the caller until it finishes, so
            // this override can be called from another thread.
            this.Invoke(new MethodInvoker(() =>
            {
                checkVersion(shownTransducerTableVersionNumber);
            }));

        }

        /// <summary>
        /// Searches the Title column row by row and returns the first exact, case-sensitive match,
        /// or null when no row matches.
        /// </summary>
        private DataRow getRow(DataTable ettTable, string title)
        {
            int i;
            DataRow row;
            for (i = 0; i < ettTable.Rows.Count; i++)
            {
                row = ettTable.Rows[i];
                if ((string)row["Title"] == title)
                {
                    return row;
                }
            }
            return null;
        }

        private void buttonSaveEchoUsersPresets_Click(object sender, EventArgs e)
        {
            string errmessg;
            // The whole user table is checked before writing. Any returned message is shown, and
            // nothing is saved.
            errmessg = TableEchosounderColumns.validateFormat(dataTableEchosounderUser, false);
            if (errmessg.Length > 0)
            {
                MessageBox.Show(errmessg);
                return;
            }
            // User presets are always written under version 0.00, then reread so that the combo
            // box and grids match the file.
            textFileWriter.writeEchoPresetsToFile("0.00", "EttPresets\\UserPresetsEchosounder.ep", dataTableEchosounderUser);
            readEchosounderPresets();
        }

        private void buttonSaveEchoSkipperPresets_Click(object sender, EventArgs e)
        {
            string errmessg;

            // Skipper presets are checked with true. Without userPermitions 2 they are saved under
            // the current shown version with no prompt.
            errmessg = TableEchosounderColumns.validateFormat(dataTableEchosounderSkipper, true);
            if (errmessg.Length > 0)
            {
                MessageBox.Show(errmessg);
                return;
            }
            if (userPermitions == 2)
            {
                wantedEchoTableVersionNumber = "0.00";
                // Uses the same 0.00 marker check as the transducer save, with 2 instead of 1 as
                // the dialog's last argument.
                new FormGetPresetsVersion2(this, shownEchoTableVersionNumber, 2).ShowDialog();
                if (wantedEchoTableVersionNumber == "0.00")
                    return;
                shownEchoTableVersionNumber = wantedEchoTableVersionNumber;
                groupBox19.Text = "Skipper Echosounder Simulator Presets: " + shownEchoTableVersionNumber;
            }
            textFileWriter.writeEchoPresetsToFile(shownEchoTableVersionNumber, "EttPresets\\PresetsEchosounder.ep", dataTableEchosounderSkipper);
            readEchosounderPresets();
        }
        public override void readEchosounderPresets()
        {

            // The combo box lists user preset titles first, then skipper titles, each in table
            // order. For example, 3 user rows and 2 skipper rows put the user presets at indexes 0
            // to 2 and the skipper presets at 3 and 4.
            comboBoxEchosoundPresets.Items.Clear();
            // The grids are unbound while refilled, as for the transducer presets file.
            dataGridViewEchoSkipper.DataSource = dataGridViewEchoUser.DataSource = null;
            dataTableEchosounderSkipper.Clear();
            dataTableEchosounderUser.Clear();

            textFileWriter.readEchoPresetsFromFile("EttPresets\\UserPresetsEchosounder.ep", dataTableEchosounderUser);
            DataRow row;
            for (int i = 0; i < dataTableEchosounderUser.Rows.Count; i++)
            {
                row = dataTableEchosounderUser.Rows[i];
                comboBoxEchosoundPresets.Items.Add((String)row[(TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex])]);
            }

            // Only the skipper file's version is kept. Both grids are rebound to their binding
            // sources after both files have been read.
            string ver = textFileWriter.readEchoPresetsFromFile("EttPresets\\PresetsEchosounder.ep", dataTableEchosounderSkipper);
            dataGridViewEchoSkipper.DataSource = bindingSourceEchosounderSkipper;
            dataGridViewEchoUser.DataSource = bindingSourceEchosounderUser;
            groupBox19.Text = "Skipper Echosounder Simulator Presets " + ver;
            shownEchoTableVersionNumber = ver;
            for (int i = 0; i < dataTableEchosounderSkipper.Rows.Count; i++)
            {
                row = dataTableEchosounderSkipper.Rows[i];
                comboBoxEchosoundPresets.Items.Add((String)row[TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex]]);
            }
        }

        /*************** DATAGRID KEY AND CLICK *********************/
        private void dataGridViewEchoSkipper_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // userPermitions 2 turns editing on in the skipper grid's context menu. The user
                // grids always pass false and the predefined NMEA grid passes true.
                bool readOnly = true;
                if (userPermitions == 2)
                    readOnly = false;
                // The grid and table are stored before common_RowHeaderMouseClick runs, so later
                // menu actions act on the grid that was clicked. Only right clicks do anything.
                currentDataGridView = dataGridViewEchoSkipper;
                currentDataTable = dataTableEchosounderSkipper;
                common_RowHeaderMouseClick(dataGridViewEchoSkipper, e.RowIndex, e.X, e.Y, readOnly);
            }
        }

        private void dataGridViewEchoUser_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                currentDataGridView = dataGridViewEchoUser;
                currentDataTable = dataTableEchosounderUser;
                common_RowHeaderMouseClick(dataGridViewEchoUser, e.RowIndex, e.X, e.Y, false);
            }
        }

        private void dataGridViewNMEA_userDefined_RowHeaderMouseClick_1(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The user-defined NMEA grid always opens its row menu in editable mode.
                currentDataGridView = dataGridViewNMEA_userDefined;
                currentDataTable = dataTableNmeaUserDefined;
                common_RowHeaderMouseClick(dataGridViewNMEA_userDefined, e.RowIndex, e.X, e.Y, false);
            }
        }

        private void dataGridViewNmeaPredef_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                currentDataGridView = dataGridViewPredefined;
                currentDataTable = dataTableNmeaPredefined;
                // The predefined NMEA grid always opens its row menu read-only.
                common_RowHeaderMouseClick(dataGridViewPredefined, e.RowIndex, e.X, e.Y, true);
            }
        }

        private void dataGridViewTransducerSkipper_RowHeaderMouseClick_1(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // As with the echosounder skipper grid, editing is allowed only for userPermitions
                // 2.
                bool readOnly = true;
                if (userPermitions == 2)
                    readOnly = false;
                currentDataGridView = dataGridViewTransducerSkipper;
                currentDataTable = dataTableTransducerSkipper;
                common_RowHeaderMouseClick(dataGridViewTransducerSkipper, e.RowIndex, e.X, e.Y, readOnly);
            }
        }

        private void dataGridViewTransducerUser_RowHeaderMouseClick_1(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The user transducer grid always opens its row menu in editable mode.
                currentDataGridView = dataGridViewTransducerUser;
                currentDataTable = dataTableTransducerUser;
                common_RowHeaderMouseClick(dataGridViewTransducerUser, e.RowIndex, e.X, e.Y, false);
            }
        }
    }
}
