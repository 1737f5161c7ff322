/*
 * Builds every image the overlay menu uses by writing pixels into new RGBA32 Texture2D objects
 * marked DontSave, then wraps them in IMGUI GUIStyles. Each shape maker follows one of two
 * patterns, and both turn the result into alpha for anti-aliasing. The first measures a distance
 * from each pixel centre to the shape: a signed rounded box, a capsule segment, a circle or a line
 * segment. The second counts how many of 8x8 subsamples fall inside the shape.
 * UpdateAccentOnlyStyles reads AccentColor and _isGlassTheme, destroys each previous accent
 * texture and stores the new textures and styles in fields shared with the rest of the partial
 * class. Every maker ends with Apply so its pixel writes take effect before a style draws them.
 */
using System;
using UnityEngine;

namespace SyndicateMod
{
    public partial class SyndicateGUI : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds only the textures and styles whose colours come from AccentColor; call it after
        /// AccentColor changes. Each block destroys the old texture before making its replacement,
        /// because DontSave textures are not unloaded by Unity on their own. The steps run in order
        /// inside one try. If a maker throws, the styles assigned before it already hold the new
        /// accent, later ones keep their old textures, and the error is only logged.
        /// </summary>
        private void UpdateAccentOnlyStyles()
        {
            try
            {
                // 1. Watermark highlighter accent line
                if (_watermarkAccentLineTex != null) Destroy(_watermarkAccentLineTex);
                // A 4x4 single-colour texture; with CreateSolidStyle's zero border it stretches
                // evenly over whatever line rect it is drawn in.
                _watermarkAccentLineTex = MakeSolidTexture(4, 4, AccentColor);
                _watermarkAccentLineStyle = CreateSolidStyle(_watermarkAccentLineTex);

                // --- CUSTOM TOGGLE SWITCH (UnityExplorer Style) ---
                Color switchTopFill = Color.Lerp(AccentColor, Color.white, 0.15f);
                // The track gradient runs from 15% toward white at the top to 15% toward black at
                // the bottom, with a border 35% toward white. For an accent of (0.2, 0.4, 0.8) the
                // top fill is (0.32, 0.49, 0.83).
                Color switchBotFill = Color.Lerp(AccentColor, Color.black, 0.15f);
                Color switchBorder = Color.Lerp(AccentColor, Color.white, 0.35f);

                // Make knob dark if the accent is bright (creates a crisp contrast ring)
                bool isBrightAccent = AccentColor.r > 0.88f && AccentColor.g > 0.88f && AccentColor.b > 0.88f;
                // All three channels must exceed 0.88 for the dark knob. An accent of (0.95, 0.95,
                // 0.95) gets the dark grey knob, while (1, 0.9, 0.5) keeps the white one because
                // blue fails the test.
                Color knobTopFill = isBrightAccent ? new Color(0.14f, 0.15f, 0.18f, 1f) : Color.white;
                Color knobBotFill = isBrightAccent ? new Color(0.09f, 0.10f, 0.12f, 1f) : new Color(0.92f, 0.93f, 0.96f, 1f);
                Color knobBorder = isBrightAccent ? new Color(0.25f, 0.27f, 0.32f, 1f) : new Color(0.88f, 0.90f, 0.95f, 1f);

                // Track is 36x20, Knob is 16x16
                if (_switchTrackOnTex != null) Destroy(_switchTrackOnTex);
                // Only the "on" track and knob are built here. Their styles have zero slice
                // borders, so drawing the 36x20 track at another size stretches its rounded ends
                // too.
                _switchTrackOnTex = MakeToggleTrackTexture(36, 20, switchTopFill, switchBotFill, switchBorder);
                _switchTrackOnStyle = CreateSolidStyle(_switchTrackOnTex);

                if (_switchKnobOnTex != null) Destroy(_switchKnobOnTex);
                // The knob colours picked above go into a 16x16 circle that carries its own drop
                // shadow.
                _switchKnobOnTex = MakeToggleKnobTexture(16, knobTopFill, knobBotFill, knobBorder);
                _switchKnobOnStyle = CreateSolidStyle(_switchKnobOnTex);

                // --- CUSTOM SLIDERS & TABS (Ice Glass & Dark) ---
                if (_isGlassTheme)
                {
                    // Slider track is a capsule: 16x8 scaled down
                    if (_sliderFillTex != null) Destroy(_sliderFillTex);
                    // The capsule fill is the accent with a border 20% toward white. The 4 px
                    // slice border covers the 3.5 px end radius of an 8 px-high capsule, so the
                    // round ends stay unstretched when the fill bar is drawn at any width.
                    _sliderFillTex = MakeSliderCapsuleTexture(16, 8, AccentColor, Color.Lerp(AccentColor, Color.white, 0.2f));
                    _sliderFillStyle = CreateSlicedStyle(_sliderFillTex, 4);

                    // Slider knobs are 14x14 high quality circles with high-fidelity subtle rim/inner ring distinction
                    Color knobFill = Color.white;
                    // The thumb is a white core with an accent ring; the hover variant moves the
                    // ring halfway to white, so hover changes only the ring's shade, not the
                    // shape.
                    Color knobBorderRing = AccentColor;
                    Color knobBorderRingHover = Color.Lerp(AccentColor, Color.white, 0.5f);

                    if (_sliderThumbTex != null) Destroy(_sliderThumbTex);
                    // The normal and hover thumbs are separate textures, each destroyed and
                    // rebuilt on its own.
                    _sliderThumbTex = MakeSliderKnobTexture(14, knobFill, knobBorderRing);
                    _sliderThumbStyle = CreateSolidStyle(_sliderThumbTex);

                    if (_sliderThumbHoverTex != null) Destroy(_sliderThumbHoverTex);
                    _sliderThumbHoverTex = MakeSliderKnobTexture(14, knobFill, knobBorderRingHover);
                    _sliderThumbHoverStyle = CreateSolidStyle(_sliderThumbHoverTex);

                    // The tab highlight body is the accent at 22% alpha, so tab content behind it
                    // stays visible, and its border is 35% toward white.
                    Color slidingTopFill = new Color(AccentColor.r, AccentColor.g, AccentColor.b, 0.22f);
                    Color slidingBorder = Color.Lerp(AccentColor, Color.white, 0.35f);
                    if (_tabSlidingOverlayTex != null) Destroy(_tabSlidingOverlayTex);
                    // A 32x32 rounded square with radius 6 and a 1 px border, sliced with 6 px
                    // borders so the corner curves keep their shape when the highlight is
                    // stretched to a tab's width.
                    _tabSlidingOverlayTex = MakeRoundedRectTexture(32, 6, 1f, slidingTopFill, slidingBorder);
                    _tabSlidingOverlayStyle = CreateSlicedStyle(_tabSlidingOverlayTex, 6);
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text and returns; the caller gets no other sign that the
                // rebuild stopped partway.
                Debug.LogError("[SyndicateGUI] UpdateAccentOnlyStyles error: " + ex);
            }
        }

        /// <summary>
        /// Wraps a texture in a 9-slice style: IMGUI draws borderSize pixels at every edge at
        /// native size and stretches only the middle, so a borderSize above half the texture's
        /// smaller side leaves no middle to stretch.
        /// </summary>
        private static GUIStyle CreateSlicedStyle(Texture2D tex, int borderSize)
        {
            // Only the normal state gets a background; hover, active and other states keep
            // GUIStyle defaults, so a hover look needs its own style, as the slider thumb has.
            GUIStyle s = new GUIStyle { normal = { background = tex } };
            RectOffset r = new RectOffset();
            r.left = r.right = r.top = r.bottom = borderSize;
            s.border = r;
            return s;
        }
        /// <summary>
        /// With zero slice borders IMGUI stretches the whole texture over the target rect. Flat
        /// fills are unaffected, but curved shapes such as the track and knob distort unless drawn
        /// at their texture size.
        /// </summary>
        private static GUIStyle CreateSolidStyle(Texture2D tex)
        {
            GUIStyle s = new GUIStyle { normal = { background = tex } };
            RectOffset r = new RectOffset();
            r.left = r.right = r.top = r.bottom = 0; // Fix stretching artifacts on solid fills
            s.border = r;
            return s;
        }
        /// <summary>
        /// Hard-edged square box: pixels within borderThickness of any edge take borderColor and
        /// the rest take fillColor. Size 8 with thickness 1 gives a 28-pixel ring around a 6x6
        /// fill, and a thickness of 4 or more makes the whole 8x8 border.
        /// </summary>
        private static Texture2D MakeSquareBoxTexture(int size, int borderThickness, Color fillColor, Color borderColor)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // Point filtering keeps the pixel-exact border crisp when scaled instead of blurring
            // it into the fill.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool isBorder = x < borderThickness || x >= size - borderThickness ||
                                    y < borderThickness || y >= size - borderThickness;
                    tex.SetPixel(x, y, isBorder ? borderColor : fillColor);
                }
            }
            // SetPixel only changes the texture's CPU copy; Apply uploads the pixels, so it must
            // run after the loops and before the texture is drawn.
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Uses the same square-ring rule as the box maker: a pixel is border when its x or y lies
        /// within borderThickness of either edge, so thickness 0 gives an all-fill square.
        /// </summary>
        private static Texture2D MakeCheckboxTexture(int size, int borderThickness, Color fillColor, Color borderColor)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool isBorder = x < borderThickness || x >= size - borderThickness ||
                                    y < borderThickness || y >= size - borderThickness;
                    tex.SetPixel(x, y, isBorder ? borderColor : fillColor);
                }
            }
            tex.Apply();
            return tex;
        }
        /// <summary>
        /// Square convenience overload that passes size as both width and height.
        /// </summary>
        private static Texture2D MakeRoundedRectTexture(int size, float radius, float borderThickness, Color fillColor, Color borderColor)
        {
            return MakeRoundedRectTexture(size, size, radius, borderThickness, fillColor, borderColor);
        }

        /// <summary>
        /// Anti-aliased rounded rectangle from a signed distance field: each pixel centre is
        /// measured against a box that fills the whole texture, with corner radius radius, and the
        /// distance is negative inside. Alpha fades from full at distance -0.5 to zero at +0.5. The
        /// colour blends from border to fill across one pixel, starting borderThickness inside the
        /// edge.
        /// </summary>
        private static Texture2D MakeRoundedRectTexture(int width, int height, float radius, float borderThickness, Color fillColor, Color borderColor)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            float cx = width * 0.5f;
            float cy = height * 0.5f;
            Vector2 halfSize = new Vector2(cx, cy);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Pixel centres are shifted by half a pixel and moved so that (0,0) is the
                    // texture middle, which lets SdRoundedBox handle all four quadrants by
                    // symmetry.
                    float px = (x + 0.5f) - cx;
                    float py = (y + 0.5f) - cy;
                    float dist = SdRoundedBox(new Vector2(px, py), halfSize, radius);

                    // Pixels fully outside keep the border RGB with zero alpha, so bilinear
                    // filtering at the edge blends toward the border colour rather than toward
                    // black.
                    if (dist > 0.5f)
                    {
                        tex.SetPixel(x, y, new Color(borderColor.r, borderColor.g, borderColor.b, 0f));
                    }
                    else
                    {
                        // Worked case for 32x32, radius 6, border 1: pixel (0,16) has dist -0.5,
                        // giving alphaFactor 1 and t 0, which is pure border. Pixel (1,16) has
                        // dist -1.5, giving t 1, which is pure fill. Corner pixel (0,0) has dist
                        // about 1.78 and stays transparent.
                        float alphaFactor = Mathf.Clamp01(0.5f - dist);
                        float t = Mathf.Clamp01(-borderThickness + 0.5f - dist);

                        Color transparentBorder = new Color(borderColor.r, borderColor.g, borderColor.b, borderColor.a * alphaFactor);
                        Color transparentFill = new Color(fillColor.r, fillColor.g, fillColor.b, fillColor.a * alphaFactor);

                        // Both endpoints are scaled by the same alphaFactor before mixing, so the
                        // edge fade applies equally whichever colour dominates the pixel.
                        Color c = Color.Lerp(transparentBorder, transparentFill, t);
                        tex.SetPixel(x, y, c);
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Square convenience overload that passes size as both width and height and forwards
        /// blurAmount unchanged.
        /// </summary>
        private static Texture2D MakeGlassRoundedRectTexture(int size, float radius, float borderThickness, Color topFillColor, Color bottomFillColor, Color topBorderColor, Color bottomBorderColor, float blurAmount = 0.45f)
        {
            return MakeGlassRoundedRectTexture(size, size, radius, borderThickness, topFillColor, bottomFillColor, topBorderColor, bottomBorderColor, blurAmount);
        }

        /// <summary>
        /// Works like the plain rounded rectangle, but the fill and border colours are vertical
        /// gradients from the bottom row to the top. Pixels at least borderThickness inside the
        /// edge get three brightness terms scaled by blurAmount: a top highlight, an inner edge
        /// glow and a fixed grain.
        /// </summary>
        private static Texture2D MakeGlassRoundedRectTexture(int width, int height, float radius, float borderThickness, Color topFillColor, Color bottomFillColor, Color topBorderColor, Color bottomBorderColor, float blurAmount = 0.45f)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            float cx = width * 0.5f;
            float cy = height * 0.5f;
            Vector2 halfSize = new Vector2(cx, cy);

            for (int y = 0; y < height; y++)
            {
                // Row 0 is the bottom in Texture2D coordinates, so fraction 0 uses the bottom
                // colours and 1 the top; Max(1, ...) avoids dividing by zero when height is 1.
                float fraction = (float)y / Mathf.Max(1, height - 1);
                Color fillC = Color.Lerp(bottomFillColor, topFillColor, fraction);
                Color borderC = Color.Lerp(bottomBorderColor, topBorderColor, fraction);

                for (int x = 0; x < width; x++)
                {
                    float px = (x + 0.5f) - cx;
                    float py = (y + 0.5f) - cy;
                    float dist = SdRoundedBox(new Vector2(px, py), halfSize, radius);

                    if (dist > 0.5f)
                    {
                        tex.SetPixel(x, y, new Color(borderC.r, borderC.g, borderC.b, 0f));
                    }
                    else
                    {
                        float alphaFactor = Mathf.Clamp01(0.5f - dist);
                        float t = Mathf.Clamp01(-borderThickness + 0.5f - dist);

                        Color transparentBorder = new Color(borderC.r, borderC.g, borderC.b, borderC.a * alphaFactor);
                        Color transparentFill = new Color(fillC.r, fillC.g, fillC.b, fillC.a * alphaFactor);

                        Color c = Color.Lerp(transparentBorder, transparentFill, t);

                        // Apply High-Fidelity Bevel & Reflection (Blurish)
                        float innerDist = -(dist + borderThickness);

                        // innerDist is how far the pixel lies inside the border's inner edge.
                        // Negative values, meaning the border itself and the fading rim, get none
                        // of the effects, so the border colour stays exact.
                        if (innerDist >= 0f)
                        {
                            // 1. Bright specular reflection on the top highlight rim
                            // The highlight grows over the top 35% of the height. At fraction 1
                            // and the default blurAmount of 0.45 it adds 0.0405 to each channel of
                            // a full-fill pixel, and the 1.8 power keeps it near zero just above
                            // fraction 0.65.
                            if (fraction > 0.65f)
                            {
                                float bevelAmount = Mathf.Pow((fraction - 0.65f) / 0.35f, 1.8f) * (0.09f * blurAmount) * t;
                                c.r = Mathf.Clamp01(c.r + bevelAmount);
                                c.g = Mathf.Clamp01(c.g + bevelAmount);
                                c.b = Mathf.Clamp01(c.b + bevelAmount);
                            }

                            // 2. Light spread on the inner border noise glow (Gaussian-like blur simulation)
                            if (innerDist < 2.5f)
                            {
                                // The glow fades linearly across the first 2.5 px inside the
                                // border: with the default blurAmount it adds 0.036 at innerDist
                                // 0, 0.0144 at 1.5 and nothing from 2.5 on.
                                float glowAmount = (1.0f - (innerDist / 2.5f)) * (0.08f * blurAmount) * t;
                                c.r = Mathf.Clamp01(c.r + glowAmount);
                                c.g = Mathf.Clamp01(c.g + glowAmount);
                                c.b = Mathf.Clamp01(c.b + glowAmount);
                            }

                            // 3. Static noise texture for high-quality "blurish" film grain look
                            if (blurAmount > 0.01f)
                            {
                                // Simple pseudo-random noise using pixel coordinates
                                float random = Mathf.Sin(x * 12.9898f + y * 78.233f) * 43758.5453f;
                                // The sine hash depends only on x and y, so the grain is identical
                                // every time the texture is rebuilt. Its fractional part minus 0.5
                                // lies in [-0.5, 0.5), which gives at most about ±0.008 per
                                // channel at blurAmount 0.45.
                                float noise = (random - Mathf.Floor(random) - 0.5f) * (blurAmount * 0.035f) * t;
                                c.r = Mathf.Clamp01(c.r + noise);
                                c.g = Mathf.Clamp01(c.g + noise);
                                c.b = Mathf.Clamp01(c.b + noise);
                            }
                        }

                        // Every adjustment clamps each colour channel and leaves alpha untouched,
                        // so the edge fade from alphaFactor is preserved.
                        tex.SetPixel(x, y, c);
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Uniform fill with no filter or wrap mode set, so Texture2D defaults apply; since every
        /// pixel is the same colour, filtering makes no visible difference.
        /// </summary>
        private static Texture2D MakeSolidTexture(int width, int height, Color col)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false) { hideFlags = HideFlags.DontSave };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    tex.SetPixel(x, y, col);
            tex.Apply();
            return tex;
        }


        /// <summary>
        /// Crescent shape: a disc of radius 0.42*size minus an overlapping disc of radius 0.38*size
        /// whose centre is shifted 0.20*size along -35 degrees, toward +x and toward lower rows.
        /// Each pixel tests an 8x8 grid of subsamples, and the count out of 64 becomes the alpha.
        /// </summary>
        private static Texture2D MakeMoonTexture(int size, Color moonColor)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            Vector2 center = new Vector2(size * 0.5f, size * 0.5f);
            float outerRadius = size * 0.42f;

            // Crescent shape sticking out on the side (+X)
            float offsetAngle = -35f * Mathf.Deg2Rad; // Offset towards +X
            Vector2 offsetDir = new Vector2(Mathf.Cos(offsetAngle), Mathf.Sin(offsetAngle));
            // For size 32 the cut centre is about (21.24, 12.33). The texture centre (16,16) lies
            // 6.4 from it, inside the 12.16 cut radius, so it is removed. Point (3,16) is 13 from
            // the centre and about 18.6 from the cut, so the lit side of the crescent faces -x.
            Vector2 cutCenter = center + offsetDir * (size * 0.20f);
            float innerRadius = size * 0.38f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int inside = 0;
                    for (int subY = 0; subY < 8; subY++)
                    {
                        // Subsamples sit at the centres of eight equal slices of the pixel, from x
                        // + 1/16 to x + 15/16, so coverage is measured symmetrically within the
                        // pixel.
                        float sy = y + (subY + 0.5f) / 8.0f;
                        for (int subX = 0; subX < 8; subX++)
                        {
                            float sx = x + (subX + 0.5f) / 8.0f;
                            Vector2 p = new Vector2(sx, sy);

                            float distOuter = Vector2.Distance(p, center);
                            float distInner = Vector2.Distance(p, cutCenter);

                            bool inCircle = distOuter <= outerRadius;
                            bool notCut = distInner > innerRadius;

                            if (inCircle && notCut)
                                inside++;
                        }
                    }

                    float fraction = inside / 64.0f;
                    // One hit out of 64 is already 0.0156, above 0.005, so any covered subsample
                    // keeps partial alpha. Empty pixels get zero alpha with the moon's RGB, which
                    // keeps filtering clean at the edge.
                    if (fraction > 0.005f)
                    {
                        tex.SetPixel(x, y, new Color(moonColor.r, moonColor.g, moonColor.b, moonColor.a * fraction));
                    }
                    else
                    {
                        tex.SetPixel(x, y, new Color(moonColor.r, moonColor.g, moonColor.b, 0f));
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Sun icon: a solid core disc of radius 0.20*size plus eight rays every 45 degrees, each
        /// running from 0.27*size to 0.45*size out from the centre. Coverage is counted with the
        /// same 8x8 subsampling as the moon.
        /// </summary>
        private static Texture2D MakeSunTexture(int size, Color sunColor)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            Vector2 center = new Vector2(size * 0.5f, size * 0.5f);
            float circleRadius = size * 0.20f;
            float rayStart = size * 0.27f;
            float rayEnd = size * 0.45f;
            float rayThickness = size * 0.06f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int inside = 0;
                    for (int subY = 0; subY < 8; subY++)
                    {
                        float sy = y + (subY + 0.5f) / 8.0f;
                        for (int subX = 0; subX < 8; subX++)
                        {
                            float sx = x + (subX + 0.5f) / 8.0f;
                            Vector2 p = new Vector2(sx, sy);

                            float distCircle = Vector2.Distance(p, center);
                            // Samples inside the core count at once and skip all eight ray tests.
                            if (distCircle <= circleRadius)
                            {
                                inside++;
                                continue;
                            }

                            Vector2 diff = p - center;
                            bool isRay = false;

                            for (int i = 0; i < 8; i++)
                            {
                                float angle = i * (Mathf.PI / 4f); // 45 degrees
                                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                                // dot is the distance along a ray's direction and cross is the
                                // distance off its axis. A sample belongs to a ray when it lies
                                // between rayStart and rayEnd along the ray and within the local
                                // half-width across it.
                                float dot = Vector2.Dot(diff, dir);
                                if (dot >= rayStart && dot <= rayEnd)
                                {
                                    float cross = Mathf.Abs(diff.x * dir.y - diff.y * dir.x);
                                    float t = (dot - rayStart) / (rayEnd - rayStart);
                                    // The half-width tapers from rayThickness at the base to 35%
                                    // of it at the tip. For size 32 that is 1.92 px at 8.64 from
                                    // the centre, down to about 0.67 px at 14.4, so each ray is at
                                    // most about 3.8 px wide.
                                    float localThickness = Mathf.Lerp(rayThickness, rayThickness * 0.35f, t);

                                    if (cross <= localThickness)
                                    {
                                        isRay = true;
                                        // One matching ray is enough, so the remaining directions
                                        // are not tested.
                                        break;
                                    }
                                }
                            }

                            if (isRay) inside++;
                        }
                    }

                    float fraction = inside / 64.0f;
                    if (fraction > 0.005f)
                    {
                        tex.SetPixel(x, y, new Color(sunColor.r, sunColor.g, sunColor.b, sunColor.a * fraction));
                    }
                    else
                    {
                        tex.SetPixel(x, y, new Color(sunColor.r, sunColor.g, sunColor.b, 0f));
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Draws a two-segment stroke through p1, p2 and p3, anti-aliased by the same 8x8 subsample
        /// count. The points and stroke width are fractions of the texture size, so the shape keeps
        /// its proportions at any resolution.
        /// </summary>
        private static Texture2D MakeChevronTexture(int width, int height, Color chevronColor, bool pointingDown = false)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            Vector2 p1, p2, p3;
            // In the default layout the arm ends sit at 35% of the width and at 22% and 78% of the
            // height, with the apex at 65% width and mid-height. With pointingDown the arm ends
            // are at 65% of the height and the apex is at 35% height, mid-width: y counts upward
            // from row 0, the bottom row, so the apex shows below the arm ends.
            if (!pointingDown)
            {
                p1 = new Vector2(width * 0.35f, height * 0.22f);
                p2 = new Vector2(width * 0.65f, height * 0.50f);
                p3 = new Vector2(width * 0.35f, height * 0.78f);
            }
            else
            {
                p1 = new Vector2(width * 0.22f, height * 0.65f);
                p2 = new Vector2(width * 0.50f, height * 0.35f);
                p3 = new Vector2(width * 0.78f, height * 0.65f);
            }

            // thickness is compared with the distance to the nearest segment, so it is a
            // half-width taken from the width alone. For width 16 the stroke is about 2.9 px
            // across, 1.44 on each side.
            float thickness = width * 0.09f;

            for (int py = 0; py < height; py++)
            {
                for (int px = 0; px < width; px++)
                {
                    int inside = 0;
                    for (int subY = 0; subY < 8; subY++)
                    {
                        float sy = py + (subY + 0.5f) / 8.0f;
                        for (int subX = 0; subX < 8; subX++)
                        {
                            float sx = px + (subX + 0.5f) / 8.0f;
                            Vector2 p = new Vector2(sx, sy);

                            float d1 = DistanceToLineSegment(p, p1, p2);
                            float d2 = DistanceToLineSegment(p, p2, p3);
                            // The nearer of the two segments decides coverage, so their union
                            // fills the joint at p2 with a rounded corner and no gap.
                            float minDist = Mathf.Min(d1, d2);

                            if (minDist <= thickness)
                                inside++;
                        }
                    }

                    float fraction = inside / 64.0f;
                    if (fraction > 0.005f)
                    {
                        tex.SetPixel(px, py, new Color(chevronColor.r, chevronColor.g, chevronColor.b, chevronColor.a * fraction));
                    }
                    else
                    {
                        tex.SetPixel(px, py, new Color(chevronColor.r, chevronColor.g, chevronColor.b, 0f));
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Finds the distance from p to the closest point on segment ab by projecting ap onto ab
        /// and clamping the parameter to [0,1], so points past either end measure to that endpoint.
        /// Example: with a=(0,0), b=(4,0) and p=(6,3), t clamps from 1.5 to 1, giving the distance
        /// from (4,0), about 3.61.
        /// </summary>
        private static float DistanceToLineSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ap = p - a;
            Vector2 ab = b - a;
            float abSqrMagnitude = ab.sqrMagnitude;
            // A near-zero-length segment would mean dividing by almost zero, so it is treated as
            // the single point a.
            if (abSqrMagnitude < 0.0001f) return ap.magnitude;
            float t = Mathf.Clamp01(Vector2.Dot(ap, ab) / abSqrMagnitude);
            return (ap - ab * t).magnitude;
        }

        /// <summary>
        /// Signed distance to a box centred at the origin with half extents b and corners rounded
        /// by r: negative inside, zero on the edge, positive outside. q shrinks the box by r, then
        /// the outside distance and the negative inside depth are combined and r is subtracted. For
        /// b=(16,16), r=6 and p=(-15.5,0.5), q is (5.5,-9.5) and the result is -0.5, half a pixel
        /// inside.
        /// </summary>
        private static float SdRoundedBox(Vector2 p, Vector2 b, float r)
        {
            Vector2 q = new Vector2(Mathf.Abs(p.x) - b.x + r, Mathf.Abs(p.y) - b.y + r);
            return Vector2.Max(q, Vector2.zero).magnitude +
                   Mathf.Min(Mathf.Max(q.x, q.y), 0.0f) - r;
        }
        /// <summary>
        /// Tints a single-channel alpha mask. The base64 text decodes to one byte per pixel, row by
        /// row with the first row shown at the top, and each pixel gets color's RGB with alpha
        /// color.a times byte/255.
        /// </summary>
        private static Texture2D CreateIconFromAlphaMask(int width, int height, string base64Alpha, Color color)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            byte[] alphaBytes = Convert.FromBase64String(base64Alpha);
            for (int invY = 0; invY < height; invY++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Texture rows count upward from the bottom, so texture row invY reads mask
                    // row height-1-invY; for a 16x16 mask the bottom-left pixel reads byte 240.
                    int index = (height - 1 - invY) * width + x;
                    // Indices past the end of a short mask read as fully transparent instead of
                    // throwing; text that is not valid base64 still throws from
                    // Convert.FromBase64String.
                    float origAlpha = index >= 0 && index < alphaBytes.Length ? alphaBytes[index] / 255f : 0f;
                    Color c = new Color(color.r, color.g, color.b, color.a * origAlpha);
                    tex.SetPixel(x, invY, c);
                }
            }
            // Apply(false) uploads the pixels without recomputing mipmaps; the texture was created
            // without mipmaps.
            tex.Apply(false);
            return tex;
        }
        /// <summary>
        /// Pill-shaped switch track. Each pixel's distance to the horizontal centre segment puts it
        /// in one of four bands: zero alpha outside, a one-pixel fading rim, a solid border band,
        /// or the fill. The fill is a gradient from botFill at the bottom row to topFill at the
        /// top.
        /// </summary>
        private static Texture2D MakeToggleTrackTexture(int width, int height, Color topFill, Color botFill, Color border)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            // The end radius is (height-1)/2, so a 20 px track gets 9.5; the centre segment runs
            // along height 10, the middle of the pixel centres, from x 9.5 to width-9.5.
            float outerRadius = (height - 1) * 0.5f;
            for (int y = 0; y < height; y++)
            {
                float gradientT = (float)y / Mathf.Max(1, height - 1);
                Color fillC = Color.Lerp(botFill, topFill, gradientT);

                for (int x = 0; x < width; x++)
                {
                    // Capsule shape distance from horizontal center segment
                    float closestX = Mathf.Clamp(x + 0.5f, outerRadius, width - outerRadius);
                    float closestY = height * 0.5f;
                    // Example for 36x20: pixel (18,9) is 0.5 from the segment and gets the fill.
                    // Pixels (18,0) and (18,19) are 9.5 away, in the rim band above 9.0, so both
                    // get half the border alpha.
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(closestX, closestY));

                    Color pixel;
                    if (dist > outerRadius + 0.5f)
                    {
                        pixel = new Color(border.r, border.g, border.b, 0f);
                    }
                    else if (dist > outerRadius - 0.5f)
                    {
                        // Smooth anti-aliased border
                        float alpha = 1f - (dist - (outerRadius - 0.5f));
                        // The rim alpha falls from 1 at outerRadius-0.5 to 0 at outerRadius+0.5
                        // and is multiplied by the border's own alpha.
                        pixel = new Color(border.r, border.g, border.b, border.a * Mathf.Clamp01(alpha));
                    }
                    else if (dist > outerRadius - 1.2f)
                    {
                        // 1px border edge
                        pixel = border;
                    }
                    else
                    {
                        // Track fill
                        pixel = fillC;
                    }
                    tex.SetPixel(x, y, pixel);
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Round knob with a soft drop shadow. The shadow circle is centred one pixel lower than
        /// the knob, the knob is drawn over it, and the knob's rim blends toward the shadow pixel
        /// rather than toward clear.
        /// </summary>
        private static Texture2D MakeToggleKnobTexture(int size, Color topFill, Color botFill, Color border)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            float center = size * 0.5f;
            // For size 16 the centre is 8 and the radius 6.8, leaving 1.2 px around the disc for
            // the shadow's offset and fade.
            float outerRadius = center - 1.2f; // Leave room for shadow

            for (int y = 0; y < size; y++)
            {
                float gradientT = (float)y / Mathf.Max(1, size - 1);
                Color fillC = Color.Lerp(botFill, topFill, gradientT);

                for (int x = 0; x < size; x++)
                {
                    Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                    float dist = Vector2.Distance(p, new Vector2(center, center));

                    // Drop shadow
                    Color pixel = Color.clear;
                    float shadowDist = Vector2.Distance(p, new Vector2(center, center - 1f));
                    if (shadowDist <= outerRadius + 1.2f)
                    {
                        // Shadow alpha is 0.32 out to 6.4 from the shadow centre and falls
                        // linearly to 0 at 8.0, the same distance where the enclosing test stops.
                        float shadowAlpha = Mathf.Clamp01(1f - (shadowDist - (outerRadius - 0.4f)) / 1.6f) * 0.32f;
                        pixel = new Color(0f, 0f, 0f, shadowAlpha);
                    }

                    if (dist <= outerRadius + 0.5f)
                    {
                        if (dist > outerRadius - 0.5f)
                        {
                            // Smooth anti-aliased edge of border
                            float alpha = 1f - (dist - (outerRadius - 0.5f));
                            // Lerping from the current pixel instead of overwriting it lets the
                            // anti-aliased rim fade into the shadow underneath. At size 16,
                            // distances between 5.9 and 6.3 get the solid border and anything
                            // nearer gets the gradient fill.
                            pixel = Color.Lerp(pixel, border, Mathf.Clamp01(alpha));
                        }
                        else if (dist > outerRadius - 0.9f)
                        {
                            // Border stroke
                            pixel = border;
                        }
                        else
                        {
                            // Inner gradient fill
                            pixel = fillC;
                        }
                    }
                    tex.SetPixel(x, y, pixel);
                }
            }
            tex.Apply();
            return tex;
        }
        /// <summary>
        /// Capsule for the slider fill, measured from integer pixel coordinates rather than pixel
        /// centres. For 16x8 the end radius is 3.5 and the centre segment runs along y 3.5 from x
        /// 3.5 to 11.5.
        /// </summary>
        private static Texture2D MakeSliderCapsuleTexture(int width, int height, Color fill, Color border)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            float outerRadius = (height - 1) * 0.5f;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Capsule shape distance from horizontal center segment
                    float closestX = x < outerRadius ? outerRadius : (x >= width - outerRadius ? width - 1 - outerRadius : x);
                    float closestY = outerRadius;
                    // Example for 16x8: pixel (8,0) is 3.5 away, in the rim band above 3.0, so it
                    // gets half the border alpha. Pixel (8,1) at 2.5 is not above 2.5 and gets the
                    // fill. Only pixels on the rounded ends, such as (2,1) at about 2.92, land in
                    // the solid border band.
                    float dist = Mathf.Sqrt((x - closestX) * (x - closestX) + (y - closestY) * (y - closestY));

                    if (dist > outerRadius + 0.5f)
                    {
                        tex.SetPixel(x, y, new Color(border.r, border.g, border.b, 0f));
                    }
                    else if (dist > outerRadius - 0.5f)
                    {
                        // Smooth anti-aliased border
                        float alpha = 1f - (dist - (outerRadius - 0.5f));
                        tex.SetPixel(x, y, new Color(border.r, border.g, border.b, border.a * Mathf.Clamp01(alpha)));
                    }
                    else if (dist > outerRadius - 1.0f)
                    {
                        // 1px border edge
                        tex.SetPixel(x, y, border);
                    }
                    else
                    {
                        // Fill color
                        tex.SetPixel(x, y, fill);
                    }
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Circular slider thumb made of a fading outer rim, a solid ring in the border colour and
        /// a fill core. For size 14 the centre is 7 and the radius 6.25, so the rim covers
        /// distances 5.75 to 6.75, the ring 5.05 to 5.75, and the fill everything nearer.
        /// </summary>
        private static Texture2D MakeSliderKnobTexture(int size, Color fill, Color border)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.DontSave;

            float center = size * 0.5f;
            float outerRadius = center - 0.75f; // Half-pixel inset for AA

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                    float dist = Vector2.Distance(p, new Vector2(center, center));

                    Color c;
                    if (dist > outerRadius + 0.5f)
                    {
                        c = new Color(border.r, border.g, border.b, 0f);
                    }
                    else if (dist > outerRadius - 0.5f)
                    {
                        // Anti-aliased outer edge
                        float alpha = 0.5f - (dist - outerRadius);
                        // The rim alpha is 1 at distance 5.75, 0.5 at 6.25 and 0 at 6.75, and is
                        // multiplied by the border's own alpha.
                        c = new Color(border.r, border.g, border.b, border.a * Mathf.Clamp01(alpha));
                    }
                    else if (dist > outerRadius - 1.2f)
                    {
                        // High-quality inner thinner border (accent color "distinguishing border" / inner glow)
                        c = border;
                    }
                    else
                    {
                        // High-quality pure fill (pure white core)
                        c = fill;
                    }

                    tex.SetPixel(x, y, c);
                }
            }
            tex.Apply();
            return tex;
        }

        private bool _isDarkTheme = true;
        private bool _isGlassTheme = true;

        private GUIStyle _windowStyle, _cardStyle, _titleStyle, _dividerStyle, _inputBoxStyle, _inputBoxFocusStyle, _textFieldStyle;
        private GUIStyle _hintStyle, _itemTitleStyle, _watermarkBgStyle, _watermarkTextStyle, _iconSearchStyle, _solidStyle;
        private GUIStyle _buttonStyle, _buttonActiveStyle, _buttonDangerStyle, _switchTrackOffStyle, _sunIconStyle, _moonIconStyle;
        private GUIStyle _watermarkAccentLineStyle, _switchTrackOnStyle, _switchKnobOnStyle, _sliderFillStyle, _sliderThumbStyle, _sliderThumbHoverStyle, _tabSlidingOverlayStyle;
        private Texture2D _watermarkAccentLineTex, _switchTrackOnTex, _switchKnobOnTex, _sliderFillTex, _sliderThumbTex, _sliderThumbHoverTex, _tabSlidingOverlayTex;
        private GUIStyle _svBoxStyle, _hueBarStyle, _pickerRingStyle;
        private Texture2D _svBoxTex;
        private float _svBoxHue = -1f;

        // What the styles were last built for, and the textures each rebuild replaces.
        private bool _stylesBuilt, _builtDarkTheme, _builtGlassTheme;
        private Color _builtAccent;
        private readonly System.Collections.Generic.List<Texture2D> _themeTextures = new System.Collections.Generic.List<Texture2D>();
        private readonly System.Collections.Generic.List<Texture2D> _accentTextures = new System.Collections.Generic.List<Texture2D>();

        /// <summary>
        /// Runs on every OnGUI and returns at once when nothing changed. A theme flag change
        /// rebuilds every style; an accent change rebuilds the accent styles, but not while the
        /// picker is being dragged, so the rebuild waits for the release.
        /// </summary>
        private void EnsureStyles()
        {
            bool themeChanged = !_stylesBuilt || _builtDarkTheme != _isDarkTheme || _builtGlassTheme != _isGlassTheme;
            bool accentChanged = _builtAccent != AccentColor && !_isDraggingSvPicker && !_isDraggingHuePicker;
            if (!themeChanged && !accentChanged) return;

            bool dark = _isDarkTheme;
            Color text = dark ? new Color(0.93f, 0.94f, 0.97f, 1f) : new Color(0.07f, 0.07f, 0.08f, 1f);
            Color muted = dark ? new Color(0.56f, 0.57f, 0.62f, 1f) : new Color(0.44f, 0.45f, 0.49f, 1f);
            Color fill = dark ? new Color(0.08f, 0.09f, 0.11f, 0.96f) : new Color(0.97f, 0.97f, 0.98f, 0.97f);
            Color field = dark ? new Color(0.05f, 0.06f, 0.07f, 1f) : new Color(1f, 1f, 1f, 1f);
            Color border = dark ? new Color(1f, 1f, 1f, 0.10f) : new Color(0f, 0f, 0f, 0.12f);

            if (themeChanged)
            {
                DestroyTextures(_themeTextures);
                _windowStyle = MakePanelStyle(_themeTextures, 32, 8f, fill, border);
                _cardStyle = MakePanelStyle(_themeTextures, 32, 6f, Color.Lerp(fill, text, 0.04f), border);
                _watermarkBgStyle = MakePanelStyle(_themeTextures, 32, 7f, fill, border);
                _inputBoxStyle = MakePanelStyle(_themeTextures, 16, 4f, field, border);
                _buttonStyle = MakePanelStyle(_themeTextures, 16, 5f, Color.Lerp(fill, text, 0.10f), border);
                _buttonDangerStyle = MakePanelStyle(_themeTextures, 16, 5f, new Color(0.80f, 0.22f, 0.24f, 1f), new Color(0.94f, 0.45f, 0.45f, 1f));
                _dividerStyle = CreateSolidStyle(Keep(_themeTextures, MakeSolidTexture(4, 4, border)));
                _solidStyle = CreateSolidStyle(Keep(_themeTextures, MakeSolidTexture(4, 4, Color.white)));
                _switchTrackOffStyle = CreateSolidStyle(Keep(_themeTextures, MakeToggleTrackTexture(36, 20, Color.Lerp(field, text, 0.18f), Color.Lerp(field, text, 0.10f), Color.Lerp(field, text, 0.28f))));
                _sunIconStyle = CreateSolidStyle(Keep(_themeTextures, MakeSunTexture(32, text)));
                _moonIconStyle = CreateSolidStyle(Keep(_themeTextures, MakeMoonTexture(32, text)));

                _titleStyle = MakeTextStyle(text, 13, FontStyle.Bold, TextAnchor.MiddleLeft);
                _itemTitleStyle = MakeTextStyle(text, 12, FontStyle.Normal, TextAnchor.MiddleLeft);
                _hintStyle = MakeTextStyle(muted, 11, FontStyle.Normal, TextAnchor.MiddleLeft);
                _textFieldStyle = MakeTextStyle(text, 12, FontStyle.Normal, TextAnchor.MiddleLeft);
                _textFieldStyle.padding = new RectOffset(6, 6, 0, 0);
                _watermarkTextStyle = MakeTextStyle(text, 12, FontStyle.Normal, TextAnchor.MiddleCenter);
            }

            DestroyTextures(_accentTextures);
            _buttonActiveStyle = MakePanelStyle(_accentTextures, 16, 5f, AccentColor, Color.Lerp(AccentColor, Color.white, 0.35f));
            _inputBoxFocusStyle = MakePanelStyle(_accentTextures, 16, 4f, field, AccentColor);
            UpdateAccentOnlyStyles();

            _stylesBuilt = true;
            _builtDarkTheme = _isDarkTheme;
            _builtGlassTheme = _isGlassTheme;
            _builtAccent = AccentColor;
        }

        private static Texture2D Keep(System.Collections.Generic.List<Texture2D> owner, Texture2D tex)
        {
            owner.Add(tex);
            return tex;
        }

        private static void DestroyTextures(System.Collections.Generic.List<Texture2D> textures)
        {
            foreach (Texture2D tex in textures) Destroy(tex);
            textures.Clear();
        }

        /// <summary>A sliced rounded panel: the glass maker when _isGlassTheme, the plain one otherwise.</summary>
        private GUIStyle MakePanelStyle(System.Collections.Generic.List<Texture2D> owner, int size, float radius, Color fill, Color border)
        {
            Texture2D tex = _isGlassTheme
                ? MakeGlassRoundedRectTexture(size, radius, 1f, Color.Lerp(fill, Color.white, 0.06f), fill, border, Color.Lerp(border, Color.clear, 0.5f))
                : MakeRoundedRectTexture(size, radius, 1f, fill, border);
            return CreateSlicedStyle(Keep(owner, tex), Mathf.RoundToInt(radius));
        }

        private static GUIStyle MakeTextStyle(Color color, int fontSize, FontStyle fontStyle, TextAnchor alignment)
        {
            return new GUIStyle { normal = { textColor = color }, fontSize = fontSize, fontStyle = fontStyle, alignment = alignment, richText = true };
        }

        /// <summary>Saturation left to right, value bottom to top; rebuilt only when the hue changes.</summary>
        private GUIStyle GetSvBoxStyle(float hue)
        {
            if (_svBoxStyle != null && _svBoxHue == hue) return _svBoxStyle;
            if (_svBoxTex != null) Destroy(_svBoxTex);
            _svBoxTex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    _svBoxTex.SetPixel(x, y, Color.HSVToRGB(hue, x / 31f, y / 31f));
            _svBoxTex.Apply();
            _svBoxHue = hue;
            return _svBoxStyle = CreateSolidStyle(_svBoxTex);
        }

        /// <summary>Hue left to right at full saturation and value.</summary>
        private GUIStyle GetHueBarStyle()
        {
            if (_hueBarStyle != null) return _hueBarStyle;
            var tex = new Texture2D(64, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            for (int x = 0; x < 64; x++) tex.SetPixel(x, 0, Color.HSVToRGB(x / 63f, 1f, 1f));
            tex.Apply();
            return _hueBarStyle = CreateSolidStyle(tex);
        }

        private GUIStyle GetPickerRingStyle()
        {
            return _pickerRingStyle ??= CreateSolidStyle(MakeRoundedRectTexture(12, 6f, 2f, Color.clear, Color.white));
        }
    }
}
