/*
 * Draws an immediate-mode GUI panel that previews damage for one or more targets. The first
 * target's distribution fills the detailed header and table, and every other target gets one
 * summary line. Draw sizes the panel from its row count, picks a scale and asks Place for a screen
 * position beside an anchor rect, then draws under a scaling GUI matrix. Fill and Label both
 * change the global GUI.color, so Draw saves and restores the colour and the matrix around them.
 * The label style is built on the first non-empty Draw and then shared by every Label call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FtkDamagePreview
{
    internal sealed class PreviewPanel
    {
        private const int Width = 326;
        private const int Row = 20;
        /// <summary>
        /// Scratch buffer reused by Place for GetWorldCorners; index 0 is the bottom-left corner
        /// and index 2 the top-right.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        private GUIStyle label;

        internal void Draw(RectTransform anchor, List<TargetPreview> targets)
        {
            if (targets.Count == 0)
                return;
            // Created once and then changed by every Label call, so its size, colour and alignment
            // are whatever the last label set.
            if (label == null)
                label = new GUIStyle(GUI.skin.label)
                {
                    clipping = TextClipping.Clip,
                    richText = false,
                };

            TargetPreview first = targets[0];
            DamageDistribution dist = first.Distribution;
            int effectHeight = first.ShowEffect ? Row : 0;
            int headerHeight = 35 + effectHeight;
            // Header, then a column-title row plus one row per damage value, then 8 pixels of
            // padding; with no effect line and 5 damage values this is 35 + 20*6 + 8 = 163.
            int height = headerHeight + Row * (1 + dist.Damage.Count) + 8;
            int panelHeight = height;
            // Adds a 12-pixel gap and one Row per target: one for the Other targets heading and
            // one for each target after the first; with 3 targets, 163 becomes 235.
            if (targets.Count > 1)
                panelHeight += 12 + Row * targets.Count;

            // Scale follows screen height within 0.75 to 1.25 but shrinks so the whole panel fits
            // with 12 pixels each side; at 1920x1080 with panelHeight 300 it is 1.2.
            float scale = Mathf.Min(
                Mathf.Clamp(Screen.height / 900f, 0.75f, 1.25f),
                Mathf.Min((Screen.width - 24f) / Width, (Screen.height - 24f) / panelHeight));
            // Stops when the screen leaves no room at all.
            if (scale <= 0)
                return;
            Vector2 position = Place(anchor, Width * scale, panelHeight * scale);
            Matrix4x4 prev = GUI.matrix;
            Color color = GUI.color;
            // Everything below is drawn in unscaled panel pixels; the matrix moves it to position
            // and multiplies it by scale.
            GUI.matrix = Matrix4x4.TRS(
                new Vector3(position.x, position.y, 0), Quaternion.identity, new Vector3(scale, scale, 1));
            // The finally block restores the matrix and colour even on the early return taken when
            // there is only one target.
            try
            {
                DrawFrame(panelHeight);
                Label(12, 11, 98, "Avg " + dist.ExpectedDamage.ToString("0.0"), 13, Text);
                Label(113, 11, 96, "Kill " + Percent(dist.KillChance), 13, Lethal);
                Label(218, 11, 96, "Perfect " + Percent(dist.PerfectChance), 13, Text, true);
                if (first.ShowEffect)
                    Label(12, 31, 302, "Effect on target " + Percent(dist.EffectChance), 13, Text);

                DrawDamageTable(first, headerHeight);
                if (targets.Count <= 1)
                    return;
                Fill(12, height, 302, 1, Divider);
                Label(12, height + 4, 200, "Other targets", 11, Muted);
                int rowY = height + 4 + Row;
                for (int i = 1; i < targets.Count; i++)
                {
                    TargetPreview target = targets[i];
                    Label(12, rowY, 162, target.Name, 12, Text);
                    Label(178, rowY, 136, "Avg "
                            + target.Distribution.ExpectedDamage.ToString("0.0") + "   Kill "
                            + Percent(target.Distribution.KillChance), 12, Muted, true);
                    rowY += Row;
                }
            }
            finally
            {
                GUI.matrix = prev;
                GUI.color = color;
            }
        }

        private static void DrawFrame(int height)
        {
            // Each layer shrinks by 2, then 1, then 1 pixel a side, leaving a shadow, a 1-pixel
            // border, an inset line and the background. The four 5-pixel squares sit on the
            // border's corners: right is 319, so a square ends at 324, the border's inner edge.
            Fill(0, 0, Width, height, FrameShadow);
            Fill(2, 2, Width - 4, height - 4, Border);
            Fill(3, 3, Width - 6, height - 6, FrameInset);
            Fill(4, 4, Width - 8, height - 8, Background);
            int right = Width - 7;
            int bottom = height - 2 - 5;
            Fill(2, 2, 5, 5, Border);
            Fill(right, 2, 5, 5, Border);
            Fill(2, bottom, 5, 5, Border);
            Fill(right, bottom, 5, 5, Border);
        }

        private void DrawDamageTable(TargetPreview target, int y)
        {
            Label(18, y, 102, "Damage", 12, Muted);
            Label(128, y, 84, "Exact", 12, Muted, true);
            Label(224, y, 84, "At least", 12, Muted, true);
            y += Row;
            Fill(12, y - 1, 302, 1, Divider);
            DamageDistribution dist = target.Distribution;
            // Starting true shades the first data row and then every second one.
            bool alternate = true;
            foreach (KeyValuePair<int, double> item in dist.Damage)
            {
                if (alternate)
                    Fill(12, y, 302, Row, AlternateRow);
                // Damage at or above the target's health is drawn in the lethal colour.
                Color color = item.Key >= target.Health ? Lethal : Text;
                Label(18, y, 102, item.Key.ToString(), 13, color);
                Label(128, y, 84, Percent(item.Value), 13, Text, true);
                Label(224, y, 84, Percent(dist.ProbabilityAtLeast(item.Key)), 13, Text, true);
                y += Row;
                alternate = !alternate;
            }
        }

        private Vector2 Place(RectTransform anchor, float width, float height)
        {
            if (anchor != null)
            {
                Canvas canvas = anchor.GetComponentInParent<Canvas>();
                // Overlay canvases map to the screen with a null camera, while other render modes
                // need the canvas camera.
                Camera camera = canvas != null
                        && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                    ? canvas.worldCamera
                    : null;
                anchor.GetWorldCorners(corners);
                Vector2 low = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
                Vector2 high = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
                // Screen points count y from the bottom and GUI counts from the top, hence the
                // flip. The top is the anchor's top edge, or the DescriptionBG child's top edge
                // when that child exists.
                float top = Screen.height - high.y;
                RectTransform description = anchor.Find("DescriptionBG") as RectTransform;
                if (description != null)
                {
                    description.GetWorldCorners(corners);
                    top = Screen.height
                        - RectTransformUtility.WorldToScreenPoint(camera, corners[2]).y;
                }

                float y = Mathf.Clamp(top, 12, Screen.height - height - 12);
                // Tries right of the anchor, then left, each needing the panel width plus 24
                // pixels. Failing both, it tries above and then below, with x clamped onto the
                // screen.
                if (high.x + width + 24 <= Screen.width)
                    return new Vector2(high.x + 12, y);
                if (low.x - width - 24 >= 0)
                    return new Vector2(low.x - width - 12, y);

                float x = Mathf.Clamp(low.x, 12, Screen.width - width - 12);
                if (top - height >= 24)
                    return new Vector2(x, top - height - 12);
                float bottom = Screen.height - low.y;
                if (bottom + height + 24 <= Screen.height)
                    return new Vector2(x, bottom + 12);
            }

            // With no anchor, or no spot that fits, the panel goes to the top-right corner with a
            // 12-pixel margin.
            return new Vector2(Screen.width - width - 12, 12);
        }

        private static string Percent(double value)
        {
            // Keeps tiny and near-certain values from rounding to 0% or 100%: 0.0004 shows as
            // <0.1%, and 0.9996, which would format as 100%, shows as >99.9%.
            if (value > 0 && value < 0.001)
                return "<0.1%";
            if (value < 0.999999999999 && value > 0.999)
                return ">99.9%";
            return DamageDistribution.ClampProbability(value).ToString("0.#%");
        }

        private void Label(
            float x,
            float y,
            float width,
            string value,
            int fontSize,
            Color color,
            bool right = false)
        {
            // GUI.color tints text as well, and Fill leaves it set to a fill colour, so it is
            // reset to white to let the style's text colour show as set.
            GUI.color = Color.white;
            label.fontSize = fontSize;
            label.normal.textColor = color;
            label.alignment = right ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            GUI.Label(new Rect(x, y, width, Row), value, label);
        }

        private static void Fill(float x, float y, float width, float height, Color color)
        {
            GUI.color = color;
            // Stretches the built-in white texture over the rect, tinted by GUI.color.
            GUI.DrawTexture(new Rect(x, y, width, height), Texture2D.whiteTexture);
        }

        private static readonly Color Background = new Color32(33, 31, 30, 255);
        private static readonly Color FrameShadow = new Color32(18, 16, 15, 255);
        private static readonly Color Border = new Color32(189, 182, 157, 255);
        private static readonly Color FrameInset = new Color32(69, 62, 53, 255);
        private static readonly Color Divider = new Color32(96, 87, 72, 255);
        private static readonly Color AlternateRow = new Color32(43, 39, 35, 255);
        private static readonly Color Text = new Color32(248, 243, 229, 255);
        private static readonly Color Muted = new Color32(197, 188, 168, 255);
        private static readonly Color Lethal = new Color32(230, 182, 102, 255);
    }
}
