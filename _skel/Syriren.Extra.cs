namespace Mogade { public enum LeaderboardScope { Daily = 1, Weekly = 2, Overall = 3, Yesterday = 4 } }
namespace EasyPak { public class PakContentManager : Microsoft.Xna.Framework.Content.ContentManager { public PakContentManager(System.IServiceProvider s, string f) : base(s) { } } }
