/*
 * Stand-ins for the game's pause menu, network manager, player, terminal and levels, and for
 * LethalLevelLoader's level list. They hold the state the host sets; the pause menu only changes
 * its own open state (the map shows and hides the button panel).
 */
using GameNetcodeStuff;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class QuickMenuManager : MonoBehaviour {
	public GameObject mainButtonsPanel;
	public bool isMenuOpen;
	// Patched by the plug-in, so never inlined.
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Start() { }
	public void OpenQuickMenu() { isMenuOpen = true; }
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CloseQuickMenu() { isMenuOpen = false; }
}

public class GameNetworkManager : MonoBehaviour {
	public static GameNetworkManager Instance;
	public PlayerControllerB localPlayerController;
}

namespace GameNetcodeStuff {
	public class PlayerControllerB : MonoBehaviour {
		public bool isTypingChat, inTerminalMenu;
	}
}

public class Terminal : MonoBehaviour {
	public TMP_InputField screenText;
}

public class TerminalNode {
	public string displayText;
}

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class SelectableLevel {
	public string PlanetName, riskLevel, LevelDescription;
	public LevelWeatherType currentWeather = LevelWeatherType.None;
}

namespace LethalLevelLoader {
	public class ExtendedLevel {
		public SelectableLevel SelectableLevel;
		public TerminalNode InfoNode;
		public bool IsRouteLocked;
		public int RoutePrice;
		// The planet name without its number: "41 Experimentation" gives "Experimentation".
		public string NumberlessPlanetName => SelectableLevel.PlanetName.TrimStart("0123456789 ".ToCharArray());
	}

	public static class PatchedContent {
		public static List<ExtendedLevel> ExtendedLevels = new List<ExtendedLevel>();
	}
}
