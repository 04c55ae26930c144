/*
 * Holds an empty file list, so iterating Files does nothing.
 */
namespace Syriren.Game.Data
{
    using global::System;
    using global::System.Collections.Generic;

    public class LoadingHeader
    {
        public static readonly string[] Files = new string[] { };
    }
}
