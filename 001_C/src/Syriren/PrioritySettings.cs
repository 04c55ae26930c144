/*
 * Defines the ordered render priority levels for game objects, plus a table that maps each level
 * to a render depth value. The table is indexed by the enum's integer value.
 */
namespace Syriren
{
    public class PrioritySettings
    {
        public enum Priority
        {
            Unset = 0,
            UnderPlayfield,
            BottomMost,
            Bottom,
            Default,
            Top,
            TopMost,
            OverPlayfield,

            /// <summary>
            /// Count equals the number of levels above it (8), which is also the length of
            /// RENDER_PRIORITY.
            /// </summary>
            Count,
        }

        public const float RENDER_PRIORITY_RANGE = 0.2f;

        /// <summary>
        /// Entries run in enum order. Each middle level gets 0.2 times its distance below TopMost:
        /// BottomMost is 0.2*(6-2)=0.8, Bottom 0.6, Default 0.4 and Top 0.2. The levels at either
        /// end stay at 0.
        /// </summary>
        public readonly static float[] RENDER_PRIORITY =
        {
            0.0f,   // Unset
            0.0f,   // Under Playfield
            0.0f + (RENDER_PRIORITY_RANGE * (Priority.TopMost - Priority.BottomMost)),         // Bottom Most
            0.0f + (RENDER_PRIORITY_RANGE * (Priority.TopMost - Priority.Bottom)),         // Bottom
            0.0f + (RENDER_PRIORITY_RANGE * (Priority.TopMost - Priority.Default)),         // Default
            0.0f + (RENDER_PRIORITY_RANGE * (Priority.TopMost - Priority.Top)),         // Top
            0.0f,  // Top Most
            0.0f,  // Over Playfield
        };
    }
}
