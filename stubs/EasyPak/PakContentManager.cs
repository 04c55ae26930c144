// STAND-IN for EasyPak's PakContentManager (a ContentManager reading assets packed in one big file).
// EasyPak is not available here. The game uses it only when Constants.USEBIGFILE is true (LoadingScreen),
// and that constant is false: this class only lets that code compile. It reads assets like a plain
// ContentManager rooted at the pak file's folder.
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace EasyPak
{
    public class PakContentManager : ContentManager
    {
        public PakContentManager(IServiceProvider i_services, string i_sPakFilename)
            : base(i_services, Path.GetDirectoryName(i_sPakFilename))
        {
        }
    }
}
