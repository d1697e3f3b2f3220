// Заглушка движка Unity (stand-in): иерархия Transform и прямоугольники RectTransform
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        Transform par;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => par; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, sc = lossyScale; var rot = rotation;
            Unlink();
            par = p;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            var ps = p != null ? p.lossyScale : Vector3.one;
            localScale = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
        }
        internal void Unlink() { if (par != null) par.children.Remove(this); par = null; }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 lossyScale => par == null ? localScale : Vector3.Scale(par.lossyScale, localScale);
        public Vector3 position
        {
            get => par == null ? localPosition : par.TransformPoint(localPosition);
            set => localPosition = par == null ? value : par.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => par == null ? localRotation : par.rotation * localRotation;
            set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        // мировой AABB локальной коробки: восемь углов через TransformPoint
        internal Bounds WorldBounds(Bounds local)
        {
            var b = new Bounds(TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(TransformPoint(Vector3.Scale(local.size, new Vector3(i & 1, i >> 1 & 1, i >> 2 & 1)) + local.min));
            return b;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 euler, Space space = Space.Self)
        {
            if (space == Space.Self) localRotation *= Quaternion.Euler(euler);
            else rotation = Quaternion.Euler(euler) * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public bool IsChildOf(Transform t)
        {
            for (var c = this; c != null; c = c.par) if (c == t) return true;
            return false;
        }
        // прямой потомок по имени или путь "a/b"
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform hit = null;
                foreach (var c in t.children) if (c.name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }
    }

    // Прямоугольник UI: считает свой прямоугольник в пикселях канваса от якорей родителя
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y)); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y); }
        }

        // углы в пикселях канваса (без поворотов и масштаба)
        internal void Corners(out Vector2 min, out Vector2 max)
        {
            Vector2 pmin, pmax;
            if (parent is RectTransform p && GetComponent<Canvas>() == null) p.Corners(out pmin, out pmax);
            else { pmin = Vector2.zero; pmax = CanvasSize(); }
            var ps = pmax - pmin;
            min = pmin + new Vector2(ps.x * anchorMin.x, ps.y * anchorMin.y) + offsetMin;
            max = pmin + new Vector2(ps.x * anchorMax.x, ps.y * anchorMax.y) + offsetMax;
        }
        public Rect rect
        {
            get { Corners(out var a, out var b); var s = b - a; return new Rect(-s.x * pivot.x, -s.y * pivot.y, s.x, s.y); }
        }

        // масштаб канваса: ScaleWithScreenSize смешивает ширину и высоту в логарифмах
        internal float ScaleFactor()
        {
            var s = GetComponentInParent<CanvasScaler>();
            // Any other mode returns 1 here; Unity applies scaleFactor under ConstantPixelSize and
            // screen DPI under ConstantPhysicalSize.
            if (s == null || s.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize) return 1f;
            float lw = Mathf.Log(Screen.width / s.referenceResolution.x, 2), lh = Mathf.Log(Screen.height / s.referenceResolution.y, 2);
            return Mathf.Pow(2, Mathf.Lerp(lw, lh, s.matchWidthOrHeight));
        }
        Vector2 CanvasSize() { float k = ScaleFactor(); return new Vector2(Screen.width / k, Screen.height / k); }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform r, Vector2 screen, Camera cam)
        {
            // cam is ignored here; Unity uses it to map the point for canvases that are not in
            // Screen Space Overlay.
            r.Corners(out var a, out var b); var p = screen / r.ScaleFactor();
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform r, Vector2 screen, Camera cam, out Vector2 local)
        {
            r.Corners(out var a, out var b); var p = screen / r.ScaleFactor();
            local = p - (a + new Vector2((b.x - a.x) * r.pivot.x, (b.y - a.y) * r.pivot.y));
            return true;
        }
    }
}
