// The plug-in in the game, run through the example's host: it is loaded once, with an edited config file.
using AlriVex;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test in the collection shares this one fixture, so the scene, GUI.Calls, Screen and the
/// mouse position carry from test to test, and each test must leave them as it found them.
/// </summary>
public class Game {
	public Game() {
		// The plug-in's config file is found under the current directory, so a fresh temporary
		// folder gives every run the same starting file.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("alrivex").FullName);
		Directory.CreateDirectory("BepInEx/config");
		// Key N, a Titan line and a section the plug-in never binds are written before loading, to
		// check that file values beat the preset and that unbound entries survive a save.
		File.WriteAllText("BepInEx/config/alrivex.cfg", "[General]\nKey = N\n[Quaroren]\nTitan = 4, 330, base\n[Extra]\nStray = kept\n");
		Host.Build(); Host.Load();
		// The first frame sends Start to the pause menu and plug-in; the tests expect the Journey
		// map button in place after these two frames.
		PlayerLoop.Frame(); PlayerLoop.Frame();
	}
}

/// <summary>
/// One Game is shared across the "game" collection, and xUnit runs that collection's tests one at a
/// time, so they never draw over each other.
/// </summary>
[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<Game> { }

[Collection("game")]
public class PluginTests {
	/// <summary>
	/// Reads a private field of the single MapOverlay instance by name; a renamed field makes
	/// GetField return null and the read throw.
	/// </summary>
	static T Field<T>(string name) => (T)typeof(MapOverlay).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MapOverlay.inst);

	[Fact]
	public void LoadingBindsTheConfigFileOverThePreset() {
		Assert.Equal(Key.N, Plugin.ToggleKey);
		Assert.Equal(new[] { "Ring1", "Ring2", "Ring3", "Ring4" }, Plugin.Rings.Select(e => e.Definition.Key));
		Assert.Equal("4, 330, base", Plugin.Planets.Single(e => e.Definition.Key == "Titan").Value);
		Assert.Equal("1, 30, base", Plugin.Planets.Single(e => e.Definition.Key == "Experimentation").Value);
		var cfg = File.ReadAllText("BepInEx/config/alrivex.cfg");
		Assert.Contains("Stray = kept", cfg);
		Assert.Contains("Embrion = 4, 210, base, square", cfg);
		Assert.Equal(("AlriVex", HideFlags.HideAndDontSave), (MapOverlay.inst.gameObject.name, MapOverlay.inst.gameObject.hideFlags));
	}

	[Fact]
	public void PauseMenuGetsOneJourneyMapButtonThatTogglesTheMap() {
		Assert.Equal(new[] { "Resume", "Settings", "> Journey map", "Quit" }, Host.Buttons().Select(Host.Text));
		// The new button takes Quit's place at −80 and pushes Quit one 40-pixel step down, to
		// −120.
		Assert.Equal(new[] { 0f, -40, -80, -120 }, Host.Buttons().Select(Host.Y));
		// Sending Start a second time by reflection checks that the button is not added twice: the
		// count stays at 4.
		typeof(QuickMenuManager).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Host.Menu, null);
		PlayerLoop.Frame(); PlayerLoop.Frame();
		Assert.Equal(4, Host.Buttons().Count);
		Host.Menu.OpenQuickMenu();
		// Index 2 is the Journey map button, by the order asserted above.
		Host.Buttons()[2].onClick.Invoke(); PlayerLoop.Frame();
		Assert.True(Host.MapDrawn);
		Assert.False(Host.Menu.mainButtonsPanel.activeSelf);
		Host.Buttons()[2].onClick.Invoke(); PlayerLoop.Frame();
		Assert.Equal("map closed, pause menu open, buttons shown", Host.State());
		Host.Menu.CloseQuickMenu();
	}

	[Fact]
	public void ClosingThePauseMenuHidesTheMap() {
		Host.Menu.OpenQuickMenu();
		Host.Buttons()[2].onClick.Invoke(); PlayerLoop.Frame();
		Assert.True(Host.MapDrawn);
		Host.Menu.CloseQuickMenu(); PlayerLoop.Frame();
		Assert.Equal("map closed, pause menu closed, buttons shown", Host.State());
	}

	[Fact]
	public void ButtonGoesAboveTheLowestWithoutQuitAndWarnsWithNoButtons() {
		// Every button here is labelled "Leave", so neither menu has a Quit button to insert
		// above.
		QuickMenuManager Menu(params float[] ys) {
			var m = new GameObject("Menu").AddComponent<QuickMenuManager>();
			m.mainButtonsPanel = new GameObject("Panel", typeof(RectTransform));
			foreach (var y in ys) {
				var b = new GameObject("Button", typeof(RectTransform)); b.transform.parent = m.mainButtonsPanel.transform;
				((RectTransform)b.transform).anchoredPosition = new Vector2(0, y); b.AddComponent<Button>();
				var t = new GameObject("Text", typeof(RectTransform)).AddComponent<TMPro.TMP_Text>(); t.text = "Leave"; t.transform.parent = b.transform;
			}
			return m;
		}
		// The stub logger writes to Console, so redirecting it captures the plug-in's warning.
		var log = new StringWriter(); var stdout = Console.Out; Console.SetOut(log);
		var (noQuit, empty) = (Menu(0, -25), Menu());
		PlayerLoop.Frame(); PlayerLoop.Frame();
		Console.SetOut(stdout);
		var ys = Host.Buttons(noQuit).Select(Host.Y);
		// With buttons at 0 and −25, the new one goes one 25-pixel step below the lowest, at −50.
		Assert.Equal(new[] { 0f, -25, -50 }, ys);
		Assert.Equal("> Journey map", Host.Text(noQuit.mainButtonsPanel.transform.Find("JourneyMapButton").GetComponent<Button>()));
		Assert.Contains("[Warning:   AlriVex] No pause menu buttons found; use the key.", log.ToString());
		// Deactivating both extra menus leaves the host's menu as the only active one for the
		// tests that follow.
		noQuit.gameObject.SetActive(false); empty.gameObject.SetActive(false);
	}

	[Fact]
	public void ToggleKeyOpensAndClosesTheMapWithTheMenuItOpened() {
		Host.Press(Key.N);
		// With the pause menu closed, the key opens both the map and the menu, and hides the
		// menu's buttons.
		Assert.Equal("map open, pause menu open, buttons hidden", Host.State());
		Host.Press(Key.Escape);
		// Escape alone leaves the map drawn while the pause menu is there.
		Assert.True(Host.MapDrawn);
		Host.Press(Key.N);
		Assert.Equal("map closed, pause menu closed, buttons shown", Host.State());
		Host.Menu.OpenQuickMenu();
		// With the menu already open, two presses end where they began: the map closes, but the
		// menu it didn't open stays open.
		Host.Press(Key.N); Host.Press(Key.N);
		Assert.Equal("map closed, pause menu open, buttons shown", Host.State());
		Host.Menu.CloseQuickMenu();
		Host.Player.isTypingChat = true;
		Host.Press(Key.N);
		Host.Player.isTypingChat = false;
		// While the player types in chat, the key is expected to do nothing.
		Assert.False(Host.MapDrawn);
		// With no pause menu, Escape hides the map itself.
		Host.Menu.gameObject.SetActive(false);
		Host.Press(Key.N);
		Assert.True(Host.MapDrawn);
		Host.Press(Key.Escape);
		// The menu is reactivated before the assert so that a failure still leaves the shared
		// scene whole.
		Host.Menu.gameObject.SetActive(true);
		Assert.False(Host.MapDrawn);
	}

	[Fact]
	public void OpeningBuildsTheMoonsFromConfigLevelsAndTheGamesTheme() {
		Host.Press(Key.N);
		// The map is read while open; the second press closes it, but the built MapCore stays in
		// the field for the checks below.
		var map = Field<MapCore>("map");
		Host.Press(Key.N);
		Planet P(string n) => map.Planets.Single(p => p.Name == n);
		var titan = P("Titan").Info;
		Assert.Equal((true, false, 700, "S+", "Stormy + Foggy"), (titan.Found, titan.Locked, titan.Price, titan.Risk, titan.Weather));
		// WeatherRegistry's colour (0.4, 0.6, 1) becomes 0.4 × 255 = 102 and 0.6 × 255 = 153.
		Assert.Equal(new Rgba(102, 153, 255), titan.WeatherColor);
		// The config file's "4, 330" puts Titan on ring 4 at 330°, expected at radius 300 from the
		// centre 390.
		Assert.Equal(390 + 300 * Math.Cos(330 * Math.PI / 180), P("Titan").X, 3);
		Assert.True(P("Artifice").Info.Locked);
		// Weather None is shown as "Clear", and the terminal text loses its tags and \r, with four
		// newlines folded to two.
		Assert.Equal(("Clear", "ORBIT low and steady.\n\nSurface: dry plains."), (P("Experimentation").Info.Weather, P("Experimentation").Info.Text));
		// Gordion has no level in the host's list, so it is expected to be not found, locked and
		// not got, and to have no price row.
		Assert.Equal((false, true, false), (P("Gordion").Info.Found, P("Gordion").Info.Locked, P("Gordion").Got));
		Assert.DoesNotContain(MapCore.Info(P("Gordion"), 400, 1, new Palette()), l => l.Text == "ROUTE PRICE");
		// The palette's green comes from the terminal's text colour and the font from the pause
		// menu's label font.
		Assert.Equal(new Rgba(40, 230, 90), Field<Palette>("palette").Green);
		Assert.Equal("MenuFont", Field<Font>("font").name);
	}

	[Fact]
	public void InfoTabFollowsTheMoonUnderTheMouseAndResizeRebakes() {
		Host.Press(Key.N);
		Event.current.mousePosition = Host.MoonAt("Titan"); PlayerLoop.Frame();
		Assert.Equal(new[] { "TITAN", "RISK LEVEL", "S+", "ROUTE PRICE", "700", "STATUS", "UNLOCKED", "WEATHER", "Stormy + Foggy", "SPECIAL", "BASE GAME", "8 Titan: no terminal node, only this description." },
			Host.InfoTab().Select(l => l.Text));
		var onMap = Host.MapLabels();
		// The hovered moon's name and price are drawn orange on the map, while other moons keep
		// their colour.
		Assert.All(onMap.Where(l => l.Text is "TITAN" or "700"), l => Assert.Equal(new Color32(255, 100, 30, 255), (Color32)l.Color));
		Assert.NotEqual(new Color32(255, 100, 30, 255), (Color32)onMap.Single(l => l.Text == "ARTIFICE").Color);
		Event.current.mousePosition = new Vector2(5, 5); PlayerLoop.Frame();
		// With the mouse on nothing, the tab falls back to its prompt.
		Assert.Equal(new[] { "MOON INFO", "Point at a moon to see its terminal INFO." }, Host.InfoTab().Select(l => l.Text));
		Screen.SetResolution(1280, 720, true); PlayerLoop.Frame();
		Screen.SetResolution(1920, 1080, true);
		Host.Press(Key.N);
		// The press closes the map opened above, and the backdrop is expected to keep the width
		// baked for 720 rows: 993 × 720 / 1080 = 662.
		Assert.Equal(662, Field<Texture2D>("bg").width);
	}
}
