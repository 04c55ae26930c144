/*
 * Static trace entry point whose WriteLine accepts a message and discards it.
 */
namespace Syriren.System.Utilities
{
    public static class Trace
    {
        public static void WriteLine(string i_sMessage)
        {
        }
    }
}
