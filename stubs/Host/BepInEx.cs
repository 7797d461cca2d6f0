/*
 * Stand-in for the BepInEx plug-in loader: plug-in attributes, the plug-in base class with its
 * logger and config file, and the PatchAll(Type) that its bundled Harmony has. The config file is
 * BepInEx/config/<guid>.cfg under the folder the host runs from: read at start, a value found
 * there wins over the default, and every entry, bound or not, is written back.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		public string GUID { get; }
		public string Name { get; }
		/// <summary>
		/// Version is ignored in this stub; the real BepInPlugin keeps it as a Version property.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute {
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
		/// <summary>
		/// Both arguments are ignored here, unlike BepInEx, which keeps them as DependencyGUID and
		/// Flags.
		/// </summary>
		public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
	}

	public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
		protected ManualLogSource Logger { get; }
		protected ConfigFile Config { get; }
		protected BaseUnityPlugin() {
			var info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
		}
	}

	public static class HarmonyExtensions {
		public static void PatchAll(this HarmonyLib.Harmony harmony, Type type) { harmony.CreateClassProcessor(type).Patch(); }
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		public string SourceName { get; }
		public ManualLogSource(string sourceName) { SourceName = sourceName; }
		void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
		public void LogInfo(object data) => Log("Info", data);
		public void LogWarning(object data) => Log("Warning", data);
		public void LogDebug(object data) => Log("Debug", data);
	}
}

namespace BepInEx.Configuration {
	public record ConfigDefinition(string Section, string Key);

	public class ConfigEntry<T> {
		public ConfigDefinition Definition { get; internal set; }
		/// <summary>
		/// Setting Value here changes only this object; in BepInEx it raises SettingChanged and, by
		/// default, saves the file.
		/// </summary>
		public T Value { get; set; }
	}

	public class ConfigFile {
		readonly string path;
		// Every entry in the file or bound, in the order first seen, as text.
		readonly Dictionary<ConfigDefinition, string> values = new Dictionary<ConfigDefinition, string>();
		readonly Dictionary<ConfigDefinition, string> descriptions = new Dictionary<ConfigDefinition, string>();

		public ConfigFile(string path) {
			this.path = path;
			if (!File.Exists(path)) return;
			string section = null;
			foreach (var line in File.ReadAllLines(path).Select(l => l.Trim())) {
				if (line.StartsWith("[")) section = line.Trim('[', ']');
				else if (!line.StartsWith("#") && line.Contains('=')) {
					var kv = line.Split('=', 2);
					values[new ConfigDefinition(section, kv[0].Trim())] = kv[1].Trim();
				}
			}
		}

		/// <summary>
		/// Each call makes a new entry, where BepInEx returns the entry already bound to the same
		/// section and key.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null) {
			var d = new ConfigDefinition(section, key);
			var converter = TypeDescriptor.GetConverter(typeof(T));
			var entry = new ConfigEntry<T> { Definition = d, Value = values.TryGetValue(d, out var text) ? (T)converter.ConvertFromInvariantString(text) : defaultValue };
			values[d] = converter.ConvertToInvariantString(entry.Value);
			if (description != null) descriptions[d] = description;
			Save();
			return entry;
		}

		void Save() {
			var sb = new StringBuilder();
			foreach (var section in values.GroupBy(v => v.Key.Section)) {
				sb.Append($"[{section.Key}]\n\n");
				foreach (var v in section) {
					if (descriptions.TryGetValue(v.Key, out var d)) sb.Append($"## {d}\n");
					sb.Append($"{v.Key.Key} = {v.Value}\n\n");
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, sb.ToString());
		}
	}
}
