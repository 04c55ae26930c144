/*
 * Static assertion entry point that receives a condition and message and ignores both.
 */
namespace Syriren.System.Utilities
{
    public static class Assert
    {
        public static void Throw(bool assertCondition, string message)
        {
        }
    }
}
