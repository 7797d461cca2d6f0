/*
 * Renders the moon map into software RGBA canvases. Build turns ring and planet config entries,
 * plus a per-level lookup, into positioned planets. Render rasterizes a framed background with a
 * legend, dotted ring sprites, a halo and one labelled sprite per planet, all scaled from map
 * units to pixels. Canvas draws every shape through Area, which asks a coverage function per pixel
 * and blends with Rgba.Over, giving antialiased edges. HitTest uses the same Wobble offsets as the
 * time-based motion, so the pointer test follows moved planets. Layout, InfoPanel and Info size
 * and fill the side tab.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlriVex
{
    public struct Rgba
    {
        public Rgba(byte r, byte g, byte b, byte a = 255) { R = r; G = g; B = b; A = a; }
        public byte R, G, B, A;
        /// <summary>
        /// Multiplies each colour channel, clamps it at 255 and keeps alpha; for example, Green
        /// (3,231,21) scaled by 0.55 gives (1,127,11).
        /// </summary>
        public Rgba Scale(float k) => new Rgba((byte)Math.Min(255, R * k), (byte)Math.Min(255, G * k), (byte)Math.Min(255, B * k), A);

        /// <summary>
        /// Source-over blend of non-premultiplied colours, where a is coverage clamped to [0,1] and
        /// scales the source alpha. An opaque source at a=0.5 over an opaque destination gives oa=1
        /// and an even mix.
        /// </summary>
        public static Rgba Over(Rgba dst, Rgba src, float a)
        {
            var sa = src.A / 255f * Math.Min(1, Math.Max(0, a));
            var da = dst.A / 255f;
            var oa = sa + da * (1 - sa);
            byte Mix(byte s, byte d) => (byte)((s * sa + d * da * (1 - sa)) / oa);
            // A fully transparent result returns all-zero instead of dividing by oa.
            return oa <= 0 ? default : new Rgba(Mix(src.R, dst.R), Mix(src.G, dst.G), Mix(src.B, dst.B), (byte)(oa * 255));
        }
    }

    public class Palette
    {
        public Rgba Panel = new Rgba(8, 10, 9, 238);
        public Rgba Accent = new Rgba(255, 100, 30);
        public Rgba Green = new Rgba(3, 231, 21);
        public Rgba Dark = new Rgba(3, 12, 6);
        public Rgba Dim => Green.Scale(0.55f);
    }

    public class LevelInfo
    {
        /// <summary>
        /// Locked starts true and Found false, so a level with no info counts as not got unless its
        /// planet is Base.
        /// </summary>
        public bool Found, Locked = true;
        public int Price;
        public string Risk, Weather, Text;
        /// <summary>
        /// When null, Info shows the weather row in green.
        /// </summary>
        public Rgba? WeatherColor;
    }

    public class Planet
    {
        public string Name;
        /// <summary>
        /// X, Y and R are in map units. Phase lies in [0, 6.27] and comes from the name in Build.
        /// </summary>
        public float X, Y, R, Phase;
        public bool Star, Square, Base, Got, Hub;
        public LevelInfo Info;
    }

    public class Label
    {
        public string Text;
        /// <summary>
        /// W is set only for the long text labels in Info; everywhere else it stays 0.
        /// </summary>
        public float X, Y, Size, W;
        public Rgba Color;
        public bool Bold;
        // 0 centre, 1 right, -1 left
        public int Align;
    }

    /// RGBA software canvas.
    public class Canvas
    {
        public int W, H;
        /// <summary>
        /// Row-major: pixel (x, y) is at index y * W + x.
        /// </summary>
        public Rgba[] Px;

        public Canvas(int w, int h, Rgba fill = default)
        {
            W = w; H = h; Px = Enumerable.Repeat(fill, w * h).ToArray();
        }

        /// <summary>
        /// Scans the square of half-size ext around the centre, clipped to the canvas, and samples
        /// alpha at each pixel centre relative to (cx, cy). Over clamps the result, so coverage
        /// above 1 counts as solid and coverage at or below 0 leaves the pixel untouched.
        /// </summary>
        public void Area(float cx, float cy, float ext, Func<float, float, float> alpha, Rgba c)
        {
            for (int py = (int)Math.Max(0, cy - ext); py <= Math.Min(H - 1, cy + ext); py++)
                for (int px = (int)Math.Max(0, cx - ext); px <= Math.Min(W - 1, cx + ext); px++)
                {
                    var a = alpha(px + 0.5f - cx, py + 0.5f - cy);
                    if (a > 0) Px[py * W + px] = Rgba.Over(Px[py * W + px], c, a);
                }
        }
        static float D(float x, float y) => (float)Math.Sqrt(x * x + y * y);
        /// <summary>
        /// Coverage ramps from 1 to 0 across one pixel at the edge; with r=5, a pixel centre at
        /// distance 5 gets 0.5.
        /// </summary>
        public void Disc(float cx, float cy, float r, Rgba c) => Area(cx, cy, r + 1, (x, y) => r - D(x, y) + 0.5f, c);
        /// <summary>
        /// Outline of width w centred on radius r, with the same one-pixel edge ramp.
        /// </summary>
        public void Circle(float cx, float cy, float r, float w, Rgba c) => Area(cx, cy, r + w + 1, (x, y) => w / 2 - Math.Abs(D(x, y) - r) + 0.5f, c);
        /// <summary>
        /// Square outline measured by max(|x|, |y|), so h is the half side and w the stroke width.
        /// </summary>
        public void Square(float cx, float cy, float h, float w, Rgba c) => Area(cx, cy, h + w + 1, (x, y) => w / 2 - Math.Abs(Math.Max(Math.Abs(x), Math.Abs(y)) - h) + 0.5f, c);

        /// Filled box from (x0, y0) to (x1, y1), scaled by a; fractional coordinates give half-covered edge pixels.
        public void Box(float x0, float y0, float x1, float y1, Rgba c, float a = 1)
            => Area((x0 + x1) / 2, (y0 + y1) / 2, Math.Max(x1 - x0, y1 - y0) / 2 + 1,
                (x, y) => Math.Min(Math.Min((x1 - x0) / 2 - Math.Abs(x) + 0.5f, (y1 - y0) / 2 - Math.Abs(y) + 0.5f), 1) * a, c);

        /// <summary>
        /// Ten vertices alternate between outer radius R and inner radius 0.45R. The first points
        /// up, because y grows downward.
        /// </summary>
        public void Star(float cx, float cy, float R, Rgba c)
        {
            var pts = Enumerable.Range(0, 10).Select(k =>
            {
                var an = -Math.PI / 2 + k * Math.PI / 5;
                var rr = k % 2 == 1 ? R * 0.45f : R;
                return (rr * (float)Math.Cos(an), rr * (float)Math.Sin(an));
            }).ToArray();
            // Even-odd ray crossing test against the polygon. Each inside sample adds a quarter of
            // full coverage.
            float In(float x, float y)
            {
                bool inside = false;
                for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
                    if (pts[i].Item2 > y != pts[j].Item2 > y
                        && x < (pts[j].Item1 - pts[i].Item1) * (y - pts[i].Item2) / (pts[j].Item2 - pts[i].Item2) + pts[i].Item1)
                        inside = !inside;
                return inside ? .25f : 0;
            }
            // A 2x2 grid of quarter-pixel offset samples gives coverage of 0, .25, .5, .75 or 1.
            Area(cx, cy, R + 1, (x, y) => In(x - .25f, y - .25f) + In(x + .25f, y - .25f) + In(x - .25f, y + .25f) + In(x + .25f, y + .25f), c);
        }

        /// <summary>
        /// Dark disc, then Dim on alternate cells 4*s wide. The +99 moves the grid origin off the
        /// centre. A Dim outline goes last.
        /// </summary>
        public void Checker(float cx, float cy, float r, float s, Palette pal)
        {
            Disc(cx, cy, r, pal.Dark);
            Area(cx, cy, r + 1, (x, y) =>
                ((int)Math.Floor((x + 99) / s / 4) + (int)Math.Floor((y + 99) / s / 4)) % 2 == 0
                    ? r - D(x, y) + 0.5f : 0, pal.Dim);
            Circle(cx, cy, r, 1.4f * s, pal.Dim);
        }

        /// <summary>
        /// Thin border at 55% on all four edges plus solid L-shaped corner brackets of length 26s.
        /// The minimums keep the strokes visible at small scale.
        /// </summary>
        public void Frame(Rgba c, float s)
        {
            var t = Math.Max(1.5f, 2 * s); var L = 26 * s; var th = Math.Max(2, 3.5f * s);
            Box(0, 0, W, t, c, .55f); Box(0, H - t, W, H, c, .55f);
            Box(0, 0, t, H, c, .55f); Box(W - t, 0, W, H, c, .55f);
            Box(0, 0, L, th, c); Box(0, 0, th, L, c);
            Box(W - L, 0, W, th, c); Box(W - th, 0, W, L, c);
            Box(0, H - th, L, H, c); Box(0, H - L, th, H, c);
            Box(W - L, H - th, W, H, c); Box(W - th, H - L, W, H, c);
        }
    }

    public class Sprite
    {
        public Canvas C;
        public float X, Y; // centre, in pixels of the map square
        public List<Label> Labels = new List<Label>();
    }

    public class Frame
    {
        /// <summary>
        /// Side is the square's pixel size, and S is pixels per map unit.
        /// </summary>
        public int Side;
        public float S;
        public Canvas Bg, Halo;
        public List<Sprite> Rings = new List<Sprite>(), Planets = new List<Sprite>();
        public List<Label> Labels = new List<Label>();
    }

    /// Level data, wobble and rendering.
    public class MapCore
    {
        /// <summary>
        /// Radii of the visible rings only; hidden rings can still place planets.
        /// </summary>
        public List<float> Rings = new List<float>();
        public List<Planet> Planets = new List<Planet>();
        public float Size, Center;
        public string Hint = "M";

        /// <summary>
        /// Keeps only lowercased letters and digits, so "Ring 7-Alpha" becomes "ring7alpha".
        /// </summary>
        public static string Key(string s) => new string(s.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        /// <summary>
        /// Invariant culture makes "12.5" parse the same in any locale. Malformed input throws.
        /// </summary>
        static float Num(string s) => float.Parse(s.Trim(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Ring values are "radius[,hidden]", keyed "RingN". Planet values are either "center" or
        /// "ring, angleDegrees" followed by flags. Flags are matched anywhere in the list.
        /// </summary>
        public static MapCore Build(IEnumerable<KeyValuePair<string, string>> rings,
            IEnumerable<KeyValuePair<string, string>> planets, Func<string, LevelInfo> level)
        {
            var m = new MapCore();
            var all = new Dictionary<int, float>();
            foreach (var r in rings)
            {
                var p = r.Value.Split(',');
                var rad = Num(p[0]);
                // A repeated ring number overwrites the earlier radius. A key that isn't "Ring"
                // plus an integer throws.
                all[int.Parse(r.Key.Replace("Ring", "").Trim())] = rad;
                if (p.Length <= 1 || !p[1].Trim().Equals("hidden", StringComparison.OrdinalIgnoreCase))
                    m.Rings.Add(rad);
            }
            // Largest ring radius plus a 90-unit margin, whether or not that ring is hidden; a
            // largest radius of 300 gives Center 390 and Size 780.
            m.Center = (all.Count > 0 ? all.Values.Max() : 0) + 90;
            m.Size = 2 * m.Center;
            foreach (var pl in planets)
            {
                var p = pl.Value.Split(',').Select(x => x.Trim().ToLowerInvariant()).ToList();
                // A null lookup result becomes a default LevelInfo, which is locked and not found.
                var lv = level(Key(pl.Key)) ?? new LevelInfo();
                var t = new Planet { Name = pl.Key, Info = lv,
                    Star = p.Contains("star"), Square = p.Contains("circle") || p.Contains("square"),
                    Base = p.Contains("base"), Phase = pl.Key.Sum(c => (int)c) % 628 / 100f };
                t.Got = t.Base || (lv.Found && !lv.Locked);
                // With price 400, size is 4. A base planet then gets R = 0.85*17 = 14.45 and any
                // other planet 0.85*19 = 16.15.
                var size = (float)Math.Sqrt(Math.Max(0, lv.Price)) / 5;
                if (p[0] == "center")
                {
                    t.X = t.Y = m.Center; t.R = 0.85f * 30; t.Hub = true;
                }
                else if (p.Count >= 2 && all.TryGetValue((int)Num(p[0]), out var ring))
                {
                    // Degrees, where 0 points right and angles turn clockwise on the y-down
                    // canvas; ring radius 200 at 90 gives (Center, Center+200).
                    var rad = Num(p[1]) * Math.PI / 180;
                    t.X = m.Center + (float)Math.Cos(rad) * ring;
                    t.Y = m.Center + (float)Math.Sin(rad) * ring;
                    t.R = 0.85f * (t.Base ? 13 + Math.Min(8, size) : 15 + Math.Min(9, size));
                }
                else continue;
                m.Planets.Add(t);
            }
            return m;
        }

        /// Ring i's angle at time t.
        public static float RingAngle(int i, float t) => (i % 2 == 0 ? 1 : -1) * t * 3 / (1 + .3f * i);
        /// <summary>
        /// Offsets of up to 1.6 map units. The two frequencies differ, so the path is not a simple
        /// circle.
        /// </summary>
        public (float, float) Wobble(int i, float t)
        {
            var p = Planets[i];
            return (1.6f * (float)Math.Sin(t * .9f + p.Phase), 1.6f * (float)Math.Cos(t * 1.13f + p.Phase * 1.7f));
        }

        /// <summary>
        /// mx and my are in map units. Returns the first planet in list order within max(R+4, 12),
        /// or -1; R=14.45 gives a hit radius of 18.45.
        /// </summary>
        public int HitTest(float mx, float my, float t)
        {
            for (int i = 0; i < Planets.Count; i++)
            {
                var (wx, wy) = Wobble(i, t);
                var dx = mx - Planets[i].X - wx; var dy = my - Planets[i].Y - wy;
                if (dx * dx + dy * dy <= Math.Pow(Math.Max(Planets[i].R + 4, 12), 2)) return i;
            }
            return -1;
        }

        public Frame Render(int side, Palette pal)
        {
            // With side 780 and Size 780, one map unit is one pixel.
            var s = side / Size;
            var pad = 22 * s;
            var fr = new Frame { Side = side, S = s, Bg = new Canvas(side, side, pal.Panel) };
            fr.Bg.Frame(pal.Accent, s);
            foreach (var rad in Rings)
            {
                var R = rad * s;
                // The dot count comes from the circumference in map units, so dots sit about 7
                // units apart at any scale.
                var n = (int)Math.Ceiling(2 * Math.PI * rad / 7);
                var boxS = (int)Math.Ceiling(2 * R + 6);
                var cv = new Canvas(boxS, boxS);
                for (int k = 0; k < n; k++)
                {
                    var a = k * 2 * Math.PI / n;
                    cv.Disc(boxS / 2f + (float)Math.Cos(a) * R, boxS / 2f + (float)Math.Sin(a) * R, .9f * s, pal.Dim.Scale(.8f));
                }
                // Each ring sprite is centred on the map centre in pixels.
                fr.Rings.Add(new Sprite { C = cv, X = Center * s, Y = Center * s });
            }
            var h = (int)Math.Ceiling(80 * s);
            fr.Halo = new Canvas(h, h);
            fr.Halo.Circle(h / 2f, h / 2f, 34 * s, 3 * s, pal.Accent);

            foreach (var p in Planets)
            {
                var R = p.R * s;
                var box = (int)Math.Ceiling(2 * R + 6);
                var bg = new Canvas(box, box);
                var c = box / 2f;
                if (p.Base) bg.Checker(c, c, R, s, pal);
                else
                {
                    bg.Disc(c, c, R, p.Got ? pal.Green : pal.Dark);
                    bg.Circle(c, c, R, 1.8f * s, p.Got ? pal.Green : pal.Dim.Scale(1.4f));
                }
                // The item glyph is dark on filled green planets and green otherwise, so it stays
                // visible.
                var item = p.Got && !p.Base ? pal.Dark : pal.Green;
                if (p.Square) bg.Square(c, c, Math.Max(6, p.R * .42f) * s, 2.6f * s, item);
                if (p.Star) bg.Star(c, c, Math.Max(8, p.R * .62f) * s, item);

                var sp = new Sprite { C = bg, X = p.X * s, Y = p.Y * s };
                var sub = p.Base ? pal.Dim : p.Got ? pal.Green : pal.Dim.Scale(1.25f);
                void Add(string t, float x, float y, float size, Rgba col, bool b = false, int a = 0) => sp.Labels.Add(new Label { Text = t, X = x, Y = y, Size = size, Color = col, Bold = b, Align = a });
                // The hub's name sits above it. Other planets get their name and price below.
                if (p.Hub) Add(p.Name.ToUpperInvariant(), 0, -R - 19 * s, 15 * s, sub, true);
                else
                {
                    Add(p.Name.ToUpperInvariant(), 0, R + 1 * s, 15 * s, sub, !p.Base);
                    Add(p.Info.Price.ToString(CultureInfo.InvariantCulture), 0, R + 15 * s, 13 * s,
                        p.Got && !p.Base ? pal.Green.Scale(.9f) : pal.Dim);
                }
                fr.Planets.Add(sp);
            }

            // legend + title
            void T(string t, float x, float y, float size, Rgba col, bool bold = false, int a = 0) => fr.Labels.Add(new Label { Text = t, X = x, Y = y, Size = size, Color = col, Bold = bold, Align = a });
            T("JOURNEY MAP", pad, pad, 24 * s, pal.Accent, true, -1);
            T("QUAROREN'S MOONS", pad, pad + 28 * s, 13 * s, pal.Dim, false, -1);
            // Five 22s rows starting 110s above the bottom padding end exactly at that padding.
            var lx = pad + 9 * s; var ly = side - pad - 110 * s; var row = 22 * s;
            var items = new (string, Action<float, float>)[]
            {
                ("UNLOCKED", (x, y) => fr.Bg.Disc(x, y, 7 * s, pal.Green)),
                ("LOCKED", (x, y) => { fr.Bg.Disc(x, y, 7 * s, pal.Dark); fr.Bg.Circle(x, y, 7 * s, 1.8f * s, pal.Dim.Scale(1.4f)); }),
                ("DESTINY ITEM", (x, y) => fr.Bg.Star(x, y, 8.4f * s, pal.Green)),
                ("APPARATUS ITEM", (x, y) => fr.Bg.Square(x, y, 4.9f * s, 2.4f * s, pal.Green)),
                ("BASE GAME", (x, y) => fr.Bg.Checker(x, y, 7 * s, s, pal))
            };
            for (int i = 0; i < items.Length; i++)
            {
                var y = ly + row * i;
                // Icons are drawn straight into Bg, centred 8s below the row top.
                items[i].Item2(lx, y + 8 * s);
                T(items[i].Item1, lx + 16 * s, y, 13 * s, pal.Dim.Scale(1.3f), false, -1);
            }
            // Right-aligned close hint showing the current Hint key.
            T("[" + Hint + "] / [ESC]  CLOSE", side - pad, side - pad - 16 * s, 13 * s, pal.Dim.Scale(1.3f), false, 1);
            return fr;
        }

        /// Map square and info tab placement on a screen of the given size.
        public static (int, float, float, float, int) Layout(int sw, int sh)
        {
            // The map side is 92% of screen height, capped so the map plus tab and gap (factor
            // 1.42) fit in 96% of the width. On 1920x1080, pH=993, tabW=397 and the map x is
            // 463.5, since 1873.4 fits under 1881.6.
            int pH = (int)Math.Min(.92f * sh, .96f * sw / 1.42f);
            int tabW = (int)(.4f * pH);
            var gap = .02f * pH;
            var x = (sw - pH) / 2f;
            // When map and tab overflow, the pair is centred together instead of the map alone.
            // The tuple is (side, mapX, mapY, tabX, tabW).
            if (x + pH + gap + tabW > .98f * sw) x = (sw - pH - gap - tabW) / 2f;
            return (pH, x, (sh - pH) / 2f, x + pH + gap, tabW);
        }

        /// <summary>
        /// Tab background with the same panel colour and frame as the map.
        /// </summary>
        public static Canvas InfoPanel(int w, int h, Palette pal, float s)
        {
            var cv = new Canvas(w, h, pal.Panel);
            cv.Frame(pal.Accent, s);
            return cv;
        }

        /// Drops whole tags and collapses runs of blank lines.
        public static string Clean(string t) => t == null ? null :
            Regex.Replace(Regex.Replace(Regex.Replace(t, "<[^>]*>", ""), "\\r", ""), "\\n{3,}", "\n\n").Trim();

        /// <summary>
        /// Builds tab labels top-down, advancing y after each. A null planet gives only the
        /// pointing prompt.
        /// </summary>
        public static List<Label> Info(Planet p, float w, float s, Palette pal)
        {
            var l = new List<Label>();
            var pad = 22 * s;
            float y = pad;
            void T(string t, float x, float size, Rgba c, bool bold = false, int align = -1, float width = 0)
            { l.Add(new Label { Text = t, X = x, Y = y, Size = size, Color = c, Bold = bold, Align = align, W = width }); }
            if (p == null)
            {
                T("MOON INFO", pad, 24 * s, pal.Accent, true, -1); y += 34 * s;
                T("Point at a moon to see its terminal INFO.", pad, 13 * s, pal.Dim.Scale(1.3f), width: w - 2 * pad);
                return l;
            }
            var lv = p.Info;
            T(p.Name.ToUpperInvariant(), pad, 24 * s, pal.Accent, true, -1); y += 38 * s;
            // Values start at 42% of the inner width.
            var kw = .42f * (w - 2 * pad);
            void Row(string k, string v, Rgba c)
            {
                // Empty values skip the whole row, so the hub has no price row and a planet
                // without flags has no SPECIAL row.
                if (string.IsNullOrEmpty(v)) return;
                T(k, pad, 13 * s, pal.Green); T(v, pad + kw, 15 * s, c, true, -1); y += 22 * s;
            }
            Row("RISK LEVEL", lv.Risk, pal.Accent);
            Row("ROUTE PRICE", p.Hub ? null : lv.Price.ToString(CultureInfo.InvariantCulture), pal.Green);
            Row("STATUS", p.Got ? "UNLOCKED" : "LOCKED", p.Got ? pal.Green : pal.Dim.Scale(1.4f));
            Row("WEATHER", lv.Weather, lv.WeatherColor ?? pal.Green);
            // Joins the non-null flag names; no flags gives an empty string, which Row drops.
            Row("SPECIAL", string.Join(", ", new[] { p.Star ? "DESTINY ITEM" : null, p.Square ? "APPARATUS ITEM" : null, p.Base ? "BASE GAME" : null }.Where(x => x != null)), pal.Green);
            y += 10 * s;
            // Text is used as stored; Clean is not applied here.
            T(string.IsNullOrEmpty(lv.Text) ? "No terminal info." : lv.Text, pad, 13 * s, pal.Dim.Scale(1.45f), width: w - 2 * pad);
            return l;
        }
    }
}
