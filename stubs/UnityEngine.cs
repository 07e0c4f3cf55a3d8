/*
 * Stands in for the game's engine (UnityEngine), which is not on these machines. It holds only what
 * src/ and the rest of the stand-in call. Immediate-mode GUI: each frame the host sets Event.current
 * and every control that is drawn records one text line in GUI.Drawn, so the host can print the
 * screen; a control reacts to the event when it lands in its rect.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        public override string ToString() => $"({x:0.#},{y:0.#},{width:0.#},{height:0.#})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public class Texture2D
    {
        public string name;
        public Texture2D(string name) { this.name = name; }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f, MidpointRounding.AwayFromZero);
        public static int RoundToInt(float f) => (int)Round(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Ignore, Used }

    public class Event
    {
        public static Event current = new Event { type = EventType.Repaint };
        public EventType type;
        public Vector2 mousePosition;
        public int button;
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        /// <summary>A disabled control is drawn but ignores input.</summary>
        public static bool enabled = true;

        /// <summary>The lines recorded by the controls drawn since the host last cleared it.</summary>
        public static readonly List<string> Drawn = new List<string>();

        private static object dragging;
        internal static bool DraggingMax;

        public static void Record(string kind, string label, Rect rect, string value = "") =>
            Drawn.Add($"{kind} \"{label}\" {value}{(value == "" ? "" : " ")}{rect} a={color.a:0.##}{(enabled ? "" : " disabled")}");

        /// <summary>
        /// The pointer's value on a slider track from min to max while this control is pressed or
        /// dragged, else null. On the press it also picks the handle (lo or hi) nearer the pointer.
        /// </summary>
        internal static float? DragValue(object control, Rect rect, float min, float max, float lo, float hi)
        {
            Event e = Event.current;
            if (!enabled) return null;
            if (e.type == EventType.MouseUp) dragging = null;
            bool press = e.type == EventType.MouseDown && rect.Contains(e.mousePosition);
            if (!press && !(e.type == EventType.MouseDrag && Equals(dragging, control))) return null;
            float v = Mathf.Clamp(min + (e.mousePosition.x - rect.x) / rect.width * (max - min), min, max);
            if (press)
            {
                dragging = control;
                DraggingMax = v - lo >= hi - v;
            }
            e.Use();
            return v;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            value = DragValue(position, position, leftValue, rightValue, value, value) ?? value;
            Record("slider", $"{leftValue:0.##}..{rightValue:0.##}", position, $"{value:0.##}");
            return value;
        }
    }
}
