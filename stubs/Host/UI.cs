/*
 * Stand-ins for Unity UI's Button, TextMeshPro's text components and the Input System's keyboard.
 * The host clicks a button with onClick.Invoke() and presses a key for one frame with
 * Keyboard.current.Press(key).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI {
	public class Button : Component {
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public class ButtonClickedEvent {
			readonly List<Action> listeners = new List<Action>();
			public void AddListener(Action call) { listeners.Add(call); }
			public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
		}
	}
}

namespace TMPro {
	public class TMP_FontAsset {
		public Font sourceFontFile;
	}

	public class TMP_Text : Component {
		public string text;
		public Color color;
		public TMP_FontAsset font;
	}

	public class TMP_InputField : Component {
		public TMP_Text textComponent;
	}
}

namespace UnityEngine.InputSystem {
	public enum Key {
		None, Space, Enter, Tab, Backquote, Escape,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
	}

	public class KeyControl {
		readonly Keyboard keyboard; readonly Key key;
		internal KeyControl(Keyboard keyboard, Key key) { this.keyboard = keyboard; this.key = key; }
		public bool wasPressedThisFrame => keyboard.pressed.Contains(key);
	}

	public class Keyboard {
		public static Keyboard current { get; } = new Keyboard();
		// Cleared by the player loop at the end of each frame.
		internal readonly HashSet<Key> pressed = new HashSet<Key>();
		public KeyControl this[Key key] => new KeyControl(this, key);
		public KeyControl escapeKey => this[Key.Escape];
		public void Press(Key key) { pressed.Add(key); }
	}
}
