/*
 * Two static strings, arg0 and arg1, start empty and are writable from anywhere.
 */
namespace GALTAVEX
{
    public class ProgramParams
    {
        public static string arg0 = "";
        public static string arg1 = "";
    }
}
