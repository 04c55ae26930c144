using System.IO;

namespace Syriren.Engine.Save
{
    /// <summary>
    /// What SaveSystemBase writes to and reads from the save file: the game's save overrides Write and Read.
    /// </summary>
    public class SaveBase
    {
        public virtual void Write(BinaryWriter i_writer)
        {
        }

        public virtual void Read(BinaryReader i_reader)
        {
        }
    }
}
