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
                    string numStr = args[i].Substring("-scale=".Length);
                    int.TryParse(numStr, out int num);
                    if (num > 0)
                    {
                        Renderer.ForcedScale = (float)num;
                    }
                }
            }
        }
    }
}
