using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyleVel.Shared
{
    /// <summary>
    /// Plain HUD pieces in the game's look: panels, labels and bars. Positions are offsets from
    /// the parent's top-left corner, y going down as negative.
    /// </summary>
    internal static class GameUi
    {
        internal static readonly Color Gold = new Color(1f, 0.78f, 0.35f);
        internal static readonly Color Warm = new Color(1f, 0.93f, 0.8f);
        internal static readonly Color Warn = new Color(1f, 0.42f, 0.3f);
        internal static readonly Color Dim = new Color(0.62f, 0.6f, 0.56f);
        private static readonly Color Back = new Color(0f, 0f, 0f, 0.55f);
        private static TMP_FontAsset _serif;

        /// <summary>The game's serif font, null until it is loaded.</summary>
        internal static TMP_FontAsset Serif => _serif != null ? _serif
            : _serif = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name == "Serif");

        /// <summary>The game's HUD root, null outside a world.</summary>
        internal static Transform HudRoot =>
            Hud.instance != null && Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : null;

        internal static bool Ready() => Serif != null;

        /// <summary>A panel with a dark background.</summary>
        internal static RectTransform Board(Transform parent, string name, Vector2 position, Vector2 size)
        {
            var rect = Rect(parent, name, position, size);
            Fill(rect, Back);
            return rect;
        }

        internal static TMP_Text Label(Transform parent, string text, Vector2 position, Vector2 size,
            float fontSize, Color colour, TMP_FontAsset font, TextAlignmentOptions alignment)
        {
            var label = Rect(parent, "Text", position, size).gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) label.font = font;
            label.text = text;
            label.fontSize = fontSize;
            label.color = colour;
            label.alignment = alignment;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>A background with a fill from the left showing value (0 to 1) and a
        /// centred text over it.</summary>
        internal static RectTransform Bar(Transform parent, Vector2 position, Vector2 size, float value,
            Color colour, string text, float textSize)
        {
            var bar = Rect(parent, "Bar", position, size);
            Fill(bar, Back);
            var fill = Rect(bar, "Fill", Vector2.zero, Vector2.zero);
            fill.anchorMin = Vector2.zero;
            Fill(fill, colour);
            Label(bar, text ?? "", Vector2.zero, size, textSize, Warm, null, TextAlignmentOptions.Center);
            SetBar(bar, value, text, colour);
            return bar;
        }

        internal static void SetBar(RectTransform bar, float value, string text, Color colour)
        {
            var fill = (RectTransform)bar.Find("Fill");
            fill.anchorMax = new Vector2(Mathf.Clamp01(value), 1f);
            fill.GetComponent<Image>().color = colour;
            var label = bar.Find("Text").GetComponent<TMP_Text>();
            if (label.text != (text ?? "")) label.text = text ?? "";
        }

        /// <summary>A UI object under parent, its top-left corner at position.</summary>
        private static RectTransform Rect(Transform parent, string name, Vector2 position, Vector2 size)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        private static void Fill(RectTransform rect, Color colour)
        {
            var image = rect.gameObject.AddComponent<Image>();
            image.color = colour;
            image.raycastTarget = false;
        }
    }
}
