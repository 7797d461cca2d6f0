/*
 * Stand-in for Unity's immediate-mode GUI, textures and fonts. Nothing reaches a screen: textures
 * keep their pixels, and GUI records each texture and label drawn in the current frame in
 * GUI.Calls, so the host can read what the player would see.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum EventType { Repaint = 7, Layout = 8 }
	public enum TextureFormat { RGBA32 = 4 }
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FontStyle { Normal, Bold }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight }

	// The host sets mousePosition (GUI space: pixels, y down); the player loop sets type.
	public class Event {
		public static Event current { get; } = new Event();
		public EventType type;
		public Vector2 mousePosition;
	}

	// Holds only a rotation around a pivot, the one transform this GUI is given.
	public struct Matrix4x4 {
		public float angle;
		public Vector2 pivot;
	}

	public class Texture2D : Object {
		public int width { get; }
		public int height { get; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		Color32[] pixels;
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }
		public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false) { pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray() };
	}

	public class Font : Object {
		public Font(string name) { this.name = name; }
		public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => new Font(fontNames[0]);
	}

	public class GUIStyleState {
		public Color textColor;
	}

	public class GUIStyle {
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public bool wordWrap, richText;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
	}

	// One texture or label drawn: Text is null for a texture. Color is GUI.color for a texture and
	// the style's text colour for a label; Matrix is GUI.matrix at the call.
	public class DrawCall {
		public Rect Rect;
		public Texture2D Texture;
		public string Text;
		public Color Color;
		public Matrix4x4 Matrix;
	}

	public static class GUI {
		public static readonly List<DrawCall> Calls = new List<DrawCall>();
		public static int depth { get; set; }
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; }
		public static void DrawTexture(Rect position, Texture2D image) => Calls.Add(new DrawCall { Rect = position, Texture = image, Color = color, Matrix = matrix });
		public static void Label(Rect position, string text, GUIStyle style) => Calls.Add(new DrawCall { Rect = position, Text = text, Color = style.normal.textColor, Matrix = matrix });
	}

	public static class GUIUtility {
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => GUI.matrix = new Matrix4x4 { angle = GUI.matrix.angle + angle, pivot = pivotPoint };
	}
}
