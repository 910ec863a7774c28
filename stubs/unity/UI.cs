// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, CanvasGroup):
// not Unity. Components hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public EventSystem() { current = this; }
        // The start's pointer is never over UI when it touches a hit box.
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        /// <summary>
        /// A Text added from code starts at size 30 here; in Unity it starts at 14.
        /// </summary>
        public int fontSize = 30;
        // Lines of fontSize * 1.2: a CJK character is fontSize wide, any other half of it; each
        // line wraps at the rect's width (800 unless set), and "\n" starts a new one.
        public float preferredHeight
        {
            get
            {
                var rt = transform as RectTransform;
                float width = (object)rt != null ? rt.rect.width : 800;
                int lines = 0;
                foreach (string line in (text ?? "").Split('\n'))
                {
                    float w = line.Sum(ch => ch < 0x2E80 ? fontSize / 2f : fontSize);
                    lines += Math.Max(1, (int)Math.Ceiling(w / width));
                }
                return text == "" ? 0 : lines * fontSize * 1.2f;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        float _fill = 1;
        public float fillAmount { get { return _fill; } set { _fill = Math.Clamp(value, 0f, 1f); } }
        public void SetNativeSize()
        {
            var rt = transform as RectTransform;
            if (sprite != null && (object)rt != null) rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        // Listeners added from code are not copied by Instantiate, as in Unity.
        internal override Component CloneFor(GameObject g)
        {
            var b = (Button)base.CloneFor(g); b.onClick = new ButtonClickedEvent(); return b;
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow { }

    public abstract class LayoutGroup : Behaviour
    {
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth = true, childControlHeight = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
}
