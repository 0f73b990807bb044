// Stand-in for the Unity engine: UI Toolkit elements, documents built from a UXML file with its
// stylesheet's hidden classes, picking and button clicks. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Builds an element tree from a UXML file, taking each element's box from its inline left,
    /// top, width and height in pixels. A point is picked by finding the deepest element under it,
    /// skipping any subtree that has a class its stylesheet hides with display: none. A click over
    /// an active document fires a Button's clicked.
    /// </summary>
    public enum PickingMode { Position, Ignore }

    public struct Length
    {
        public float value;
        public static Length Percent(float value) => new Length { value = value };
    }

    public struct StyleLength
    {
        public Length value;
        public static implicit operator StyleLength(Length length) => new StyleLength { value = length };
    }

    public struct StyleBackground
    {
        public Texture2D texture;
        public StyleBackground(Texture2D texture) => this.texture = texture;
    }

    public class Style
    {
        public StyleBackground backgroundImage;
        public StyleLength width;
    }

    public class Panel
    {
        internal VisualElement root;
        internal HashSet<string> hiddenClasses;

        /// <summary>The deepest visible element picked by position under the point (top-left origin).</summary>
        public VisualElement Pick(Vector2 point) => root.Pick(point, new Rect(0f, 0f, Screen.width, Screen.height), hiddenClasses);
    }

    public class VisualElement
    {
        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public Style style { get; } = new Style();
        internal VisualElement parent;
        internal Panel rootPanel;
        internal readonly List<VisualElement> children = new List<VisualElement>();
        readonly HashSet<string> classes = new HashSet<string>();
        internal float left, top, width = float.NaN, height = float.NaN;
        bool enabledSelf = true;

        public Panel panel => parent == null ? rootPanel : parent.panel;

        /// <summary>
        /// Unity first removes the child from its old parent; this only sets parent and appends, so
        /// an element added twice is listed under both parents.
        /// </summary>
        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }

        public IEnumerable<VisualElement> Children() => children;
        /// <summary>
        /// Unity detaches the removed children; this only empties the list, and each child keeps
        /// its parent.
        /// </summary>
        public void Clear() => children.Clear();

        public T Q<T>(string name = null) where T : VisualElement =>
            this is T self && (name == null || self.name == name) ? self
                : children.Select(c => c.Q<T>(name)).FirstOrDefault(found => found != null);

        public void AddToClassList(string className) => classes.Add(className);
        public bool ClassListContains(string cls) => classes.Contains(cls);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) classes.Add(className);
            else classes.Remove(className);
        }

        /// <summary>
        /// Only stores the flag, which nothing here reads, so a disabled Button still gets picked
        /// and fires clicked, unlike Unity.
        /// </summary>
        public void SetEnabled(bool value) => enabledSelf = value;

        internal VisualElement Pick(Vector2 point, Rect parentRect, HashSet<string> hiddenClasses)
        {
            if (classes.Overlaps(hiddenClasses)) return null;
            float x = parentRect.x + left, y = parentRect.y + top;
            var rect = new Rect(x, y, float.IsNaN(width) ? parentRect.width - left : width, float.IsNaN(height) ? parentRect.height - top : height);
            var picked = children.AsEnumerable().Reverse().Select(c => c.Pick(point, rect, hiddenClasses)).FirstOrDefault(p => p != null);
            bool inside = point.x >= x && point.x <= x + rect.width && point.y >= y && point.y <= y + rect.height;
            return picked ?? (pickingMode == PickingMode.Position && inside ? this : null);
        }
    }

    public class Label : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Button : VisualElement
    {
        public string text { get; set; } = "";
        public event Action clicked;
        internal void Click() => clicked?.Invoke();
    }

    public class VisualTreeAsset : Object
    {
        XElement tree;
        HashSet<string> hiddenClasses;

        /// <summary>Stand-in only: reads a UXML file and the `display: none` classes of its Style sheets.</summary>
        public static VisualTreeAsset Load(string path)
        {
            var tree = XElement.Load(path);
            var sheets = tree.Elements().Where(e => e.Name.LocalName == "Style")
                .Select(e => File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), (string)e.Attribute("src"))));
            var hidden = sheets.SelectMany(css => Regex.Matches(css, @"\.([\w-]+)\s*\{[^}]*display\s*:\s*none"))
                .Select(m => m.Groups[1].Value);
            return new VisualTreeAsset { name = Path.GetFileNameWithoutExtension(path), tree = tree, hiddenClasses = hidden.ToHashSet() };
        }

        internal VisualElement CloneTree()
        {
            var root = Build(tree);
            root.pickingMode = PickingMode.Ignore;
            root.rootPanel = new Panel { root = root, hiddenClasses = hiddenClasses };
            return root;
        }

        static VisualElement Build(XElement e)
        {
            VisualElement element = e.Name.LocalName switch
            {
                "Label" => new Label { text = (string)e.Attribute("text") ?? "" },
                "Button" => new Button { text = (string)e.Attribute("text") ?? "" },
                _ => new VisualElement()
            };
            element.name = (string)e.Attribute("name");
            if ((string)e.Attribute("picking-mode") == "Ignore") element.pickingMode = PickingMode.Ignore;
            foreach (var cls in ((string)e.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                element.AddToClassList(cls);
            foreach (Match m in Regex.Matches((string)e.Attribute("style") ?? "", @"(left|top|width|height)\s*:\s*([\d.]+)(px|%)"))
            {
                float value = float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                if (m.Groups[3].Value == "%")
                {
                    // An inline percent width is kept as the element's style, as Unity's inline style does.
                    if (m.Groups[1].Value == "width") element.style.width = Length.Percent(value);
                    continue;
                }
                switch (m.Groups[1].Value)
                {
                    case "left": element.left = value; break;
                    case "top": element.top = value; break;
                    case "width": element.width = value; break;
                    default: element.height = value; break;
                }
            }
            foreach (var child in e.Elements().Where(c => c.Name.LocalName != "Style"))
                element.Add(Build(child));
            return element;
        }
    }

    public class UIDocument : Behaviour
    {
        VisualTreeAsset asset;

        public VisualElement rootVisualElement { get; private set; }

        public VisualTreeAsset visualTreeAsset
        {
            get => asset;
            set => rootVisualElement = (asset = value)?.CloneTree();
        }

        /// <summary>A left click on a visible Button of an active document invokes its clicked.</summary>
        internal static void Click(Vector2 mousePosition)
        {
            var point = new Vector2(mousePosition.x, Screen.height - mousePosition.y);
            foreach (var document in Engine.Active<UIDocument>())
                (document.rootVisualElement?.panel.Pick(point) as Button)?.Click();
        }
    }
}
