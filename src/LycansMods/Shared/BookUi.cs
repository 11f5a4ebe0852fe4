/*
 * Provides static helpers that create uGUI objects and return them, so calls can be nested.
 * Overlay makes a canvas whose sortingOrder decides stacking. Rect adds a named child GameObject,
 * and Panel, Text and Button build on it, so every element lands under the parent it is given.
 * Vertical and Horizontal add layout groups that place children, and Size adds preferred sizes
 * they respect. FillParent and Centered instead pin a rect by its anchors and offsets.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>Builds the mods' windows: overlays, panels, layout, texts and buttons, in the
    /// book's colours. Plain shapes: corners are not rounded.</summary>
    public static class BookUi
    {
        public static readonly Color Night = new Color(0.02f, 0.02f, 0.06f, 0.8f);
        public static readonly Color Leather = new Color(0.29f, 0.16f, 0.09f);
        public static readonly Color LeatherDark = new Color(0.18f, 0.1f, 0.06f);
        public static readonly Color Page = new Color(0.93f, 0.87f, 0.73f);
        public static readonly Color PageRight = new Color(0.9f, 0.84f, 0.69f);
        public static readonly Color PaperLight = new Color(0.98f, 0.95f, 0.88f);
        public static readonly Color Red = new Color(0.55f, 0.1f, 0.08f);
        public static readonly Color Ink = new Color(0.15f, 0.1f, 0.07f);
        public static readonly Color InkSoft = new Color(0.38f, 0.3f, 0.24f);
        public static readonly Color Gold = new Color(0.72f, 0.55f, 0.2f);
        public static readonly Color Row = new Color(0.86f, 0.79f, 0.63f);

        public static Canvas Overlay(string name, int sortingOrder)
        {
            Canvas canvas = new GameObject(name).AddComponent<Canvas>();
            // Higher orders draw on top: the ability box uses 5000, toasts 5200, and the admin and
            // config panels 5300.
            canvas.sortingOrder = sortingOrder;
            return canvas;
        }

        public static RectTransform Rect(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps local values, so the new child takes its place from the parent's
            // layout rather than from a world position.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static Image Panel(Transform parent, string name, Color colour, float radius = 0f, bool blocksClicks = false)
        {
            Image image = Rect(parent, name).gameObject.AddComponent<Image>();
            image.color = colour;
            return image;
        }

        public static RectTransform FillParent(RectTransform rect, float left, float bottom, float right, float top)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(left, bottom);
            // offsetMax is measured from the top-right corner, so the right and top insets are
            // negated: FillParent(r, 10, 10, 10, 10) leaves a 10-pixel margin on every side.
            rect.offsetMax = new Vector2(-right, -top);
            return rect;
        }

        public static RectTransform Centered(RectTransform rect, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            // The anchors sit at the parent's centre, so 900 by 720 gives offsets from -450,-360
            // to 450,360.
            rect.offsetMin = new Vector2(-width / 2f, -height / 2f);
            rect.offsetMax = new Vector2(width / 2f, height / 2f);
            return rect;
        }

        public static void Vertical(GameObject go, float spacing, RectOffset padding = null)
        {
            VerticalLayoutGroup group = go.AddComponent<VerticalLayoutGroup>();
            group.spacing = spacing;
            // Null padding becomes zero on every side.
            group.padding = padding ?? new RectOffset(0, 0, 0, 0);
        }

        public static HorizontalLayoutGroup Horizontal(GameObject go, float spacing, TextAnchor alignment)
        {
            HorizontalLayoutGroup group = go.AddComponent<HorizontalLayoutGroup>();
            group.spacing = spacing;
            group.childAlignment = alignment;
            return group;
        }

        public static TextMeshProUGUI Text(Transform parent, string text, float size, Color colour,
            FontStyles style, TextAlignmentOptions alignment)
        {
            TextMeshProUGUI t = Rect(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = colour;
            t.fontStyle = style;
            t.alignment = alignment;
            return t;
        }

        /// <summary>-1 leaves a size free.</summary>
        public static void Size(Component component, float height, float width = -1f, float flexibleWidth = -1f)
        {
            // Reuses an existing LayoutElement, so repeated calls on one object add to the same
            // settings.
            LayoutElement e = component.GetComponent<LayoutElement>() ?? component.gameObject.AddComponent<LayoutElement>();
            // A negative argument leaves that field as it was: Size(fill, 8f) sets only
            // preferredHeight to 8.
            if (height >= 0f) e.preferredHeight = height;
            if (width >= 0f) e.preferredWidth = width;
            if (flexibleWidth >= 0f) e.flexibleWidth = flexibleWidth;
        }

        public static Button Button(Transform parent, string label, Color colour, Color labelColour, float size,
            Action onClick, float radius)
        {
            Image image = Panel(parent, label, colour, radius);
            Button button = image.gameObject.AddComponent<Button>();
            // The lambda calls onClick at click time, so the action passed in runs unchanged on
            // each click.
            button.onClick.AddListener(() => onClick());
            // The label is the button's only text child; code that reads a button's label finds it
            // there.
            Text(image.transform, label, size, labelColour, FontStyles.Bold, TextAlignmentOptions.Center);
            return button;
        }

        /// <summary>A list in the area; returns the list's content.</summary>
        public static RectTransform Scroll(RectTransform area, float spacing)
        {
            // The content covers the whole area with no inset, and its children are stacked by a
            // vertical group with the given spacing.
            RectTransform content = FillParent(Rect(area, "Content"), 0f, 0f, 0f, 0f);
            Vertical(content.gameObject, spacing);
            return content;
        }
    }
}
