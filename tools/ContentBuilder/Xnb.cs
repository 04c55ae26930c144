using System.Text;

namespace ContentBuilder;

/// <summary>Reader type names written into the .xnb reader table (MonoGame 3.8.3 resolves them with
/// Type.GetType from MonoGame.Framework, so the game's readers carry ", Syriren").</summary>
static class ReaderNames
{
    const string NS = "Microsoft.Xna.Framework.Content.";
    const string LIST = NS + "ListReader`1";

    // MonoGame built-ins
    public const string Texture2D = NS + "Texture2DReader";
    public const string SpriteFont = NS + "SpriteFontReader";
    public const string SoundEffect = NS + "SoundEffectReader";
    public const string String = NS + "StringReader";
    public const string Int32 = NS + "Int32Reader";
    public const string Single = NS + "SingleReader";
    public const string Boolean = NS + "BooleanReader";
    public const string Char = NS + "CharReader";
    public const string Vector2 = NS + "Vector2Reader";
    public const string Vector3 = NS + "Vector3Reader";
    public const string Rectangle = NS + "RectangleReader";
    public const string Color = NS + "ColorReader";
    /// <summary>
    /// These names must match exactly what Type.GetType resolves at load time, including the
    /// assembly name inside the brackets.
    /// </summary>
    public const string ListString = LIST + "[[System.String, System.Private.CoreLib]]";
    public const string ListChar = LIST + "[[System.Char, System.Private.CoreLib]]";
    public const string ListRectangle = LIST + "[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]";
    public const string ListVector3 = LIST + "[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]";

    // the game's readers (assembly "Syriren")
    const string GAME_ASSEMBLY = ", Syriren";
    public const string Scene = "Syriren.Engine.Scene.SceneReader" + GAME_ASSEMBLY;
    public const string GameObjectData = "Syriren.Engine.Graphics.Playfield.GameObjectDataReader" + GAME_ASSEMBLY;
    public const string PropertyData = "Syriren.Engine.PropertyDataReader" + GAME_ASSEMBLY;
    public const string EditorObject = "Syriren.Engine.EditorObjectReader" + GAME_ASSEMBLY;
    public const string GameFont = "Syriren.Engine.Graphics.Font.GameFontReader" + GAME_ASSEMBLY;
    /// <summary>
    /// In reflection type names, '+' separates a nested type from the type that contains it.
    /// </summary>
    public const string GameObjectLayer = "Syriren.Engine.Graphics.Playfield.GameObjectLayer+GameObjectLayerReader" + GAME_ASSEMBLY;
    public const string Layer = "Syriren.Engine.Graphics.Playfield.LayerReader" + GAME_ASSEMBLY;
    public const string TileLayer = "Syriren.Engine.Graphics.Playfield.TileLayerReader" + GAME_ASSEMBLY;
    public const string Playfield = "Syriren.Engine.Graphics.Playfield.PlayfieldReader" + GAME_ASSEMBLY;
    public const string AnimData = "Syriren.Engine.Graphics.Animations.AnimatedObject2dDataReader" + GAME_ASSEMBLY;
    public const string ListPropertyData = LIST + "[[Syriren.Engine.PropertyData" + GAME_ASSEMBLY + "]]";
    public const string ListGameObjectData = LIST + "[[Syriren.Engine.Graphics.Playfield.GameObjectLayer+GameObjectData" + GAME_ASSEMBLY + "]]";
    public const string ListLayer = LIST + "[[Syriren.Engine.Graphics.Playfield.Layer" + GAME_ASSEMBLY + "]]";
}

/// <summary>
/// Writes one .xnb: 'X','N','B','d', version 5, flags 0, int32 file size, 7-bit reader count,
/// {string name, int32 version 0}*, 7-bit shared resource count (0), 7-bit primary reader index, payload.
/// Readers are registered on first use; indices are 1-based as in ContentReader.ReadObject.
/// </summary>
sealed class XnbWriter
{
    readonly List<string> m_readers = new();
    readonly Dictionary<string, int> m_index = new();
    readonly MemoryStream m_body = new();
    readonly int m_primary;
    public readonly BinaryWriter Writer;

    public XnbWriter(string primaryReader)
    {
        // BinaryWriter writes strings with a 7-bit length prefix, and passing false leaves out the
        // UTF-8 byte order mark.
        Writer = new BinaryWriter(m_body, new UTF8Encoding(false));
        // The table is empty when the constructor runs, so the primary reader always gets index 1.
        m_primary = Reg(primaryReader);
    }

    /// <summary>Puts a reader in the table (needed for value-type list elements, ReadRawObject bases) and returns its 1-based index.</summary>
    public int Reg(string reader)
    {
        if (!m_index.TryGetValue(reader, out int i))
        {
            m_readers.Add(reader);
            // Taking the index as the count after the add keeps indices 1-based, leaving 0 free
            // for null.
            i = m_readers.Count;
            m_index[reader] = i;
        }
        return i;
    }

    /// <summary>ReadObject&lt;T&gt;() prefix: 7-bit reader index (also for value types).</summary>
    public void Obj(string reader) => Writer.Write7BitEncodedInt(Reg(reader));

    /// <summary>ListReader element prefix for reference-type elements: one byte reader index.</summary>
    public void Elem(string reader)
    {
        int i = Reg(reader);
        // A 7-bit encoded value up to 127 is a single byte equal to the value, so a plain byte
        // matches what the reader expects only up to that limit.
        if (i > 127) throw new InvalidOperationException("too many readers");
        Writer.Write((byte)i);
    }

    /// <summary>
    /// A null string is written as an empty string.
    /// </summary>
    public void Str(string s) => Writer.Write(s ?? "");
    public void I32(int v) => Writer.Write(v);
    public void F32(float v) => Writer.Write(v);
    public void Bool(bool v) => Writer.Write(v);
    /// <summary>
    /// Needs at least four ints, written in array order.
    /// </summary>
    public void Rect(int[] r) { Writer.Write(r[0]); Writer.Write(r[1]); Writer.Write(r[2]); Writer.Write(r[3]); }

    public byte[] ToArray()
    {
        Writer.Flush();
        var head = new MemoryStream();
        var h = new BinaryWriter(head, new UTF8Encoding(false));
        h.Write((byte)'X'); h.Write((byte)'N'); h.Write((byte)'B'); h.Write((byte)'d');
        h.Write((byte)5);
        h.Write((byte)0);
        h.Write(0); // total size, patched below
        h.Write7BitEncodedInt(m_readers.Count);
        // Each reader name is followed by an int32 reader version, always 0 here.
        foreach (var r in m_readers) { h.Write(r); h.Write(0); }
        // Shared resources are never written, so this count is always 0.
        h.Write7BitEncodedInt(0);
        h.Write7BitEncodedInt(m_primary);
        h.Flush();
        var body = m_body.ToArray();
        var all = new byte[head.Length + body.Length];
        head.ToArray().CopyTo(all, 0);
        body.CopyTo(all, (int)head.Length);
        // The size field sits at byte offset 6, after the four magic bytes, the version byte and
        // the flags byte. It counts the whole file including the header, e.g. a 40-byte header
        // plus a 100-byte body gives 140.
        BitConverter.GetBytes(all.Length).CopyTo(all, 6);
        return all;
    }

    // ---- shared payloads -------------------------------------------------------------------

    /// <summary>Texture2DReader payload: SurfaceFormat.Color, w, h, 1 level, byte count, RGBA (premultiplied).</summary>
    public static void TexturePayload(BinaryWriter w, Canvas c)
    {
        // For RGBA pixels the byte count is W*H*4, e.g. 16x16 gives 1024.
        w.Write(0);
        w.Write(c.W);
        w.Write(c.H);
        w.Write(1);
        w.Write(c.Pixels.Length);
        w.Write(c.Pixels);
    }

    public static byte[] Texture(Canvas c)
    {
        var x = new XnbWriter(ReaderNames.Texture2D);
        TexturePayload(x.Writer, c);
        return x.ToArray();
    }

    /// <summary>obj&lt;List&lt;PropertyData&gt;&gt;: PropertyData is a struct, so its reader sits in the table and elements are raw
    /// (str Name, obj&lt;object&gt; value).</summary>
    public void PropertyList(List<Prop> props)
    {
        Obj(ReaderNames.ListPropertyData);
        // The struct's elements are written raw with no prefix, but its reader still has to be
        // listed in the table.
        Reg(ReaderNames.PropertyData);
        I32(props.Count);
        foreach (var p in props)
        {
            Str(p.Name);
            Value(p);
        }
    }

    /// <summary>obj&lt;object&gt;: 7-bit index of the value's reader, then the value.</summary>
    public void Value(Prop p)
    {
        switch (p.Kind)
        {
            // Index 0 is the null marker, so no reader is registered and no value follows.
            case "Null": Writer.Write7BitEncodedInt(0); break;
            case "Int32": Obj(ReaderNames.Int32); I32(p.I); break;
            case "Single": Obj(ReaderNames.Single); F32(p.F[0]); break;
            case "Boolean": Obj(ReaderNames.Boolean); Bool(p.B); break;
            case "String": Obj(ReaderNames.String); Str(p.S); break;
            case "Vector2": Obj(ReaderNames.Vector2); F32(p.F[0]); F32(p.F[1]); break;
            case "Vector3": Obj(ReaderNames.Vector3); F32(p.F[0]); F32(p.F[1]); F32(p.F[2]); break;
            case "Rectangle": Obj(ReaderNames.Rectangle); Rect(p.R); break;
            // Write(byte[]) adds no length prefix, so C must hold exactly four bytes in R,G,B,A
            // order.
            case "Color": Obj(ReaderNames.Color); Writer.Write(p.C); break;
            default: throw new InvalidOperationException("kind " + p.Kind);
        }
    }
}

/// <summary>A typed property value (PropertyData).</summary>
sealed class Prop
{
    public string Name, Kind, S;
    public int I;
    public bool B;
    public float[] F;
    public int[] R;
    public byte[] C; // R,G,B,A

    public override string ToString() => Name + ":" + Kind;
}
