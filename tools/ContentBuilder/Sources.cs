/*
 * Turns text and JSON source descriptions into binary content files, one method per source kind.
 * Each method checks its input, throws SourceError (with a line number where known) on bad data,
 * and writes fields through XnbWriter in the order the matching reader consumes them, then passes
 * the bytes to Emit or Put. Tile layers and animations record what they need from each texture in
 * the shared m_texNeeds map; GenerateNeededTextures later draws placeholder sheets for needed
 * textures that no source produced, so it only sees complete needs once every source has run.
 * Asset names are collected through Ref and compared against all outputs by CheckReferences. The
 * JSON helpers at the end read typed values with defaults and throw on the wrong kind.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace ContentBuilder;

/// <summary>One method per source kind; each writes exactly the layout its reader reads.</summary>
sealed partial class Builder
{
    // =============================================================================================
    // String table -> List<string>: int32 n · n × (byte StringReader index · string)

    void StringTable(string rel, string asset, string text)
    {
        // Sorted by id; the written list is dense from 0 to the largest id, so gaps become empty
        // strings. For example, ids 0, 2 and 5 give a list of 6, with entries 1, 3 and 4 empty.
        var table = new SortedDictionary<int, string>();
        int lineNo = 0;
        foreach (var raw in text.Split('\n'))
        {
            // Counts every physical line, including blank and comment lines, so SourceError line
            // numbers match the file as seen in an editor.
            lineNo++;
            // Splitting on '\n' leaves the '\r' of CRLF files at the end of each line; removing it
            // keeps it out of both the id and the text.
            string line = raw.TrimEnd('\r');
            // A byte-order mark can only appear at the very start of the text, so it is stripped
            // from the first line alone.
            if (lineNo == 1) line = line.TrimStart('\uFEFF');
            // '#' marks a comment only in the first column; an indented '#' line reaches the id
            // parser and fails there.
            if (line.Trim().Length == 0 || line.StartsWith('#')) continue;
            int tab = line.IndexOf('\t');
            // A line without a tab is an id alone and gets an empty string as its value.
            string idText = tab < 0 ? line : line.Substring(0, tab);
            // NumberStyles.None rejects signs, so "-1" and "+3" fail; the Trim allows spaces
            // around the id before the tab.
            if (!int.TryParse(idText.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int id))
                throw new SourceError($"expected \"id<TAB>text\", got \"{Clip(line)}\"", lineNo);
            // Duplicates are checked before the size limit, so a repeated huge id is reported as a
            // duplicate.
            if (table.ContainsKey(id)) throw new SourceError($"id {id} appears twice", lineNo);
            // The bound keeps the written list small: the count is the largest id plus one, so id
            // 100000 alone already writes 100001 entries.
            if (id > 100000) throw new SourceError($"id {id} is implausibly large", lineNo);
            string value = tab < 0 ? "" : Unescape(line.Substring(tab + 1));
            table[id] = value;
            // Values shaped like asset paths are recorded as soft references, which
            // CheckReferences reports with a milder warning.
            if (LooksLikeAssetPath(value)) Ref(value, $"string {id}", rel, soft: true);
        }
        // Max + 1 rather than Count, because ids need not be contiguous.
        int count = table.Count == 0 ? 0 : table.Keys.Max() + 1;
        var x = new XnbWriter(ReaderNames.ListString);
        x.I32(count);
        for (int i = 0; i < count; i++)
        {
            // Each element is preceded by the String reader's index, as the list layout requires.
            x.Elem(ReaderNames.String);
            x.Str(table.TryGetValue(i, out var s) ? s : "");
        }
        Emit(rel, asset, x.ToArray());
    }

    /// <summary>\n \t \\ escapes, except in a text without spaces, which is taken literally: asset paths such as
    /// 2d\Level\Scene2d\World5\netherworld01 must keep their backslashes.</summary>
    static string Unescape(string s)
    {
        // Text without a backslash has nothing to unescape; text without a space is kept literal.
        // So "a\nb" stays as written, while "line one\nline two" gets a real newline.
        if (s.IndexOf('\\') < 0 || !s.Contains(' ')) return s;
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            // A backslash at the very end has no following character and is appended as it is.
            if (c == '\\' && i + 1 < s.Length)
            {
                char n = s[i + 1];
                if (n == 'n') { sb.Append('\n'); i++; continue; }
                if (n == 't') { sb.Append('\t'); i++; continue; }
                if (n == '\\') { sb.Append('\\'); i++; continue; }
            }
            sb.Append(c);   // any other backslash stays (asset paths: 2d\Animations\...)
        }
        return sb.ToString();
    }

    /// <summary>
    /// Used to spot asset names inside strings: at least three characters, at least one backslash,
    /// and only letters, digits, '\', '_', '-' and '.'. For example "2d\Fx\spark_01" matches, while
    /// "2d/Fx/spark" (no backslash) and any text with a space do not.
    /// </summary>
    static bool LooksLikeAssetPath(string s) =>
        s.Length > 2 && s.Contains('\\') && !s.Contains(' ') && !s.Contains('\n') &&
        s.All(c => char.IsLetterOrDigit(c) || c is '\\' or '_' or '-' or '.');

    /// <summary>
    /// Shortens quoted source text in error messages to 60 characters plus an ellipsis.
    /// </summary>
    static string Clip(string s) => s.Length > 60 ? s.Substring(0, 60) + "…" : s;

    // =============================================================================================
    // Scene2d (SceneReader): str PlayfieldPath · int32 TypeOfLevel · float X, Y (Offset) · obj<Color> ·
    //   str HUDType · str SceneMusicCue · bool UseEarclip · obj<List<GameObjectData>>
    //   GameObjectData elements: byte index(GameObjectDataReader) · str template-or-class · obj<List<PropertyData>>

    static readonly string[] LEVEL_TYPES = { "None", "Level", "Boss", "Bonus", "Shop", "Frontend", "Editor", "SacredPlace", "Mountain", "Ice" };

    /// <summary>
    /// Writes a Scene file in SceneReader order; every key is optional. The file may embed a
    /// playfield, which becomes its own output, and brick grids, which expand into ordinary
    /// objects.
    /// </summary>
    void Scene(string rel, string asset, JsonElement j)
    {
        // Unknown keys only produce warnings; a non-object root throws.
        Known(j, rel, "playfield", "levelType", "offset", "background", "hud", "music", "useEarclip", "objects", "grid");
        string playfield = "";
        if (j.TryGetProperty("playfield", out var pf))
        {
            // An inline playfield object is built as a separate asset named "<asset>_Playfield",
            // and the scene stores that name; a string names an existing asset and becomes a hard
            // reference.
            if (pf.ValueKind == JsonValueKind.Object)
            {
                playfield = asset + "_Playfield";
                Emit(rel, playfield, PlayfieldXnb(rel, playfield, pf));
            }
            else
            {
                playfield = AsString(pf, "playfield");
                Ref(playfield, "playfield", rel);
            }
        }
        int levelType = 0;
        if (j.TryGetProperty("levelType", out var lt))
        {
            // A number is written as given; a name maps to its index in LEVEL_TYPES, e.g. "Boss"
            // becomes 2.
            if (lt.ValueKind == JsonValueKind.Number) levelType = lt.GetInt32();
            else
            {
                levelType = Array.IndexOf(LEVEL_TYPES, AsString(lt, "levelType"));
                if (levelType < 0) throw new SourceError($"levelType must be one of {string.Join(", ", LEVEL_TYPES)} or a number");
            }
        }
        // Default offset is (16, 0) and default background is opaque black, held as R, G, B, A
        // bytes.
        float[] offset = j.TryGetProperty("offset", out var o) ? Floats(o, 2, "offset") : new float[] { 16, 0 };
        byte[] bg = j.TryGetProperty("background", out var bge) ? ColorBytes(bge, "background") : new byte[] { 0, 0, 0, 255 };
        string music = Str(j, "music", "");
        // The music cue is written without an extension, but the reference is checked against
        // "<music>.wav", the name Music and MusicFromList produce.
        if (music != "") Ref(music + ".wav", "music", rel);

        // Holds objects in write order: explicit objects first, then grid cells in grid, row and
        // column order.
        var entries = new List<(string template, List<Prop> props)>();
        int n = 0;
        if (j.TryGetProperty("objects", out var oe))
            foreach (var ob in oe.EnumerateArray())
            {
                // where becomes a path such as "objects[3]" used as the prefix of error messages.
                string where = $"objects[{n++}]";
                Known(ob, rel, "template", "class", "name", "position", "properties");
                // "template" wins when both keys are present; a name containing a slash is later
                // treated as an asset reference.
                string template = Str(ob, "template", null) ?? Str(ob, "class", null)
                                  ?? throw new SourceError($"{where}: needs \"template\" (asset) or \"class\"");
                var props = new List<Prop>();
                // Name and Position are added ahead of the "properties" entries, so they are
                // always the first two properties when present.
                if (ob.TryGetProperty("name", out var nm)) props.Add(new Prop { Name = "Name", Kind = "String", S = AsString(nm, where + ".name") });
                if (ob.TryGetProperty("position", out var p))
                {
                    // Accepts 2 or 3 numbers; a missing z becomes 0.
                    var v = Floats(p, -1, where + ".position");
                    props.Add(new Prop { Name = "Position", Kind = "Vector3", F = new[] { v[0], v[1], v.Length > 2 ? v[2] : 0 } });
                }
                props.AddRange(Props(ob, where, rel));
                entries.Add((template, props));
            }
        if (j.TryGetProperty("grid", out var ge))
        {
            // "grid" may be one object or an array. With several grids each gets a name prefix
            // "1_", "2_"…, so cells at the same row and column in different grids get different
            // names; a single grid gets no prefix.
            var grids = ge.ValueKind == JsonValueKind.Array ? ge.EnumerateArray().ToList() : new List<JsonElement> { ge };
            for (int g = 0; g < grids.Count; g++)
                Grid(rel, grids[g], grids.Count > 1 ? $"grid[{g}]" : "grid", grids.Count > 1 ? $"{g + 1}_" : "", entries);
        }

        // Names must be unique without regard to case across objects and grid cells; objects
        // without a name are not checked. Only the first String property called "Name" counts.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (template, props) in entries)
        {
            var name = props.FirstOrDefault(p => p.Name == "Name" && p.Kind == "String");
            if (name != null && !names.Add(name.S)) throw new SourceError($"two objects are named \"{name.S}\"");
            // Plain class names are not checked; only templates written as paths are recorded as
            // references.
            if (template.Contains('\\') || template.Contains('/')) Ref(template, name != null ? $"object {name.S}" : "objects", rel);
        }

        var x = new XnbWriter(ReaderNames.Scene);
        x.Str(playfield);
        x.I32(levelType);
        x.F32(offset[0]);
        x.F32(offset[1]);
        // The colour is written as an object marker followed by four raw bytes in R, G, B, A
        // order.
        x.Obj(ReaderNames.Color);
        x.Writer.Write(bg);
        x.Str(Str(j, "hud", ""));
        x.Str(music);
        // useEarclip defaults to true when absent.
        x.Bool(Bool(j, "useEarclip", true));
        x.Obj(ReaderNames.ListGameObjectData);
        // The element count comes first, then each object's reader index, template and property
        // list.
        x.I32(entries.Count);
        foreach (var (template, props) in entries)
        {
            x.Elem(ReaderNames.GameObjectData);
            x.Str(template);
            x.PropertyList(props);
        }
        Emit(rel, asset, x.ToArray());
    }

    /// <summary>A brick grid: one object per non-'.' cell of "rows", made from the legend entry of its character,
    /// at origin + cell × (column, row), named &lt;legend name or template's last segment&gt;_&lt;prefix&gt;&lt;row&gt;_&lt;column&gt;.</summary>
    void Grid(string rel, JsonElement g, string where, string prefix, List<(string, List<Prop>)> entries)
    {
        // "origin", "cell", "rows" and "legend" are all required.
        Known(g, rel, "origin", "cell", "rows", "legend");
        var origin = g.TryGetProperty("origin", out var oe) ? Floats(oe, 2, where + ".origin") : throw new SourceError($"{where}: needs \"origin\": [x, y]");
        var cell = g.TryGetProperty("cell", out var ce) ? Floats(ce, 2, where + ".cell") : throw new SourceError($"{where}: needs \"cell\": [w, h]");
        // Every row must be a string; its characters are looked up in the legend.
        var rows = g.TryGetProperty("rows", out var re) ? re.EnumerateArray().Select(r => AsString(r, where + ".rows")).ToList()
                 : throw new SourceError($"{where}: needs \"rows\": [\"AA.B\", …]");
        var legend = new Dictionary<char, (string template, string name, JsonElement entry)>();
        if (!g.TryGetProperty("legend", out var le) || le.ValueKind != JsonValueKind.Object)
            throw new SourceError($"{where}: needs \"legend\": {{\"A\": {{\"template\": …}}}}");
        foreach (var l in le.EnumerateObject())
        {
            // '.' is reserved for empty cells, so it cannot be a legend key.
            if (l.Name.Length != 1 || l.Name == ".") throw new SourceError($"{where}.legend: keys are single characters other than '.'");
            Known(l.Value, rel, "template", "class", "name", "properties");
            string template = Str(l.Value, "template", null) ?? Str(l.Value, "class", null)
                              ?? throw new SourceError($"{where}.legend.{l.Name}: needs \"template\" (asset) or \"class\"");
            // Without "name", the last segment of the template after splitting on '\', '/' and '.'
            // is used; "Objects/Brick" and "Game.Objects.Brick" both give "Brick".
            string name = Str(l.Value, "name", null) ?? template.Replace('/', '\\').Split('\\', '.').Last();
            legend[l.Name[0]] = (template, name, l.Value);
        }
        // Rows run along y and columns along x. With origin (100, 50) and cell (32, 16), the
        // character at row 2, column 3 sits at (196, 82) and is named "Brick_2_3", or
        // "Brick_1_2_3" under the prefix "1_".
        for (int r = 0; r < rows.Count; r++)
            for (int c = 0; c < rows[r].Length; c++)
            {
                char ch = rows[r][c];
                // Both '.' and a space mean an empty cell.
                if (ch == '.' || ch == ' ') continue;
                if (!legend.TryGetValue(ch, out var e)) throw new SourceError($"{where}.rows[{r}]: '{ch}' is not in the legend");
                var props = new List<Prop>
                {
                    new() { Name = "Name", Kind = "String", S = $"{e.name}_{prefix}{r}_{c}" },
                    new() { Name = "Position", Kind = "Vector3", F = new[] { origin[0] + c * cell[0], origin[1] + r * cell[1], 0f } },
                };
                // Props is called again for every cell, so each object gets its own list, placed
                // after its Name and Position.
                props.AddRange(Props(e.entry, $"{where}.legend.{ch}", rel));
                entries.Add((e.template, props));
            }
    }

    // =============================================================================================
    // Template (EditorObjectReader): str className · obj<List<PropertyData>>

    void Template(string rel, string asset, JsonElement j)
    {
        // The class name string is followed by the property list read from "properties".
        Known(j, rel, "class", "properties");
        string cls = Str(j, "class", null) ?? throw new SourceError("needs \"class\" (the GameObject2d type name)");
        var x = new XnbWriter(ReaderNames.EditorObject);
        x.Str(cls);
        // The location label "properties" makes error messages read "properties.Speed" and the
        // like.
        x.PropertyList(Props(j, "properties", rel));
        Emit(rel, asset, x.ToArray());
    }

    /// <summary>"properties" as {Name: value|{Type: value}} or [{"Name": n, Type: value}], in order.</summary>
    List<Prop> Props(JsonElement owner, string where, string rel)
    {
        var list = new List<Prop>();
        // A missing or null "properties" gives an empty list, which still writes a valid empty
        // property list.
        if (!owner.TryGetProperty("properties", out var ps) || ps.ValueKind == JsonValueKind.Null) return list;
        if (ps.ValueKind == JsonValueKind.Object)
        {
            // Object form keeps the JSON order. An object value names its type (e.g. {"Float":
            // 2}); a scalar value has its type inferred by Bare.
            foreach (var p in ps.EnumerateObject())
                list.Add(p.Value.ValueKind == JsonValueKind.Object ? TypedFromObject(p.Name, p.Value, where, null) : Bare(p.Name, p.Value, where));
        }
        else if (ps.ValueKind == JsonValueKind.Array)
        {
            // Array form: each element carries "Name" plus exactly one type key. "Name" is passed
            // as the key to skip so it is not taken for a type.
            foreach (var p in ps.EnumerateArray())
            {
                if (p.ValueKind != JsonValueKind.Object) throw new SourceError($"{where}: each property is an object {{\"Name\": …, \"<Type>\": value}}");
                string name = Str(p, "Name", null) ?? throw new SourceError($"{where}: property without \"Name\"");
                list.Add(TypedFromObject(name, p, where, "Name"));
            }
        }
        else throw new SourceError($"{where}: \"properties\" must be an object or an array");
        // String values shaped like asset paths become soft references, as in string tables.
        foreach (var p in list)
            if (p.Kind == "String" && LooksLikeAssetPath(p.S)) Ref(p.S, $"{where}.{p.Name}", rel, soft: true);
        return list;
    }

    /// <summary>
    /// Maps each accepted type key, without regard to case, to the kind name used in Prop; "Value"
    /// means infer the type as Bare does.
    /// </summary>
    static readonly Dictionary<string, string> TYPE_ALIASES = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Int32"] = "Int32", ["Int"] = "Int32", ["Single"] = "Single", ["Float"] = "Single", ["Boolean"] = "Boolean",
        ["Bool"] = "Boolean", ["String"] = "String", ["Vector2"] = "Vector2", ["Vector3"] = "Vector3",
        ["Rectangle"] = "Rectangle", ["Color"] = "Color", ["Null"] = "Null", ["Value"] = "Value",
    };

    /// <summary>
    /// Requires exactly one type key apart from skip: an unknown key, a second key or no key at all
    /// each throw. For example {"Float": 2} gives a Single of 2, and {"Value": 2} gives an Int32.
    /// </summary>
    static Prop TypedFromObject(string name, JsonElement o, string where, string skip)
    {
        Prop found = null;
        foreach (var f in o.EnumerateObject())
        {
            if (f.Name == skip) continue;
            if (!TYPE_ALIASES.TryGetValue(f.Name, out var kind))
                throw new SourceError($"{where}.{name}: unknown value type \"{f.Name}\" (Int32 Single Boolean String Vector2 Vector3 Rectangle Color Null)");
            if (found != null) throw new SourceError($"{where}.{name}: more than one value");
            found = kind == "Value" ? Bare(name, f.Value, where) : Typed(name, kind, f.Value, $"{where}.{name}");
        }
        return found ?? throw new SourceError($"{where}.{name}: no value");
    }

    /// <summary>
    /// JsonElement getters throw InvalidOperationException on the wrong JSON kind and
    /// FormatException when a number does not fit; both are turned into a SourceError that shows
    /// the raw JSON.
    /// </summary>
    static Prop Typed(string name, string kind, JsonElement v, string where)
    {
        var p = new Prop { Name = name, Kind = kind };
        try
        {
            switch (kind)
            {
                // Int32 also accepts true and false as 1 and 0.
                case "Int32": p.I = v.ValueKind == JsonValueKind.True ? 1 : v.ValueKind == JsonValueKind.False ? 0 : v.GetInt32(); break;
                case "Single": p.F = new[] { v.GetSingle() }; break;
                case "Boolean": p.B = v.GetBoolean(); break;
                case "String": p.S = v.GetString(); break;
                case "Vector2": p.F = Floats(v, 2, where); break;
                // Vector3 accepts 2 or 3 numbers; z defaults to 0.
                case "Vector3": { var f = Floats(v, -1, where); p.F = new[] { f[0], f[1], f.Length > 2 ? f[2] : 0 }; break; }
                case "Rectangle": p.R = Ints(v, 4, where); break;
                case "Color": p.C = ColorBytes(v, where); break;
                // Null carries no value; only Name and Kind are set.
                case "Null": break;
            }
        }
        catch (Exception e) when (e is InvalidOperationException or FormatException)
        {
            throw new SourceError($"{where}: not a valid {kind}: {v.GetRawText()}");
        }
        return p;
    }

    /// <summary>
    /// Infers a type from a bare JSON value. A number counts as Single if its raw text has '.', 'e'
    /// or 'E', otherwise Int32: 2 gives Int32, 2.0 and 1e3 give Single. Arrays and objects must
    /// name their type.
    /// </summary>
    static Prop Bare(string name, JsonElement v, string where) => v.ValueKind switch
    {
        JsonValueKind.Number => v.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) >= 0
            ? new Prop { Name = name, Kind = "Single", F = new[] { v.GetSingle() } }
            : new Prop { Name = name, Kind = "Int32", I = v.GetInt32() },
        JsonValueKind.True or JsonValueKind.False => new Prop { Name = name, Kind = "Boolean", B = v.GetBoolean() },
        JsonValueKind.String => new Prop { Name = name, Kind = "String", S = v.GetString() },
        JsonValueKind.Null => new Prop { Name = name, Kind = "Null" },
        _ => throw new SourceError($"{where}.{name}: give arrays a type, e.g. {{\"Vector3\": [1,2,0]}}"),
    };

    // =============================================================================================
    // Playfield (PlayfieldReader): obj<List<Layer>>; each element: byte index (TileLayerReader | GameObjectLayerReader) · payload.
    //   LayerReader (always in the table):    str Name · bool Hidden
    //   TileLayerReader:       [Layer part] · str tileset · int32 TileScale · int32 W · int32 H · bool IsCollision ·
    //                          int32[W·H], x-major (index = x·H + y, matching TileMap[x][y]): the tileset index
    //                          (source id − 1), −1 for an empty cell; the reader stores tileId = value + 1 (0 = empty)
    //   GameObjectLayerReader: [Layer part]

    byte[] PlayfieldXnb(string rel, string asset, JsonElement j)
    {
        // Builds the playfield bytes and returns them; the calling Scene emits them under its own
        // name.
        Known(j, rel, "layers");
        // A missing "layers" writes an empty layer list.
        var layers = j.TryGetProperty("layers", out var le) ? le.EnumerateArray().ToList() : new List<JsonElement>();
        var x = new XnbWriter(ReaderNames.Playfield);
        x.Obj(ReaderNames.ListLayer);
        // The base Layer reader is registered as well, as the layout above requires, even though
        // elements use only the derived readers.
        x.Reg(ReaderNames.Layer);
        x.I32(layers.Count);
        int n = 0;
        foreach (var l in layers)
        {
            string where = $"layers[{n++}]";
            // "type" is required; "name" defaults to "" and "hidden" to false.
            string type = Str(l, "type", null) ?? throw new SourceError($"{where}: needs \"type\": TileLayer or GameObjectLayer");
            string name = Str(l, "name", "");
            bool hidden = Bool(l, "hidden", false);
            if (type == "GameObjectLayer")
            {
                // Each branch checks the keys that belong to its layer type.
                Known(l, rel, "type", "name", "hidden");
                x.Elem(ReaderNames.GameObjectLayer);
                x.Str(name);
                x.Bool(hidden);
            }
            else if (type == "TileLayer")
            {
                Known(l, rel, "type", "name", "hidden", "tileset", "tileScale", "collision", "size", "tiles");
                string tileset = Str(l, "tileset", "");
                // tileScale defaults to 16 and must be positive; it also sets the cell size of a
                // generated tileset.
                int scale = Int(l, "tileScale", 16);
                if (scale <= 0) throw new SourceError($"{where}: tileScale must be > 0");
                var rows = l.TryGetProperty("tiles", out var te) ? TileRows(te, where) : new List<int[]>();
                // Width is the longest row and height the row count; shorter rows are padded with
                // empty cells.
                int w = rows.Count == 0 ? 0 : rows.Max(r => r.Length), h = rows.Count;
                if (l.TryGetProperty("size", out var se))
                {
                    // "size" may enlarge the grid but not shrink it. Tiles of 5×3 fit in size [8,
                    // 4], but [4, 4] throws.
                    var s = Ints(se, 2, where + ".size");
                    if (s[0] < w || s[1] < h) throw new SourceError($"{where}: tiles ({w}x{h}) do not fit in size ({s[0]}x{s[1]})");
                    (w, h) = (s[0], s[1]);
                }
                x.Elem(ReaderNames.TileLayer);
                x.Str(name);
                x.Bool(hidden);
                x.Str(tileset);
                x.I32(scale);
                x.I32(w);
                x.I32(h);
                x.Bool(Bool(l, "collision", false));
                // The highest tile id used, which sizes a generated tileset.
                int max = 0;
                // Written x-major, outer loop x and inner loop y, so cell (x, y) is at index x·H +
                // y. With W = 2 and H = 3 the order is (0,0), (0,1), (0,2), (1,0)…
                for (int cx = 0; cx < w; cx++)
                    for (int cy = 0; cy < h; cy++)
                    {
                        // Cells past the end of a short row, or below the last row when "size" is
                        // larger, are empty (0).
                        int id = cy < rows.Count && cx < rows[cy].Length ? rows[cy][cx] : 0;
                        max = Math.Max(max, id);
                        // Source id minus one: empty 0 becomes −1, and tile 1 becomes tileset
                        // index 0.
                        x.I32(id - 1);
                    }
                if (tileset != "")
                {
                    // Needs are keyed by normalised name and shared with animations and other
                    // playfields; the entry is locked because several sources can reach the same
                    // entry.
                    var need = m_texNeeds.GetOrAdd(Norm(tileset), _ => new TexNeed());
                    lock (need)
                    {
                        // Taking the maximum over all users makes a generated sheet big enough for
                        // every layer that uses it.
                        need.TileScale = Math.Max(need.TileScale, scale);
                        need.MaxTile = Math.Max(need.MaxTile, max);
                        need.Users.Add(rel);
                    }
                }
            }
            else throw new SourceError($"{where}: unknown layer type \"{type}\" (TileLayer, GameObjectLayer)");
        }
        return x.ToArray();
    }

    /// <summary>
    /// A row is an array of ids, a string of separated ids, or a compact string with one character
    /// per tile.
    /// </summary>
    static List<int[]> TileRows(JsonElement tiles, string where)
    {
        var rows = new List<int[]>();
        int y = 0;
        foreach (var r in tiles.EnumerateArray())
        {
            string w = $"{where}.tiles[{y++}]";
            if (r.ValueKind == JsonValueKind.Array)
                rows.Add(r.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) && i >= 0 ? i : throw new SourceError($"{w}: tile ids are integers >= 0 (0 = empty)")).ToArray());
            else if (r.ValueKind == JsonValueKind.String)
            {
                string s = r.GetString();
                // Any space, comma or tab selects the separated form, so "10,11" is two ids while
                // "1011" is four. In that form "." also means empty.
                if (s.IndexOfAny(new[] { ' ', ',', '\t' }) >= 0)
                    rows.Add(s.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                              .Select(t => t == "." ? 0 : int.TryParse(t, out int v) && v >= 0 ? v : throw new SourceError($"{w}: \"{t}\" is not a tile id (0 or . = empty, 1.. = tile)")).ToArray());
                else
                    rows.Add(s.Select(c => c switch
                    {
                        '.' or '0' => 0,
                        >= '1' and <= '9' => c - '0',
                        >= 'A' and <= 'Z' => c - 'A' + 10,
                        _ => throw new SourceError($"{w}: '{c}' is not a tile (. 0-9 A-Z)"),
                    }).ToArray());
            }
            else throw new SourceError($"{w}: a row is an array of ids or a string");
        }
        return rows;
    }

    // =============================================================================================
    // AnimatedObject2dData (AnimatedObject2dDataReader):
    //   obj<List<string>> texture asset names · int32 nAnim ·
    //   per animation: str name · bool cycleOnLastFrame · int32 nFrame ·
    //     per frame: int32 x, y, w, h (rect) · float x, y (pos) · float duration (s) · int32 nHit ·
    //       per hitbox: int32 type (HitBoxType) · int32 x, y, w, h

    static readonly string[] HITBOX_TYPES = { "Attack", "Defense" };

    /// <summary>
    /// Writes animation data in AnimatedObject2dDataReader order and adds every frame rectangle to
    /// the needs of each texture it names.
    /// </summary>
    void Animation(string rel, string asset, JsonElement j)
    {
        Known(j, rel, "textures", "animations");
        // Without "textures", the data uses one texture named "<asset>_tex".
        var textures = j.TryGetProperty("textures", out var te)
            ? te.EnumerateArray().Select(t => AsString(t, "textures")).ToList()
            : new List<string> { asset + "_tex" };
        var anims = j.TryGetProperty("animations", out var ae) ? ae.EnumerateArray().ToList()
            : throw new SourceError("needs \"animations\"");
        // Frames do not say which texture they come from, so every rectangle of every animation
        // goes to every listed texture.
        var allFrames = new List<int[]>();

        var x = new XnbWriter(ReaderNames.AnimData);
        // The texture list is a List<string>, so each name is preceded by the String reader's
        // index.
        x.Obj(ReaderNames.ListString);
        x.I32(textures.Count);
        foreach (var t in textures) { x.Elem(ReaderNames.String); x.Str(t); }
        x.I32(anims.Count);
        int ai = 0;
        foreach (var a in anims)
        {
            string where = $"animations[{ai++}]";
            Known(a, rel, "name", "cycleOnLastFrame", "duration", "pos", "frames", "strip", "hitboxes");
            // Per-animation defaults for duration (0.1 s), position (0, 0) and hitboxes. Frames
            // without their own values use them, and strip frames always use the default hitboxes.
            float defDuration = Float(a, "duration", 0.1f);
            float[] defPos = a.TryGetProperty("pos", out var dp) ? Floats(dp, 2, where + ".pos") : new float[] { 0, 0 };
            var frames = new List<(int[] rect, float[] pos, float dur, List<(int, int[])> hits)>();
            var defHits = a.TryGetProperty("hitboxes", out var dh) ? HitBoxes(dh, where) : new List<(int, int[])>();
            // "frames" and "strip" may both be given; explicit frames come first, then strip
            // frames are appended.
            if (a.TryGetProperty("frames", out var fe))
            {
                int fi = 0;
                foreach (var f in fe.EnumerateArray())
                {
                    string fw = $"{where}.frames[{fi++}]";
                    Known(f, rel, "rect", "pos", "duration", "hitboxes");
                    var rect = f.TryGetProperty("rect", out var re) ? Ints(re, 4, fw + ".rect") : throw new SourceError($"{fw}: needs \"rect\"");
                    var pos = f.TryGetProperty("pos", out var pe) ? Floats(pe, 2, fw + ".pos") : defPos;
                    var hits = f.TryGetProperty("hitboxes", out var he) ? HitBoxes(he, fw) : defHits;
                    frames.Add((rect, pos, Float(f, "duration", defDuration), hits));
                }
            }
            if (a.TryGetProperty("strip", out var st))
            {
                Known(st, rel, "start", "size", "count", "columns", "pos", "duration");
                var start = st.TryGetProperty("start", out var s0) ? Ints(s0, 2, where + ".strip.start") : new[] { 0, 0 };
                var size = st.TryGetProperty("size", out var s1) ? Ints(s1, 2, where + ".strip.size") : throw new SourceError($"{where}.strip: needs \"size\"");
                // Columns default to count, i.e. one row. With start (0, 32), size 16×16, count 5
                // and columns 3, frame 4 is at (16, 48), since 4 % 3 = 1 and 4 / 3 = 1.
                int count = Int(st, "count", 1), cols = Int(st, "columns", count);
                if (count < 1 || cols < 1) throw new SourceError($"{where}.strip: count and columns must be >= 1");
                var pos = st.TryGetProperty("pos", out var sp) ? Floats(sp, 2, where + ".strip.pos") : defPos;
                float dur = Float(st, "duration", defDuration);
                for (int k = 0; k < count; k++)
                    frames.Add((new[] { start[0] + k % cols * size[0], start[1] + k / cols * size[1], size[0], size[1] }, pos, dur, defHits));
            }
            // Each animation needs at least one frame.
            if (frames.Count == 0) throw new SourceError($"{where}: no frames (give \"frames\" or \"strip\")");
            x.Str(Str(a, "name", ""));
            x.Bool(Bool(a, "cycleOnLastFrame", false));
            x.I32(frames.Count);
            foreach (var (rect, pos, dur, hits) in frames)
            {
                // Rectangles from both frames and strips are checked here, just before writing:
                // non-negative position and positive size.
                if (rect[2] <= 0 || rect[3] <= 0 || rect[0] < 0 || rect[1] < 0) throw new SourceError($"{where}: bad frame rect [{string.Join(",", rect)}]");
                x.Rect(rect);
                x.F32(pos[0]);
                x.F32(pos[1]);
                x.F32(dur);
                x.I32(hits.Count);
                // Each hitbox is its type number followed by its rectangle.
                foreach (var (type, hr) in hits) { x.I32(type); x.Rect(hr); }
                allFrames.Add(rect);
            }
        }
        // Needs are recorded only after every animation has been written, so a file that throws
        // part-way adds nothing.
        foreach (var t in textures)
        {
            var need = m_texNeeds.GetOrAdd(Norm(t), _ => new TexNeed());
            lock (need) { need.Frames.AddRange(allFrames); need.Users.Add(rel); }
        }
        Emit(rel, asset, x.ToArray());
    }

    /// <summary>
    /// "type" defaults to 0 (Attack). Names may carry a "HitBox_" prefix: "HitBox_Defense" gives 1.
    /// Numbers are taken as given.
    /// </summary>
    static List<(int, int[])> HitBoxes(JsonElement e, string where)
    {
        var list = new List<(int, int[])>();
        foreach (var h in e.EnumerateArray())
        {
            int type = 0;
            if (h.TryGetProperty("type", out var t))
            {
                if (t.ValueKind == JsonValueKind.Number) type = t.GetInt32();
                else
                {
                    string s = t.GetString();
                    if (s.StartsWith("HitBox_")) s = s.Substring(7);
                    type = Array.IndexOf(HITBOX_TYPES, s);
                    if (type < 0) throw new SourceError($"{where}: hitbox type \"{t.GetString()}\" (Attack, Defense or a number)");
                }
            }
            // Every hitbox needs a four-integer "rect".
            var r = h.TryGetProperty("rect", out var re) ? Ints(re, 4, where + ".hitboxes") : throw new SourceError($"{where}: hitbox needs \"rect\"");
            list.Add((type, r));
        }
        return list;
    }

    // =============================================================================================
    // Textures

    sealed class TexDesc { public int W, H; public Rgba? Color; public bool Label = true; }
    /// <summary>
    /// Normalised names of textures made by a source, mapped to the source that made them;
    /// GenerateNeededTextures skips these.
    /// </summary>
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> m_explicitTextures = new(StringComparer.Ordinal);

    /// <summary>
    /// The size comes from "texture" or, failing that, "size"; "texture" wins when both are
    /// present. The label is on by default.
    /// </summary>
    void TextureDesc(string rel, string asset, JsonElement j)
    {
        Known(j, rel, "texture", "size", "color", "label");
        var size = j.TryGetProperty("texture", out var t) ? Ints(t, 2, "texture")
                 : j.TryGetProperty("size", out var s) ? Ints(s, 2, "size")
                 : throw new SourceError("needs \"texture\": [w, h]");
        var d = new TexDesc { W = size[0], H = size[1], Label = Bool(j, "label", true) };
        if (j.TryGetProperty("color", out var c)) d.Color = ToRgba(ColorBytes(c, "color"));
        MakeTexture(rel, asset, d);
    }

    /// <summary>
    /// Tokens are "path width height [colour]"; list entries always get the label.
    /// </summary>
    void TexFromList(string rel, string asset, string[] t, int line)
    {
        if (t.Length < 3 || !int.TryParse(t[1], out int w) || !int.TryParse(t[2], out int h))
            throw new SourceError("expected \"path width height [#rrggbb]\"", line);
        var d = new TexDesc { W = w, H = h };
        if (t.Length > 3)
        {
            if (!Rgba.TryParse(t[3], out var c)) throw new SourceError($"bad colour {t[3]}", line);
            d.Color = c;
        }
        MakeTexture(rel, asset, d);
    }

    void MakeTexture(string rel, string asset, TexDesc d)
    {
        // Each side must be between 1 and 4096 pixels.
        if (d.W <= 0 || d.H <= 0 || d.W > 4096 || d.H > 4096) throw new SourceError($"bad texture size {d.W}x{d.H}");
        // Without an explicit colour, the fill is chosen from the normalised asset name.
        var fill = d.Color ?? Rgba.FromName(Norm(asset));
        var c = new Canvas(d.W, d.H);
        // Fills the whole texture, using a second colour scaled by 0.45 as the box's other colour.
        c.Box(0, 0, d.W, d.H, fill, fill.Scale(0.45f));
        if (d.Label)
        {
            // The label is the last path segment, drawn 2 pixels in from each edge.
            string name = Norm(asset).Split('\\').Last();
            c.Label(name, 2, 2, d.W - 4, d.H - 4, fill.Scale(0.35f));
        }
        // Recorded so the generated-texture pass leaves this asset alone.
        m_explicitTextures[Norm(asset)] = rel;
        Emit(rel, asset, XnbWriter.Texture(c));
    }

    /// <summary>Textures that animations and tile layers name and no source provides: sized from what uses them.</summary>
    void GenerateNeededTextures()
    {
        // Each needed texture is handled on its own, in parallel.
        Parallel.ForEach(m_texNeeds, kv =>
        {
            string asset = kv.Key;
            var need = kv.Value;
            // Ordinal sorting picks the same source whichever thread runs, so errors and the
            // generated file are always attributed to the same source.
            string first = need.Users.OrderBy(u => u, StringComparer.Ordinal).First();
            // Skipped if a source made this texture, or if any output already exists at its path.
            if (m_explicitTextures.ContainsKey(asset) || m_outputs.ContainsKey(AssetToRel(asset) + ".xnb")) return;
            int w = 1, h = 1;
            // The size covers the right and bottom edge of every frame rectangle, starting from
            // 1×1.
            foreach (var f in need.Frames) { w = Math.Max(w, f[0] + f[2]); h = Math.Max(h, f[1] + f[3]); }
            int cols = 16;
            // Tiles are laid out 16 per row. MaxTile 20 with scale 16 gives at least 256 × 32: 16
            // columns, and 20 tiles rounded up to 2 rows.
            if (need.MaxTile > 0)
            {
                w = Math.Max(w, cols * need.TileScale);
                h = Math.Max(h, (need.MaxTile + cols - 1) / cols * need.TileScale);
            }
            if (w > 4096 || h > 4096) { Error(first, 0, $"texture {asset} would be {w}x{h}"); return; }
            var baseColor = Rgba.FromName(asset);
            var c = new Canvas(w, h);
            // Tile id k is drawn at ((k−1) % 16 · s, (k−1) / 16 · s), so id 1 is the top-left cell
            // and id 17 starts the second row.
            for (int id = 1; id <= need.MaxTile; id++)
            {
                int s = need.TileScale, tx = (id - 1) % cols * s, ty = (id - 1) / cols * s;
                var fill = Rgba.FromName(asset, id);
                c.Box(tx, ty, s, s, fill, fill.Scale(0.45f));
                c.Label(id.ToString(), tx + 2, ty + 2, s - 3, s - 3, fill.Scale(0.3f));
            }
            // Duplicate rectangles are drawn once. Labels number the distinct rectangles modulo
            // 100 and are drawn only on boxes of at least 9×11.
            var seen = new HashSet<(int, int, int, int)>();
            int n = 0;
            foreach (var f in need.Frames)
            {
                if (!seen.Add((f[0], f[1], f[2], f[3]))) continue;
                c.Box(f[0], f[1], f[2], f[3], baseColor, baseColor.Scale(0.45f));
                if (f[2] >= 9 && f[3] >= 11) c.Label((n % 100).ToString(), f[0] + 2, f[1] + 2, f[2] - 3, f[3] - 3, baseColor.Scale(0.3f));
                n++;
            }
            // The result is written under the first user's source.
            Put(first, AssetToRel(asset) + ".xnb", XnbWriter.Texture(c));
        });
    }

    // =============================================================================================
    // Fonts

    /// <summary>One glyph sheet: 16 cells per row, cell = glyph + outline + 1 px gap; rects are trimmed to the ink.</summary>
    static (Canvas canvas, Dictionary<char, int[]> rects) GlyphSheet(IList<char> chars, Rgba ink, Rgba? outline, int spaceWidth)
    {
        // o is the outline thickness, 0 or 1. A cell is 5 + 2o + 1 pixels wide and PixelFont.H +
        // 2o + 1 high, and there is always at least one row, even for an empty list.
        int o = outline.HasValue ? 1 : 0;
        int cw = 5 + 2 * o + 1, ch = PixelFont.H + 2 * o + 1, cols = 16;
        int rows = (chars.Count + cols - 1) / cols;
        var c = new Canvas(cols * cw, Math.Max(1, rows) * ch);
        var rects = new Dictionary<char, int[]>();
        for (int i = 0; i < chars.Count; i++)
        {
            // Characters without a glyph use the '?' glyph.
            var g = PixelFont.Get(chars[i]) ?? PixelFont.Get('?');
            int x0 = i % cols * cw, y0 = i / cols * ch;
            // A glyph with no pixels set counts as blank; its width is spaceWidth, capped at cw −
            // 1 so it stays inside its cell.
            bool blank = !Enumerable.Range(0, PixelFont.H).Any(r => g.Rows[r] != 0);
            int width = blank ? Math.Min(spaceWidth, cw - 1) : g.Width + 2 * o;
            // Every unset pixel in a one-pixel border around the glyph that touches a set pixel,
            // diagonals included, gets the outline colour. The +o shift moves the −1 border column
            // and row onto the cell's first pixel.
            if (outline.HasValue && !blank)
                for (int r = -1; r <= PixelFont.H; r++)
                    for (int k = -1; k <= g.Width; k++)
                    {
                        if (g.On(g.Left + k, r)) continue;
                        bool near = false;
                        for (int dy = -1; dy <= 1 && !near; dy++)
                            for (int dx = -1; dx <= 1 && !near; dx++)
                                near = g.On(g.Left + k + dx, r + dy);
                        if (near) c.Set(x0 + o + k, y0 + o + r, outline.Value);
                    }
            // Ink pixels never overlap the outline, because the outline skips set pixels.
            if (!blank)
                for (int r = 0; r < PixelFont.H; r++)
                    for (int k = 0; k < g.Width; k++)
                        if (g.On(g.Left + k, r)) c.Set(x0 + o + k, y0 + o + r, ink);
            // The rectangle starts at the cell's corner and is the inked width plus outline wide
            // and PixelFont.H + 2o high.
            rects[chars[i]] = new[] { x0, y0, width, PixelFont.H + 2 * o };
        }
        return (c, rects);
    }

    // SpriteFont (MonoGame SpriteFontReader): obj<Texture2D> · obj<List<Rectangle>> glyphs · obj<List<Rectangle>> cropping ·
    //   obj<List<char>> · int32 lineSpacing · float spacing · obj<List<Vector3>> kerning · bool hasDefault · char default
    void SpriteFont(string rel, string asset, JsonElement j)
    {
        // White glyphs without an outline for every character PixelFont provides, in that order.
        Known(j, rel, "spacing", "lineSpacing", "spaceWidth", "defaultChar");
        var chars = PixelFont.Chars.ToList();
        int spaceWidth = Int(j, "spaceWidth", 3);
        var (canvas, rects) = GlyphSheet(chars, Rgba.White, null, spaceWidth);
        string def = Str(j, "defaultChar", "?");
        var x = new XnbWriter(ReaderNames.SpriteFont);
        x.Obj(ReaderNames.Texture2D);
        // The glyph texture is embedded in the font file rather than referenced by name.
        XnbWriter.TexturePayload(x.Writer, canvas);
        x.Obj(ReaderNames.ListRectangle);
        x.Reg(ReaderNames.Rectangle);
        x.I32(chars.Count);
        // Glyph rectangles on the sheet; the cropping list that follows has the same sizes at
        // offset (0, 0).
        foreach (var ch in chars) x.Rect(rects[ch]);
        x.Obj(ReaderNames.ListRectangle);
        x.I32(chars.Count);
        foreach (var ch in chars) x.Rect(new[] { 0, 0, rects[ch][2], rects[ch][3] });
        x.Obj(ReaderNames.ListChar);
        x.Reg(ReaderNames.Char);
        x.I32(chars.Count);
        foreach (var ch in chars) x.Writer.Write(ch);
        // lineSpacing defaults to PixelFont.H + 2, and spacing to 1.
        x.I32(Int(j, "lineSpacing", PixelFont.H + 2));
        x.F32(Float(j, "spacing", 1));
        x.Obj(ReaderNames.ListVector3);
        x.Reg(ReaderNames.Vector3);
        x.I32(chars.Count);
        // Kerning per character in SpriteFont order (left bearing, width, right bearing): no
        // bearing, width equal to the glyph rectangle.
        foreach (var ch in chars) { x.F32(0); x.F32(rects[ch][2]); x.F32(0); }
        // A default character is written only when "defaultChar" is exactly one character;
        // otherwise hasDefault is false.
        x.Bool(def.Length == 1);
        if (def.Length == 1) x.Writer.Write(def[0]);
        Emit(rel, asset, x.ToArray());
    }

    // GameFont (GameFontReader): str TextureFilename · int32 Baseline · int32 CharacterSpacing · int32 TiledCharacterWidth ·
    //   int32 TiledCharacterHeight · int32 SpaceSize · obj<List<Rectangle>> (chars 32.. in order; BaseCharacter = 32)
    void GameFont(string rel, string asset, JsonElement j)
    {
        // Characters 32 to 255 in order, 224 glyphs, drawn with optional ink and outline colours;
        // a null "outline" means none.
        Known(j, rel, "texture", "color", "outline", "baseline", "spacing", "spaceSize");
        // Unlike SpriteFont, the texture is a separate asset named by "texture", "<asset>_tex" by
        // default.
        string texture = Str(j, "texture", asset + "_tex");
        var ink = j.TryGetProperty("color", out var ce) ? ToRgba(ColorBytes(ce, "color")) : Rgba.White;
        Rgba? outline = j.TryGetProperty("outline", out var oe) && oe.ValueKind != JsonValueKind.Null ? ToRgba(ColorBytes(oe, "outline")) : null;
        var chars = Enumerable.Range(32, 256 - 32).Select(i => (char)i).ToList();
        int spaceSize = Int(j, "spaceSize", 4);
        var (canvas, rects) = GlyphSheet(chars, ink, outline, spaceSize);
        int o = outline.HasValue ? 1 : 0;
        var x = new XnbWriter(ReaderNames.GameFont);
        x.Str(texture);
        x.I32(Int(j, "baseline", 0));
        // Character spacing defaults to 1 without an outline and to 0 with one.
        x.I32(Int(j, "spacing", outline.HasValue ? 0 : 1));
        // The tiled size is the cell without its 1-pixel gap.
        x.I32(5 + 2 * o);
        x.I32(PixelFont.H + 2 * o);
        x.I32(spaceSize);
        x.Obj(ReaderNames.ListRectangle);
        x.Reg(ReaderNames.Rectangle);
        x.I32(chars.Count);
        foreach (var ch in chars) x.Rect(rects[ch]);
        Emit(rel, asset, x.ToArray());
        // Marked as explicit so the generated-texture pass never replaces the sheet; it is emitted
        // under the font's source.
        m_explicitTextures[Norm(texture)] = rel;
        Emit(rel, texture, XnbWriter.Texture(canvas));
    }

    // =============================================================================================
    // Audio

    void SfxFromList(string rel, string asset, string[] t, int line)
    {
        // A hash of the normalised name picks the defaults. The frequency is 440·2^((h % 25)/12),
        // so h % 25 = 12 gives 880 Hz. The wave is "sine" when (h >> 8) % 3 is 0 and "square"
        // otherwise, and the last argument is one of −0.5, −0.25, 0, 0.25 or 0.5.
        uint h = Rgba.Hash(Norm(asset));
        float freq = t.Length > 1 ? ParseF(t[1], line) : (float)(440 * Math.Pow(2, (h % 25) / 12.0));
        float dur = t.Length > 2 ? ParseF(t[2], line) : 0.1f;
        // Duration must be above 0 and at most 10 seconds.
        if (dur <= 0 || dur > 10) throw new SourceError("duration must be in (0, 10] s", line);
        Emit(rel, asset, Synth.SoundEffectXnb(Synth.Tone(freq, dur, 0.3f, (h >> 8) % 3 == 0 ? "sine" : "square", ((int)((h >> 12) % 5) - 2) * 0.25f)));
    }

    /// <summary>
    /// Writes "&lt;baseRel&gt;.wav", the name Scene's music reference checks. seconds defaults to
    /// 4, tempo to 4 and volume to 0.08.
    /// </summary>
    void Music(string rel, string baseRel, JsonElement j)
    {
        Known(j, rel, "seconds", "tempo", "volume");
        int seconds = Int(j, "seconds", 4);
        if (seconds < 1 || seconds > 120) throw new SourceError("seconds must be a whole number in 1..120 (Song.cs streams 1-s buffers)");
        Put(rel, baseRel + ".wav", Synth.Wav(Synth.Tune(baseRel, seconds, Float(j, "tempo", 4), Float(j, "volume", 0.08f))));
    }

    /// <summary>
    /// List form with an optional length in whole seconds; tempo and volume always use the defaults
    /// 4 and 0.08.
    /// </summary>
    void MusicFromList(string rel, string asset, string[] t, int line)
    {
        int seconds = 4;
        // A failed parse leaves seconds at 0, which the range check also rejects.
        if (t.Length > 1 && (!int.TryParse(t[1], out seconds) || seconds < 1 || seconds > 120))
            throw new SourceError("seconds must be a whole number in 1..120", line);
        string baseRel = AssetToRel(asset);
        Put(rel, baseRel + ".wav", Synth.Wav(Synth.Tune(baseRel, seconds, 4, 0.08f)));
    }

    /// <summary>List files: one entry per line, "path arg…", path relative to the list's folder; '#' or '//' starts a comment line.</summary>
    void ForEachListLine(string rel, string text, Action<string, string[], int> f)
    {
        // Entry paths are relative to the list's folder, using '/' separators; a list at the top
        // level adds no prefix.
        string dir = Path.GetDirectoryName(rel)?.Replace('\\', '/') ?? "";
        int n = 0;
        foreach (var raw in text.Split('\n'))
        {
            n++;
            // Lines are trimmed and lose any byte-order mark before the comment test.
            string line = raw.Trim().TrimStart('\uFEFF');
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith("//")) continue;
            // The callback receives every token, the path included, so arguments start at t[1].
            var t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string asset = Norm((dir.Length > 0 ? dir + "/" : "") + t[0].Replace('\\', '/'));
            // A bad line is reported and the loop goes on to the next one. The error's own line is
            // used if it set one, otherwise the current line.
            try { f(asset, t, n); }
            catch (SourceError e) { Error(rel, e.Line > 0 ? e.Line : n, e.Message); }
        }
    }

    // =============================================================================================
    // References: warn about names that no source produces (exact case; Linux is case-sensitive).

    void CheckReferences()
    {
        // Each output goes in both with and without ".xnb", using '\' separators.
        // "2d/Fx/spark.xnb" adds "2d\Fx\spark" and "2d\Fx\spark.xnb".
        var assets = new HashSet<string>(StringComparer.Ordinal);
        foreach (var o in m_outputs.Keys)
        {
            string noExt = o.EndsWith(".xnb") ? o[..^4] : o;
            assets.Add(noExt.Replace('/', '\\'));
            assets.Add(o.Replace('/', '\\'));
        }
        // Lookup without regard to case, used only to tell case mismatches from missing assets;
        // the first spelling seen is kept.
        var ci = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var a in assets) ci.TryAdd(a, a);
        // Every folder prefix of every output: "2d\Fx\spark" adds "2d" and "2d\Fx". A soft
        // reference that names a folder is accepted.
        var prefixes = new HashSet<string>(StringComparer.Ordinal);
        foreach (var a in assets)
            for (int i = a.IndexOf('\\'); i > 0; i = a.IndexOf('\\', i + 1)) prefixes.Add(a[..i]);

        // Identical references are reported once. A case mismatch is reported before the
        // missing-asset warnings, which differ for hard and soft references.
        foreach (var (asset, from, file, soft) in m_refs.Distinct())
        {
            string a = Norm(asset);
            if (assets.Contains(a) || (soft && prefixes.Contains(a))) continue;
            if (ci.TryGetValue(a, out var real)) Warn(file, 0, $"{from}: \"{asset}\" differs in case from \"{real}\" (Linux paths are case-sensitive)");
            else if (!soft) Warn(file, 0, $"{from}: \"{asset}\" is not produced by any source");
            else Warn(file, 0, $"{from}: \"{asset}\" looks like an asset name but no source produces it");
        }
    }

    // =============================================================================================
    // JSON helpers

    void Known(JsonElement o, string rel, params string[] keys)
    {
        // A non-object throws; unknown keys only warn, reported against the source file with no
        // line number.
        if (o.ValueKind != JsonValueKind.Object) throw new SourceError($"expected an object, got {o.ValueKind}");
        foreach (var p in o.EnumerateObject())
            if (!keys.Contains(p.Name))
                Warn(rel, 0, $"unknown key \"{p.Name}\" ignored (known: {string.Join(", ", keys)})");
    }

    static string AsString(JsonElement e, string where) =>
        e.ValueKind == JsonValueKind.String ? e.GetString() : throw new SourceError($"{where}: expected a string");

    /// <summary>
    /// A missing or null key gives def. Callers pass null as def so they can chain alternatives
    /// with ??.
    /// </summary>
    static string Str(JsonElement o, string key, string def) =>
        o.TryGetProperty(key, out var v) && v.ValueKind != JsonValueKind.Null ? AsString(v, key) : def;

    /// <summary>
    /// Requires a whole number that fits in 32 bits; 4.5 or a string throws.
    /// </summary>
    static int Int(JsonElement o, string key, int def) =>
        o.TryGetProperty(key, out var v) ? (v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : throw new SourceError($"{key}: expected an integer")) : def;

    /// <summary>
    /// Any JSON number is read as a float; anything else present throws.
    /// </summary>
    static float Float(JsonElement o, string key, float def) =>
        o.TryGetProperty(key, out var v) ? (v.ValueKind == JsonValueKind.Number ? v.GetSingle() : throw new SourceError($"{key}: expected a number")) : def;

    /// <summary>
    /// Only JSON true or false is accepted; strings such as "true" throw.
    /// </summary>
    static bool Bool(JsonElement o, string key, bool def) =>
        o.TryGetProperty(key, out var v) ? (v.ValueKind is JsonValueKind.True or JsonValueKind.False ? v.GetBoolean() : throw new SourceError($"{key}: expected true or false")) : def;

    /// <summary>
    /// A positive n demands exactly n numbers; n = −1 accepts 2 or 3, which callers use for
    /// positions with an optional z.
    /// </summary>
    static float[] Floats(JsonElement e, int n, string where)
    {
        if (e.ValueKind != JsonValueKind.Array) throw new SourceError($"{where}: expected an array of numbers");
        var f = e.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.Number ? v.GetSingle() : throw new SourceError($"{where}: expected numbers")).ToArray();
        if (n > 0 ? f.Length != n : f.Length is < 2 or > 3) throw new SourceError($"{where}: expected {(n > 0 ? n.ToString() : "2 or 3")} numbers");
        return f;
    }

    /// <summary>
    /// Requires exactly n whole numbers that fit in 32 bits.
    /// </summary>
    static int[] Ints(JsonElement e, int n, string where)
    {
        if (e.ValueKind != JsonValueKind.Array) throw new SourceError($"{where}: expected an array of {n} integers");
        var f = e.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : throw new SourceError($"{where}: expected integers")).ToArray();
        if (f.Length != n) throw new SourceError($"{where}: expected {n} integers");
        return f;
    }

    /// <summary>
    /// Strings go through Rgba.TryParse; arrays need 3 or 4 components in 0..255, and 3 components
    /// get alpha 255. An unparseable string or an array of another length ends at the final error.
    /// </summary>
    static byte[] ColorBytes(JsonElement e, string where)
    {
        if (e.ValueKind == JsonValueKind.String && Rgba.TryParse(e.GetString(), out var c)) return new[] { c.R, c.G, c.B, c.A };
        if (e.ValueKind == JsonValueKind.Array)
        {
            var v = e.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.Number && x.TryGetInt32(out int i) && i is >= 0 and <= 255 ? (byte)i : throw new SourceError($"{where}: colour components are 0..255")).ToArray();
            if (v.Length == 3) return new[] { v[0], v[1], v[2], (byte)255 };
            if (v.Length == 4) return v;
        }
        throw new SourceError($"{where}: colour is \"#rrggbb\", \"#rrggbbaa\" or [r,g,b(,a)]");
    }

    /// <summary>
    /// Expects the four bytes in R, G, B, A order, as ColorBytes returns them.
    /// </summary>
    static Rgba ToRgba(byte[] b) => new(b[0], b[1], b[2], b[3]);

    /// <summary>
    /// Invariant culture keeps "0.25" readable whatever the machine's locale.
    /// </summary>
    static float ParseF(string s, int line) =>
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new SourceError($"\"{s}\" is not a number", line);
}
