/*
 * The host's part: the scene the game would hold (pause menu, terminal, local player, levels), the
 * plug-in loaded as BepInEx loads it, and reading back what the overlay drew in the last frame.
 */
using GameNetcodeStuff;
using LethalLevelLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WeatherRegistry;

public static class Host {
	public static QuickMenuManager Menu;
	public static PlayerControllerB Player;

	public static void Build() {
		var font = new TMP_FontAsset { sourceFontFile = new Font("MenuFont") };
		Menu = new GameObject("QuickMenu").AddComponent<QuickMenuManager>();
		Menu.mainButtonsPanel = new GameObject("MainButtons", typeof(RectTransform));
		Menu.mainButtonsPanel.transform.parent = Menu.transform;
		foreach (var (text, y) in new[] { ("Resume", 0f), ("Settings", -40f), ("Quit", -80f) }) {
			var go = new GameObject(text + "Button", typeof(RectTransform));
			go.transform.parent = Menu.mainButtonsPanel.transform;
			((RectTransform)go.transform).anchoredPosition = new Vector2(0, y);
			go.AddComponent<Button>().onClick.AddListener(() => Console.WriteLine($"(game) {text} clicked"));
			var label = new GameObject("Text", typeof(RectTransform));
			label.transform.parent = go.transform;
			var t = label.AddComponent<TMP_Text>(); t.text = text; t.font = font;
		}
		var terminal = new GameObject("Terminal").AddComponent<Terminal>();
		terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();
		terminal.screenText.textComponent = terminal.gameObject.AddComponent<TMP_Text>();
		terminal.screenText.textComponent.color = new Color32(40, 230, 90, 255);
		GameNetworkManager.Instance = new GameObject("NetworkManager").AddComponent<GameNetworkManager>();
		GameNetworkManager.Instance.localPlayerController = Player = new GameObject("Player").AddComponent<PlayerControllerB>();

		Level("41 Experimentation", "B", 0, LevelWeatherType.None).InfoNode = new TerminalNode { displayText = "<b>ORBIT</b> low and steady.\r\n\n\n\nSurface: <color=#ff0>dry</color> plains." };
		Level("8 Titan", "S+", 700, LevelWeatherType.Stormy);
		WeatherManager.CurrentWeathers[PatchedContent.ExtendedLevels.Last().SelectableLevel] = new Weather { Name = "Stormy + Foggy", Color = new Color(0.4f, 0.6f, 1) };
		Level("68 Artifice", "S+", 1500, LevelWeatherType.Eclipsed).IsRouteLocked = true;
	}

	static ExtendedLevel Level(string name, string risk, int price, LevelWeatherType weather) {
		var l = new ExtendedLevel { RoutePrice = price, SelectableLevel = new SelectableLevel { PlanetName = name, riskLevel = risk,
			currentWeather = weather, LevelDescription = $"{name}: no terminal node, only this description." } };
		PatchedContent.ExtendedLevels.Add(l);
		return l;
	}

	// BepInEx adds each plug-in to its manager object, which runs Awake.
	public static void Load() { new GameObject("BepInEx_Manager").AddComponent<AlriVex.Plugin>(); }

	// The buttons of a pause menu, the host's own by default, top to bottom.
	public static List<Button> Buttons(QuickMenuManager menu = null) =>
		(menu ?? Menu).mainButtonsPanel.GetComponentsInChildren<Button>(true).OrderBy(b => b.transform.GetSiblingIndex()).ToList();
	public static string Text(Button b) => b.GetComponentsInChildren<TMP_Text>(true)[0].text;
	public static float Y(Button b) => ((RectTransform)b.transform).anchoredPosition.y;

	public static bool MapDrawn => GUI.Calls.Count > 0;
	public static string State() =>
		$"map {(MapDrawn ? "open" : "closed")}, pause menu {(Menu.isMenuOpen ? "open" : "closed")}, buttons {(Menu.mainButtonsPanel.activeSelf ? "shown" : "hidden")}";

	// Each label is drawn twice, shadow first: the second of each pair is the text the player reads.
	public static List<DrawCall> Labels(IEnumerable<DrawCall> calls) => calls.Where(c => c.Text != null).Where((c, i) => i % 2 == 1).ToList();
	// The info tab is the last texture drawn: its labels follow it, the map's labels come before it.
	static int InfoTabIndex => GUI.Calls.FindLastIndex(c => c.Texture != null);
	public static List<DrawCall> InfoTab() => Labels(GUI.Calls.Skip(InfoTabIndex + 1));
	public static List<DrawCall> MapLabels() => Labels(GUI.Calls.Take(InfoTabIndex));
	// A moon's sprite is the last texture drawn before its name label; returns the sprite's centre.
	public static Vector2 MoonAt(string name) {
		var r = GUI.Calls.Take(GUI.Calls.FindIndex(c => c.Text == name.ToUpperInvariant())).Last(c => c.Texture != null).Rect;
		return new Vector2(r.x + r.width / 2, r.y + r.height / 2);
	}

	public static void Press(UnityEngine.InputSystem.Key key) { UnityEngine.InputSystem.Keyboard.current.Press(key); PlayerLoop.Frame(); }
}
