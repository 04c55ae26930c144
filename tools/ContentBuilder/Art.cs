/*
 * Draws placeholder art and generates placeholder audio as raw bytes. Canvas holds premultiplied
 * RGBA pixels and draws boxes, borders and text into them. Text comes from PixelFont, whose glyph
 * dictionary is built lazily on first use from hex row strings plus accented letters composed from
 * base glyphs. Rgba parses hex colours and derives repeatable colours from names with an FNV-1a
 * hash. Synth seeds its tunes from the same hash, makes 16-bit mono samples, and packs them as
 * either an XNB sound-effect payload or a WAV file.
 */
using System.Text;

namespace ContentBuilder;

/// <summary>RGBA8 image, stored premultiplied (what Texture2DReader hands to the GPU as-is).</summary>
sealed class Canvas
{
    /// <summary>
    /// Both sizes are clamped to at least 1 in the constructor, so Pixels is never empty.
    /// </summary>
    public readonly int W, H;
    public readonly byte[] Pixels;

    public Canvas(int w, int h)
    {
        W = Math.Max(1, w);
        H = Math.Max(1, h);
        // Four bytes per pixel, row-major, so a 3x2 canvas holds 24 bytes.
        Pixels = new byte[W * H * 4];
    }

    public void Set(int x, int y, Rgba c)
    {
        // Out-of-range pixels are silently ignored, so Fill, Border and Label can draw shapes that
        // run off the canvas.
        if (x < 0 || y < 0 || x >= W || y >= H) return;
        // For example, x=2, y=1 on a canvas with W=3 gives (3+2)*4 = 20.
        int i = (y * W + x) * 4;
        // Integer premultiply, for example R=200 with A=128 stores 100; the pixel is overwritten,
        // not blended with what was there.
        Pixels[i] = (byte)(c.R * c.A / 255);
        Pixels[i + 1] = (byte)(c.G * c.A / 255);
        Pixels[i + 2] = (byte)(c.B * c.A / 255);
        Pixels[i + 3] = c.A;
    }

    public void Fill(int x, int y, int w, int h, Rgba c)
    {
        // Loop bounds are clamped to the canvas; a zero or negative w or h gives an empty loop.
        for (int j = Math.Max(0, y); j < Math.Min(H, y + h); j++)
            for (int i = Math.Max(0, x); i < Math.Min(W, x + w); i++)
                Set(i, j, c);
    }

    public void Border(int x, int y, int w, int h, Rgba c)
    {
        if (w <= 0 || h <= 0) return;
        // Top and bottom edges; with h == 1 both calls hit the same row.
        for (int i = x; i < x + w; i++) { Set(i, y, c); Set(i, y + h - 1, c); }
        // Left and right columns, which also redraw the four corners.
        for (int j = y; j < y + h; j++) { Set(x, j, c); Set(x + w - 1, j, c); }
    }

    /// <summary>Flat colour with a 1-px border.</summary>
    public void Box(int x, int y, int w, int h, Rgba fill, Rgba border)
    {
        // Fill runs first so the border colour wins on the outer ring of pixels.
        Fill(x, y, w, h, fill);
        Border(x, y, w, h, border);
    }

    /// <summary>Draws text with the built-in 5x8 font, clipped to (x,y,w,h); returns false if it did not fit.</summary>
    public bool Label(string text, int x, int y, int maxW, int maxH, Rgba c)
    {
        // At least H-1 = 7 rows are needed, enough for rows 0..6 even if row 7 is cut off.
        if (maxH < PixelFont.H - 1) return false;
        int px = x;
        foreach (char ch in text)
        {
            // Any character without a glyph is drawn as '?', which the ASCII table defines.
            var g = PixelFont.Get(ch) ?? PixelFont.Get('?');
            // Stops at the first glyph that would cross maxW. The result is true if something was
            // drawn: with maxW=10 and 5-px glyphs, the first fits, the second would end at x+11,
            // so it returns true.
            if (px + g.Width > x + maxW) return px > x;
            // Rows are clipped to maxH, and columns start at g.Left so trimmed blank columns are
            // skipped.
            for (int r = 0; r < PixelFont.H && r < maxH; r++)
                for (int k = 0; k < g.Width; k++)
                    if (g.On(g.Left + k, r)) Set(px + k, y + r, c);
            // Glyphs are separated by a 1-px gap.
            px += g.Width + 1;
        }
        return true;
    }
}

/// <summary>
/// Straight (not premultiplied) colour; Canvas.Set does the premultiplying.
/// </summary>
readonly struct Rgba
{
    public readonly byte R, G, B, A;
    /// <summary>
    /// Each channel is cast to byte, so callers are expected to pass values in 0..255.
    /// </summary>
    public Rgba(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
    public static readonly Rgba Transparent = new(0, 0, 0, 0);
    public static readonly Rgba White = new(255, 255, 255);
    public static readonly Rgba Black = new(0, 0, 0);

    /// <summary>
    /// RGB is multiplied and clamped while alpha is kept; (200,100,50) scaled by 1.5 gives
    /// (255,150,75).
    /// </summary>
    public Rgba Scale(float f) => new((int)Math.Clamp(R * f, 0, 255), (int)Math.Clamp(G * f, 0, 255), (int)Math.Clamp(B * f, 0, 255), A);

    /// <summary>"#rrggbb" or "#rrggbbaa".</summary>
    public static bool TryParse(string s, out Rgba c)
    {
        // c stays all zero whenever the result is false.
        c = default;
        if (s == null || !s.StartsWith('#') || (s.Length != 7 && s.Length != 9)) return false;
        try
        {
            // v(i) reads two hex digits starting at index i; bad digits throw a FormatException,
            // which is caught below.
            int v(int i) => Convert.ToInt32(s.Substring(i, 2), 16);
            // For example "#3060c0" gives (48, 96, 192, 255).
            c = new Rgba(v(1), v(3), v(5), s.Length == 9 ? v(7) : 255);
            return true;
        }
        catch (FormatException) { return false; }
    }

    /// <summary>A stable, fairly saturated colour picked from the name (FNV-1a; string.GetHashCode is randomized per run).</summary>
    public static Rgba FromName(string name, int salt = 0)
    {
        // A nonzero salt gives the same name a different colour; with salt 0 this is the plain
        // hash.
        uint h = Hash(name) + (uint)salt * 0x9E3779B9u;
        // Hue is in sextants, 0 up to just under 6.
        float hue = (h % 360) / 60f;
        // Other hash bits pick saturation in 0.45..0.69 and value in 0.70..0.89.
        float s = 0.45f + ((h >> 9) % 25) / 100f, v = 0.70f + ((h >> 17) % 20) / 100f;
        // HSV to RGB: c is the chroma, x the second-largest component, m the amount added to all
        // three channels.
        float c = v * s, x = c * (1 - Math.Abs(hue % 2 - 1)), m = v - c;
        (float r, float g, float b) = (int)hue switch
        {
            0 => (c, x, 0f), 1 => (x, c, 0f), 2 => (0f, c, x), 3 => (0f, x, c), 4 => (x, 0f, c), _ => (c, 0f, x)
        };
        // For example, hue sextant 0 with x=0, s=0.5 and v=0.8 gives c=0.4 and m=0.4, so the
        // result is (204, 102, 102).
        return new Rgba((int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255));
    }

    public static uint Hash(string s)
    {
        uint h = 2166136261;
        // One XOR and multiply per UTF-16 char; uint arithmetic wraps silently.
        foreach (char ch in s) { h ^= ch; h *= 16777619; }
        return h;
    }
}

/// <summary>
/// The builder's own 5x8 bitmap font (rows top to bottom, bit 4 = left column; capitals use rows 0..6,
/// row 7 holds descenders). ASCII 32..126, the Latin-1 letters French needs, and a few typographic marks.
/// </summary>
static class PixelFont
{
    public const int H = 8;

    public sealed class Glyph
    {
        /// <summary>
        /// Each row uses the low 5 bits.
        /// </summary>
        public readonly byte[] Rows = new byte[H];
        public int Left, Width; // trimmed columns (proportional width)
        /// <summary>
        /// Anything outside the 5x8 grid reads as off, so callers need no bounds checks; column 0
        /// tests bit 0x10.
        /// </summary>
        public bool On(int col, int row) => row >= 0 && row < H && col >= 0 && col < 5 && (Rows[row] & (0x10 >> col)) != 0;
    }

    /// <summary>
    /// Lazy runs Build once, on the first Get or Chars, and by default does so safely across
    /// threads.
    /// </summary>
    static readonly Lazy<Dictionary<char, Glyph>> ms_glyphs = new(Build);

    /// <summary>
    /// Returns null for characters with no glyph.
    /// </summary>
    public static Glyph Get(char c) => ms_glyphs.Value.TryGetValue(c, out var g) ? g : null;
    public static IEnumerable<char> Chars => ms_glyphs.Value.Keys.OrderBy(c => c);

    // 7 or 8 rows as hex pairs.
    static readonly string[] ASCII =
    {
        /* 32 ' ' */ "00000000000000", /* ! */ "04040404000004", /* " */ "0A0A0A00000000", /* # */ "0A0A1F0A1F0A0A",
        /* $ */ "040F140E051E04", /* % */ "18190204081303", /* & */ "0C12140815120D", /* ' */ "0C040800000000",
        /* ( */ "02040808080402", /* ) */ "08040202020408", /* * */ "0004150E150400", /* + */ "0004041F040400",
        /* , */ "00000000000C0408", /* - */ "0000001F000000", /* . */ "00000000000C0C", /* / */ "00010204081000",
        /* 0 */ "0E11131519110E", /* 1 */ "040C040404040E", /* 2 */ "0E11010204081F", /* 3 */ "1F02040201110E",
        /* 4 */ "02060A121F0202", /* 5 */ "1F101E0101110E", /* 6 */ "0608101E11110E", /* 7 */ "1F010204080808",
        /* 8 */ "0E11110E11110E", /* 9 */ "0E11110F01020C", /* : */ "000C0C000C0C00", /* ; */ "000C0C000C0408",
        /* < */ "02040810080402", /* = */ "00001F001F0000", /* > */ "08040201020408", /* ? */ "0E110102040004",
        /* @ */ "0E11010D15150E", /* A */ "0E1111111F1111", /* B */ "1E11111E11111E", /* C */ "0E11101010110E",
        /* D */ "1C12111111121C", /* E */ "1F10101E10101F", /* F */ "1F10101E101010", /* G */ "0E11101711110F",
        /* H */ "1111111F111111", /* I */ "0E04040404040E", /* J */ "0702020202120C", /* K */ "11121418141211",
        /* L */ "1010101010101F", /* M */ "111B1515111111", /* N */ "11111915131111", /* O */ "0E11111111110E",
        /* P */ "1E11111E101010", /* Q */ "0E11111115120D", /* R */ "1E11111E141211", /* S */ "0F10100E01011E",
        /* T */ "1F040404040404", /* U */ "1111111111110E", /* V */ "11111111110A04", /* W */ "1111111515150A",
        /* X */ "11110A040A1111", /* Y */ "1111110A040404", /* Z */ "1F01020408101F", /* [ */ "0E08080808080E",
        /* \ */ "00100804020100", /* ] */ "0E02020202020E", /* ^ */ "040A1100000000", /* _ */ "0000000000001F",
        /* ` */ "08040200000000", /* a */ "00000E010F110F", /* b */ "1010161911111E", /* c */ "00000E1010110E",
        /* d */ "01010D1311110F", /* e */ "00000E111F100E", /* f */ "0609081C080808", /* g */ "00000F11110F010E",
        /* h */ "10101619111111", /* i */ "04000C0404040E", /* j */ "020006020202120C", /* k */ "10101214181412",
        /* l */ "0C04040404040E", /* m */ "00001A15151111", /* n */ "00001619111111", /* o */ "00000E1111110E",
        /* p */ "00001E11111E1010", /* q */ "00000F11110F0101", /* r */ "00001619101010", /* s */ "00000E100E011E",
        /* t */ "08081C08080906", /* u */ "0000111111130D", /* v */ "00001111110A04", /* w */ "0000111115150A",
        /* x */ "0000110A040A11", /* y */ "00001111110F010E", /* z */ "00001F0204081F", /* { */ "02040408040402",
        /* | */ "04040404040404", /* } */ "08040402040408", /* ~ */ "00000815020000",
    };

    static Dictionary<char, Glyph> Build()
    {
        var d = new Dictionary<char, Glyph>();
        // Entry i becomes character 32+i, so the table must list ASCII 32..126 in order with no
        // gaps.
        for (int i = 0; i < ASCII.Length; i++) d[(char)(32 + i)] = Make(ASCII[i]);

        // accents: two rows above a lowercase body; capitals are squeezed to 5 rows (rows 2 and 5 dropped) under them
        var acc = new Dictionary<char, (byte, byte)>
        {
            // Accent mark rows for rows 0 and 1, keyed by the mark character used in the latin
            // string below.
            ['\''] = (0x02, 0x04), ['`'] = (0x08, 0x04), ['^'] = (0x04, 0x0A), [':'] = (0x0A, 0x00), ['~'] = (0x05, 0x0A),
        };
        void Accent(char target, char b, char a)
        {
            var g = new Glyph();
            // A lowercase 'i' base is taken from the helper glyph 'ı' instead of 'i'.
            var src = d[b == 'i' ? 'ı' : b].Rows;
            if (char.IsUpper(b))
            {
                // The five kept rows go into rows 2..6, under the two accent rows.
                int[] keep = { 0, 1, 3, 4, 6 };
                for (int k = 0; k < 5; k++) g.Rows[2 + k] = src[keep[k]];
                g.Rows[7] = src[7];
            }
            else
                Array.Copy(src, g.Rows, H);
            // The accent overwrites rows 0 and 1, replacing whatever the base had there.
            g.Rows[0] = acc[a].Item1;
            g.Rows[1] = acc[a].Item2;
            // The width is recomputed because the accent may reach columns the base did not.
            Trim(g);
            d[target] = g;
        }
        // 'ı' must exist before any Accent call uses it.
        d['ı'] = Make("00000C0404040E");
        string latin = "ÀA` ÁA' ÂA^ ÃA~ ÄA: ÈE` ÉE' ÊE^ ËE: ÌI` ÍI' ÎI^ ÏI: ÑN~ ÒO` ÓO' ÔO^ ÕO~ ÖO: ÙU` ÚU' ÛU^ ÜU: ÝY' " +
                       "àa` áa' âa^ ãa~ äa: èe` ée' êe^ ëe: ìi` íi' îi^ ïi: ñn~ òo` óo' ôo^ õo~ öo: ùu` úu' ûu^ üu: ýy' ÿy:";
        // Each entry is three characters: the new character, its base letter, its accent mark.
        foreach (var t in latin.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Accent(t[0], t[1], t[2]);
        // 'ı' is removed again, so Get('ı') returns null.
        d.Remove('ı');
        d['Ç'] = Make("0E11101010110E04"); // C with a cedilla in row 7
        d['ç'] = Make("00000E1010110E04");
        d['«'] = Make("00050A140A0500");
        d['»'] = Make("00140A050A1400");
        d['°'] = Make("0C12120C000000");
        d['¡'] = Make("04000404040404");
        d['¿'] = Make("0400040810110E");
        d['©'] = Make("0E11171917110E");
        d['·'] = Make("00000004000000");
        d['×'] = Make("0000110A040A11");
        d['Œ'] = Make("0F14141714140F");
        d['œ'] = Make("00000A1517140B");
        d['€'] = Make("07081E081E0807");
        d['\u2018'] = Make("06040200000000"); // ‘
        // These aliases share the same Glyph instance as their source.
        d['\u2019'] = d['\''];                 // ’
        d['\u201C'] = d['"'];                  // “
        d['\u201D'] = d['"'];                  // ”
        d['\u2013'] = d['-'];                  // –
        d['\u2014'] = Make("0000001F000000");  // —
        d['\u2026'] = Make("00000000000015");  // …
        d['\u00A0'] = d[' '];                  // no-break space
        return d;
    }

    static Glyph Make(string hex)
    {
        var g = new Glyph();
        // A string with only 7 hex pairs leaves row 7 at zero; pairs beyond 8 are ignored.
        for (int r = 0; r * 2 < hex.Length && r < H; r++) g.Rows[r] = Convert.ToByte(hex.Substring(r * 2, 2), 16);
        Trim(g);
        return g;
    }

    static void Trim(Glyph g)
    {
        // l starts past the last column and r before the first, so a glyph with no lit pixel ends
        // with r < 0.
        int l = 5, r = -1;
        for (int row = 0; row < H; row++)
            for (int c = 0; c < 5; c++)
                if (g.On(c, row)) { l = Math.Min(l, c); r = Math.Max(r, c); }
        // Otherwise the width spans the lit columns of all rows; pixels in columns 1..3 give Left
        // 1 and Width 3.
        if (r < 0) { g.Left = 0; g.Width = 3; } // blank (space): 3 px advance
        else { g.Left = l; g.Width = r - l + 1; }
    }
}

/// <summary>Generated PCM audio: 16-bit mono.</summary>
static class Synth
{
    /// <summary>
    /// The sample rate shared by Tone, Tune and both headers.
    /// </summary>
    public const int RATE = 22050;

    /// <summary>A short blip: square-ish wave with a pitch sweep and exponential decay.</summary>
    public static short[] Tone(float freq, float seconds, float volume, string wave, float sweep)
    {
        // Always at least one sample.
        int n = Math.Max(1, (int)(RATE * seconds));
        var s = new short[n];
        double phase = 0;
        for (int i = 0; i < n; i++)
        {
            // t is the progress through the sound, from 0 up to just under 1.
            double t = (double)i / n;
            // The sweep is linear; with sweep -0.5 the pitch falls toward half of freq by the end.
            double f = freq * (1 + sweep * t);
            // The phase is accumulated so the wave stays continuous while the frequency changes.
            phase += f / RATE;
            double p = phase % 1.0;
            double v = wave switch
            {
                "sine" => Math.Sin(2 * Math.PI * p),
                _ => p < 0.5 ? 0.6 : -0.6,
            };
            // Exponential decay times a 3 ms fade-in and a 5 ms fade-out.
            double env = Math.Exp(-4 * t) * Math.Min(1, i / (RATE * 0.003)) * Math.Min(1, (n - i) / (RATE * 0.005));
            s[i] = (short)(v * env * volume * 32767);
        }
        return s;
    }

    /// <summary>A quiet looping arpeggio on a pentatonic scale chosen from the name; length is a whole number of
    /// seconds (Song.cs streams 1-s buffers and loops by re-reading the data from its start).</summary>
    public static short[] Tune(string name, int seconds, float notesPerSecond, float volume)
    {
        uint h = Rgba.Hash(name);
        int[] scale = { 0, 2, 4, 7, 9, 12, 14, 16 };
        // The root is 220 Hz raised by h%12 semitones, so it falls in 220..about 415 Hz.
        double root = 110 * Math.Pow(2, (h % 12) / 12.0) * 2;
        int n = RATE * seconds;
        var s = new short[n];
        // Samples per note; 4 notes per second gives 5512.
        int noteLen = Math.Max(1, (int)(RATE / notesPerSecond));
        var pattern = new int[8];
        // Eight scale steps, each picked by 3 hash bits.
        for (int k = 0; k < 8; k++) pattern[k] = scale[(int)((h >> (k * 3)) % (uint)scale.Length)];
        double phase = 0, bassPhase = 0;
        for (int i = 0; i < n; i++)
        {
            int note = i / noteLen, inNote = i % noteLen;
            double f = root * Math.Pow(2, pattern[note % 8] / 12.0);
            // The bass sits an octave below the root and moves once every 8 notes through the same
            // pattern.
            double fb = root / 2 * Math.Pow(2, pattern[(note / 8) % 8] / 12.0);
            phase += f / RATE;
            bassPhase += fb / RATE;
            // A 10 ms attack, then decay to e^-3 by the end of the note.
            double env = Math.Min(1, inNote / (RATE * 0.01)) * Math.Exp(-3.0 * inNote / noteLen);
            double v = Math.Sin(2 * Math.PI * phase) * env + 0.5 * Math.Sin(2 * Math.PI * bassPhase);
            double edge = Math.Min(1, Math.Min(i, n - i) / (RATE * 0.02)); // no click at the loop point
            // The melody peaks at 1 and the bass at 0.5, so dividing by 1.5 keeps the sum within
            // range.
            s[i] = (short)(v / 1.5 * edge * volume * 32767);
        }
        return s;
    }

    static byte[] Pcm(short[] samples)
    {
        var b = new byte[samples.Length * 2];
        // BlockCopy uses the machine's byte order; on big-endian machines the pairs are swapped so
        // the output is always little-endian.
        Buffer.BlockCopy(samples, 0, b, 0, b.Length);
        if (!BitConverter.IsLittleEndian) for (int i = 0; i < b.Length; i += 2) (b[i], b[i + 1]) = (b[i + 1], b[i]);
        return b;
    }

    /// <summary>SoundEffectReader payload: int32 18 · WAVEFORMATEX · int32 dataLen · PCM · int32 loopStart · int32 loopLength · int32 durationMs.</summary>
    public static byte[] SoundEffectXnb(short[] samples)
    {
        var x = new XnbWriter(ReaderNames.SoundEffect);
        var w = x.Writer;
        // 18 is the byte count of the format fields that follow (2+2+4+4+2+2+2).
        w.Write(18);
        w.Write((short)1);          // wFormatTag PCM
        w.Write((short)1);          // nChannels
        w.Write(RATE);              // nSamplesPerSec
        // Bytes per second equals the rate times the 2-byte block alignment.
        w.Write(RATE * 2);          // nAvgBytesPerSec
        w.Write((short)2);          // nBlockAlign
        w.Write((short)16);         // wBitsPerSample
        w.Write((short)0);          // cbSize
        var pcm = Pcm(samples);
        w.Write(pcm.Length);
        w.Write(pcm);
        w.Write(0);                 // loop start (samples)
        // The loop covers every sample.
        w.Write(samples.Length);    // loop length (samples)
        // Duration in rounded milliseconds; 22050 samples gives 1000.
        w.Write((int)Math.Round(samples.Length * 1000.0 / RATE));
        return x.ToArray();
    }

    /// <summary>Canonical 44-byte RIFF/WAVE: "fmt " chunk of 16 bytes, then "data" (what Song.cs parses).</summary>
    public static byte[] Wav(short[] samples)
    {
        var pcm = Pcm(samples);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms, Encoding.ASCII);
        w.Write("RIFF"u8.ToArray());
        // The RIFF size counts "WAVE" (4), the fmt chunk (8+16) and the data header (8), which is
        // 36, plus the PCM bytes.
        w.Write(36 + pcm.Length);
        w.Write("WAVE"u8.ToArray());
        w.Write("fmt "u8.ToArray());
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(RATE);
        w.Write(RATE * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8.ToArray());
        w.Write(pcm.Length);
        w.Write(pcm);
        // Flushed before ToArray so no written bytes are left in the writer.
        w.Flush();
        return ms.ToArray();
    }
}
