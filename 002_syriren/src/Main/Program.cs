/*
 * Parses command-line switches into static settings, then creates and runs the game. Parsing comes
 * first so the settings are already in place when the game object is built.
 */
using System;
using Syriren.Engine.Graphics;

namespace Syriren
{
    static class Program
    {
        static void Main(string[] args)
        {
            ParamManager.ParseParams(args);

            using (SyrirenGame game = new SyrirenGame())
            {
                game.Run();
            }
        }
    }

    public static class ParamManager
    {
        public static void ParseParams(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i].ToLower() == "-windowed")
                {
                    SyrirenGame.StartWindowed = true;
                }
                else if (args[i].ToLower().StartsWith("-scale="))
                {
                    string scaleText = args[i].Substring("-scale=".Length);
                    // TryParse leaves scale at 0 when parsing fails, so non-numeric or
                    // non-positive values are ignored: "-scale=3" forces 3.0, while "-scale=abc"
                    // or "-scale=0" leaves the renderer unchanged.
                    int.TryParse(scaleText, out int scale);
                    if (scale > 0)
                    {
                        Renderer.ForcedScale = (float)scale;
                    }
                }
            }
        }
    }
}
