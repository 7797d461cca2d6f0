/*
 * Registers the plugin, reads the map toggle key from config, loads a bundled preset whose
 * key=value lines become config entries for rings and planets, then creates a persistent hidden
 * object that hosts the map overlay and applies the pause-menu patches. The config lists are
 * static, so the overlay reads them each time it opens.
 */
using BepInEx;
using System.Collections.Generic;
using System.IO;
using UnityEngine.InputSystem;

namespace AlriVex {
    [BepInPlugin("alrivex", "AlriVex", "0.5.0")]
    [BepInDependency("imabatby.lethallevelloader", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin {
		internal static BepInEx.Logging.ManualLogSource Log;
		internal static Key ToggleKey = Key.M;
		internal static readonly List<BepInEx.Configuration.ConfigEntry<string>> Rings = new List<BepInEx.Configuration.ConfigEntry<string>>();
		internal static readonly List<BepInEx.Configuration.ConfigEntry<string>> Planets = new List<BepInEx.Configuration.ConfigEntry<string>>();
		void Awake() {
			Log = Logger;
			// The value is read once here into a static field, so later edits to the entry do not
			// change the key until the next Awake.
			ToggleKey = Config.Bind("General", "Key", Key.M, "Opens and closes the map (ignored while typing in chat or using the terminal).").Value;
			// Lines starting with a bracket set the section. Other lines split at the first '='
			// only, so values may contain '='. Lines without '=' are skipped. Entries in "Rings"
			// go to Rings and all others go to Planets; the preset text acts as each entry's
			// default value.
			using (var r = new StreamReader(typeof(Plugin).Assembly.GetManifestResourceStream("preset.txt"))) {
				string section = null, line;
				while ((line = r.ReadLine()) != null) {
					if (line.StartsWith("[")) section = line.Trim('[', ']');
					else {
						var kv = line.Split(new[] {'='}, 2);
						if (kv.Length >= 2) (section == "Rings" ? Rings : Planets).Add(Config.Bind(section, kv[0].Trim(), kv[1].Trim()));
					}
				}
			}
			// The host object survives scene loads and stays hidden, so the overlay outlives menu
			// and level changes.
			var go = new UnityEngine.GameObject("AlriVex");
			UnityEngine.Object.DontDestroyOnLoad(go);
			go.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
			go.AddComponent<MapOverlay>();
			new HarmonyLib.Harmony("alrivex").PatchAll(typeof(MenuPatch));
		}
    }
}
