/*
 * Serves resources as static properties computed on every read instead of loaded from a resource
 * file: the help getters return fixed RTF markup, and each image getter calls Blank, so every
 * access gives a new bitmap that the caller owns and may dispose.
 */
using System.Drawing;

namespace GALTAVEX.Properties
{
    /// <summary>
    /// The program's resources: the RTF help texts, and blank placeholder images where the
    /// artwork is missing.
    /// </summary>
    internal static class Resources
    {
        internal static string HelpETT
        {
            get
            {
                // Each verbatim piece ends with \par, a paragraph break, and the final brace
                // closes the group opened by \rtf1; \fs20 sets the size in half-points, so the
                // text is 10 point Arial.
                return @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 {\b ETT985 Echosounder and Transducer Tester}\par\par "
                    + @"{\b Setup:} the tester is searched on the COM ports when this window opens; Retry searches again. Enter the activation codes and save them.\par "
                    + @"{\b Echo simulator:} choose a preset or enter the values, then Start echo; the results are checked against the limits.\par "
                    + @"{\b Transducer test:} choose a preset, then Start; the impedance sweep is drawn and evaluated. Save, show, export or print the measurement.\par "
                    + @"{\b Tables:} edit, save and send the transducer and echosounder presets.\par "
                    + @"{\b NMEA:} read, edit, save and send the NMEA sentences.\par }";
            }
        }

        internal static string Loading_in_new_files_from_SKIPPER
        {
            get
            {
                // Verbatim strings keep backslashes as written, so the doubled backslash reaches
                // RTF as an escaped backslash and shows as a single one in the folder path.
                return @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 {\b Loading in new files from SKIPPER}\par\par "
                    + @"Press the upgrades button to see the new preset tables, transducer measurements and software that SKIPPER offers. "
                    + @"Click Download on a row: a preset table replaces the current one (the old one is kept under backup\\EttPresets) and is read in again.\par }";
            }
        }

        internal static Bitmap openFile { get { return Blank(); } }
        internal static Bitmap CD401_MR2 { get { return Blank(); } }
        internal static Bitmap ProductChoices { get { return Blank(); } }
        internal static Bitmap NotFound { get { return Blank(); } }
        internal static Bitmap NotPreset { get { return Blank(); } }
        internal static Bitmap a { get { return Blank(); } }
        internal static Bitmap Conn_err { get { return Blank(); } }

        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
