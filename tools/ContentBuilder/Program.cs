/*
 * ContentBuilder: dotnet ContentBuilder.dll <sourceDir> <outDir> [--force] [--quiet]
 *
 * Turns the text sources under <sourceDir> (the repo's Content/) into .xnb files (and music .wav) under <outDir>
 * (the build output's Content/). Output path = source path minus its suffix; the asset name is that path with
 * backslashes (Content/2d/Actor2d/Ball.template.json -> Content/2d/Actor2d/Ball.xnb = "2d\Actor2d\Ball").
 * Spell file names exactly as the code does (case-sensitive). Outputs are rewritten only when their bytes
 * change; outputs of deleted sources are removed. Errors are printed as "file(line): error CBnnn: ..." and
 * fail the build. JSON may hold // comments and trailing commas. Colours: "#rrggbb", "#rrggbbaa" or [r,g,b(,a)].
 *
 *  *.txt            string table -> List<string>. One "id<TAB>text" per line; id = LocManager index; missing ids
 *                   become ""; escapes \n \t \\ (not in a text without spaces: that is an asset path, taken
 *                   literally, e.g. 2d\Level\Scene2d\World5\netherworld01); '#' lines and blank lines are skipped.
 *                       12<TAB>PRESS START
 *  *.tex.json       placeholder texture (flat colour from the name hash, 1-px border, name label if it fits).
 *                       {"texture": [64, 32], "color": "#3060c0"}            (color optional)
 *  *.texlist        many of them, one per line, paths relative to the list:  Coin 8 8 #e0c040
 *  *.anim.json      AnimatedObject2dData. Each listed texture that has no .tex source is generated big enough
 *                   for every frame, each frame drawn as a bordered box. "textures" defaults to ["<asset>_tex"].
 *                   A "strip" makes count frames of size, left to right from start (wrapping after columns).
 *                       {"textures": ["2d\\Animations\\HUD\\Cursor\\Cursor_tex"],
 *                        "animations": [
 *                          {"name": "Idle", "cycleOnLastFrame": false, "duration": 0.1,
 *                           "frames": [{"rect": [0,0,16,16], "pos": [-8,-8], "duration": 0.2,
 *                                       "hitboxes": [{"type": "Attack", "rect": [-8,-8,16,16]}]}]},
 *                          {"name": "Spin", "strip": {"start": [0,16], "size": [16,16], "count": 4, "pos": [-8,-8]}}]}
 *  *.template.json  GameObject2d template (EditorObjectReader): class name + class-scope properties.
 *                       {"class": "Syriren.Game.Actor.Ball", "properties": {"AnimationSet": "2d\\Animations\\Ball\\Ball",
 *                        "Speed": 1.5, "CollisionBox": {"Rectangle": [-3,-3,6,6]}}}
 *                   Properties, here and in scenes: an object {Name: value} or an array [{"Name": "Position",
 *                   "Vector3": [16,32,0]}]; kept in order. Typed: Int32 Single Boolean String Vector2 Vector3
 *                   Rectangle Color Null; a bare value is Int32 (integer), Single (has . or e), Boolean or String.
 *  *.playfield.json Playfield: a list of layers (TileLayer / GameObjectLayer). Tile rows top to bottom, each an
 *                   array of ids or a string: "1 0 12" (separated) or "1..1A" (one char per tile: . or 0 = empty,
 *                   1-9, A-Z = 10-35). Ids are Tile.tileId: 0 empty, n = cell n-1 of the tileset (row-major).
 *                   A tileset with no .tex source is generated (16 cells per row).
 *                       {"layers": [
 *                          {"type": "TileLayer", "name": "Collision", "collision": true, "hidden": true,
 *                           "tileset": "", "tileScale": 16, "size": [18,14], "tiles": ["111111111111111111", "1....1"]},
 *                          {"type": "GameObjectLayer", "name": "Objects"}]}
 *  *.scene.json     Scene2d. "playfield" is an asset name (a playfield shared by many scenes) or an inline playfield
 *                   object (written as <asset>_Playfield). levelType: None Level Boss Bonus Shop Frontend Editor
 *                   SacredPlace Mountain Ice (Scene2d.LevelType) or a number. objects[].template is a template asset
 *                   (has a backslash) or a class name; "name" and "position" are shorthands for the Name/Position
 *                   (Vector3) properties, put first. "grid" (an object, or an array of them) adds one object per
 *                   character of "rows" other than '.' and ' ', after the listed objects, row by row: the legend entry
 *                   of that character (template or class, properties), at origin + cell × (column, row), named
 *                   <legend "name", else the template's last segment>_<row>_<column> (<grid number>_ before the row
 *                   when there are several grids). Object names must be unique.
 *                       {"playfield": "2d\\Level\\Playfield\\World1\\Begin", "levelType": "Level", "offset": [16,0],
 *                        "background": "#000000", "hud": "Syriren.Game.HUD.WizorbHUD", "music": "Audio\\Music\\BGM_Title",
 *                        "useEarclip": true,
 *                        "objects": [{"template": "2d\\Actor2d\\Ball", "name": "Ball1", "position": [144,180]}],
 *                        "grid": {"origin": [24,36], "cell": [16,8], "rows": ["AAAA.BB"],
 *                                 "legend": {"A": {"template": "2d\\Actor2d\\Blocks\\Brick"},
 *                                            "B": {"template": "2d\\Actor2d\\Blocks\\Brick", "name": "Gold",
 *                                                  "properties": {"DropType": 1}}}}}
 *  *.spritefont.json SpriteFont drawn from the built-in 5x8 pixel font, white on transparent, default char '?'.
 *                       {"spacing": 1, "lineSpacing": 10, "spaceWidth": 3}
 *  *.gamefont.json  engine GameFont (GameFontReader) + its glyph texture (chars 32..255, proportional rects).
 *                       {"texture": "Fonts\\OutlineWhite", "color": "#ffffff", "outline": "#202020",
 *                        "baseline": 0, "spacing": 1, "spaceSize": 4}
 *  *.sfxlist        SoundEffects: short 16-bit mono 22050 Hz tones (pitch from the name hash unless given), one per
 *                   line, relative to the list:  Menu\Click [freq] [duration]
 *  *.music.json     music: <name>.wav (PCM 16-bit mono 22050 Hz, 44-byte header, whole seconds, quiet arpeggio).
 *                       {"seconds": 4, "tempo": 4, "volume": 0.08}
 *  *.musiclist      many of them:  BGM_Title [seconds]
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace ContentBuilder;

static class Program
{
    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var pos = args.Where(a => !a.StartsWith("--")).ToArray();
        if (pos.Length != 2)
        {
            Console.Error.WriteLine("usage: dotnet ContentBuilder.dll <sourceDir> <outDir> [--force] [--quiet]");
            return 2;
        }
        var b = new Builder(Path.GetFullPath(pos[0]), Path.GetFullPath(pos[1]))
        {
            Force = args.Contains("--force"),
            Quiet = args.Contains("--quiet"),
        };
        try
        {
            return b.Run();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"ContentBuilder: error CB000: {e}");
            return 1;
        }
    }
}

sealed class OutFile
{
    public string Rel;       // relative output path, '/' separators
    public byte[] Data;
    public string Source;    // source file that produced it
}

/// <summary>Something an animation or tile layer needs from a texture it names.</summary>
sealed class TexNeed
{
    public readonly List<int[]> Frames = new();  // frame rects to draw
    public int TileScale, MaxTile;               // tileset grid
    public readonly List<string> Users = new();
}

sealed partial class Builder
{
    public readonly string Src, Out;
    public bool Force, Quiet;

    readonly ConcurrentDictionary<string, OutFile> m_outputs = new(StringComparer.Ordinal);
    readonly ConcurrentDictionary<string, TexNeed> m_texNeeds = new(StringComparer.Ordinal);
    readonly ConcurrentBag<(string asset, string from, string file, bool soft)> m_refs = new();
    readonly ConcurrentQueue<string> m_errors = new(), m_warnings = new();

    const string MANIFEST = ".contentbuilder";

    public Builder(string src, string outDir) { Src = src; Out = outDir; }

    // ---------------------------------------------------------------------------------------------
    public int Run()
    {
        var sw = Stopwatch.StartNew();
        if (!Directory.Exists(Src))
        {
            Console.Error.WriteLine($"{Src}: error CB001: source directory not found");
            return 1;
        }
        var sources = Directory.EnumerateFiles(Src, "*", SearchOption.AllDirectories)
            .Select(f => Rel(f))
            .Where(r => !r.Split('/').Any(p => p.StartsWith('.')))
            .OrderBy(r => r, StringComparer.Ordinal).ToList();

        string stamp = BuilderStamp();
        string manifestPath = Path.Combine(Out, MANIFEST);
        if (!Force && UpToDate(manifestPath, stamp, sources))
        {
            if (!Quiet) Console.WriteLine($"ContentBuilder: {sources.Count} sources up to date ({sw.ElapsedMilliseconds} ms)");
            return 0;
        }

        Parallel.ForEach(sources, rel =>
        {
            try { Compile(rel); }
            catch (SourceError e) { Error(rel, e.Line, e.Message); }
            catch (JsonException e) { Error(rel, (int)(e.LineNumber ?? -1) + 1, "bad JSON: " + e.Message); }
            catch (Exception e) { Error(rel, 0, (e.InnerException ?? e).ToString()); }
        });

        GenerateNeededTextures();
        CheckReferences();

        foreach (var w in m_warnings.OrderBy(x => x)) Console.WriteLine(w);
        if (!m_errors.IsEmpty)
        {
            foreach (var e in m_errors.OrderBy(x => x)) Console.Error.WriteLine(e);
            Console.Error.WriteLine($"ContentBuilder: {m_errors.Count} error(s), nothing written");
            return 1;
        }

        // write what changed, delete what a previous run wrote and no source produces any more
        Directory.CreateDirectory(Out);
        int written = 0;
        Parallel.ForEach(m_outputs.Values, o =>
        {
            string path = Path.Combine(Out, o.Rel);
            if (!Force && File.Exists(path) && new FileInfo(path).Length == o.Data.Length && File.ReadAllBytes(path).AsSpan().SequenceEqual(o.Data))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp" + Environment.CurrentManagedThreadId;
            File.WriteAllBytes(tmp, o.Data);
            File.Move(tmp, path, true);
            Interlocked.Increment(ref written);
        });
        int removed = 0;
        foreach (var old in ReadManifest(manifestPath).outputs)
        {
            if (m_outputs.ContainsKey(old)) continue;
            string p = Path.Combine(Out, old);
            if (!File.Exists(p)) continue;
            File.Delete(p);
            removed++;
            for (var d = Path.GetDirectoryName(p); d != null && d.Length > Out.Length && d.StartsWith(Out) && !Directory.EnumerateFileSystemEntries(d).Any(); d = Path.GetDirectoryName(d))
                Directory.Delete(d);
        }
        WriteManifest(manifestPath, stamp, sources, m_outputs.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList());

        if (!Quiet)
            Console.WriteLine($"ContentBuilder: {sources.Count} sources -> {m_outputs.Count} files in {Out} " +
                              $"({written} written, {removed} removed, {m_warnings.Count} warnings, {sw.ElapsedMilliseconds} ms)");
        return 0;
    }

    // ---------------------------------------------------------------------------------------------
    // dispatch

    static readonly string[] KINDS =
    {
        ".scene.json", ".playfield.json", ".template.json", ".anim.json", ".spritefont.json", ".gamefont.json",
        ".tex.json", ".music.json", ".texlist", ".sfxlist", ".musiclist", ".txt",
    };

    void Compile(string rel)
    {
        string kind = KINDS.FirstOrDefault(k => rel.EndsWith(k, StringComparison.OrdinalIgnoreCase));
        if (kind == null)
        {
            Warn(rel, 0, "unknown source type, skipped (see the list at the top of tools/ContentBuilder/Program.cs)");
            return;
        }
        string baseRel = rel.Substring(0, rel.Length - kind.Length);   // Content-relative, '/' separators, no suffix
        string asset = baseRel.Replace('/', '\\');
        string text = File.ReadAllText(Path.Combine(Src, rel));
        switch (kind.ToLowerInvariant())
        {
            case ".txt": StringTable(rel, asset, text); break;
            case ".scene.json": Scene(rel, asset, Json(text)); break;
            case ".playfield.json": Emit(rel, asset, PlayfieldXnb(rel, asset, Json(text))); break;
            case ".template.json": Template(rel, asset, Json(text)); break;
            case ".anim.json": Animation(rel, asset, Json(text)); break;
            case ".spritefont.json": SpriteFont(rel, asset, Json(text)); break;
            case ".gamefont.json": GameFont(rel, asset, Json(text)); break;
            case ".tex.json": TextureDesc(rel, asset, Json(text)); break;
            case ".music.json": Music(rel, baseRel, Json(text)); break;
            case ".texlist": ForEachListLine(rel, text, (a, t, line) => TexFromList(rel, a, t, line)); break;
            case ".sfxlist": ForEachListLine(rel, text, (a, t, line) => SfxFromList(rel, a, t, line)); break;
            case ".musiclist": ForEachListLine(rel, text, (a, t, line) => MusicFromList(rel, a, t, line)); break;
        }
    }

    // ---------------------------------------------------------------------------------------------
    // plumbing

    string Rel(string full) => Path.GetRelativePath(Src, full).Replace('\\', '/');

    public static string Norm(string asset) => (asset ?? "").Replace('/', '\\').Trim('\\');
    static string AssetToRel(string asset) => Norm(asset).Replace('\\', '/');

    void Emit(string source, string asset, byte[] data) => Put(source, AssetToRel(asset) + ".xnb", data);

    void Put(string source, string outRel, byte[] data)
    {
        var o = new OutFile { Rel = outRel, Data = data, Source = source };
        if (!m_outputs.TryAdd(outRel, o))
            Error(source, 0, $"{outRel} is also produced by {m_outputs[outRel].Source}");
    }

    void Ref(string asset, string from, string file, bool soft = false)
    {
        if (!string.IsNullOrEmpty(asset)) m_refs.Add((asset, from, file, soft));
    }

    void Error(string rel, int line, string msg) =>
        m_errors.Enqueue($"{Path.Combine(Src, rel)}{(line > 0 ? $"({line})" : "")}: error CB100: {msg}");

    void Warn(string rel, int line, string msg) =>
        m_warnings.Enqueue($"{Path.Combine(Src, rel)}{(line > 0 ? $"({line})" : "")}: warning CB200: {msg}");

    static readonly JsonDocumentOptions JSON_OPTIONS = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    static JsonElement Json(string text) => JsonDocument.Parse(text, JSON_OPTIONS).RootElement;

    static string BuilderStamp()
    {
        var f = new FileInfo(typeof(Builder).Assembly.Location);
        return f.Exists ? $"{f.Length}-{f.LastWriteTimeUtc.Ticks}" : "?";
    }

    sealed class Manifest
    {
        public string stamp { get; set; } = "";
        public List<string> sources { get; set; } = new();
        public List<string> outputs { get; set; } = new();
    }

    static Manifest ReadManifest(string path)
    {
        try { return File.Exists(path) ? JsonSerializer.Deserialize<Manifest>(File.ReadAllText(path)) ?? new() : new(); }
        catch (JsonException) { return new(); }
    }

    static void WriteManifest(string path, string stamp, List<string> sources, List<string> outputs) =>
        File.WriteAllText(path, JsonSerializer.Serialize(new Manifest { stamp = stamp, sources = sources, outputs = outputs },
                                                         new JsonSerializerOptions { WriteIndented = true }));

    /// <summary>Fast path: same builder, same source list, no source newer than the manifest, every output present.</summary>
    bool UpToDate(string manifestPath, string stamp, List<string> sources)
    {
        if (!File.Exists(manifestPath)) return false;
        var m = ReadManifest(manifestPath);
        if (m.stamp != stamp || !m.sources.SequenceEqual(sources, StringComparer.Ordinal)) return false;
        var t = File.GetLastWriteTimeUtc(manifestPath);
        return sources.All(s => File.GetLastWriteTimeUtc(Path.Combine(Src, s)) < t)
               && m.outputs.All(o => File.Exists(Path.Combine(Out, o)));
    }
}

sealed class SourceError : Exception
{
    public readonly int Line;
    public SourceError(string msg, int line = 0) : base(msg) { Line = line; }
}
