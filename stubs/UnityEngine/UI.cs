// Заглушка движка Unity (stand-in): канвас и uGUI — графика и раскладки как данные, без отрисовки

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new(800, 600);
        public float matchWidthOrHeight;
    }

    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public abstract class MaskableGraphic : Graphic { }
    public sealed class Image : MaskableGraphic { }
    public sealed class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public sealed class LayoutElement : Behaviour
    {
        public float preferredWidth = -1f, preferredHeight = -1f;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true;
    }
    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public sealed class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize = 2 }
        public FitMode horizontalFit;
    }
}
