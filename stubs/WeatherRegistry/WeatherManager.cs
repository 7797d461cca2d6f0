/*
 * Stand-in for the WeatherRegistry mod: a level's current weather with a name and a colour. The
 * host sets a weather per level in CurrentWeathers; other levels get their own vanilla weather.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeatherRegistry {
	public class Weather {
		public string Name { get; set; }
		public Color Color { get; set; } = Color.white;
	}

	public static class WeatherManager {
		public static readonly Dictionary<SelectableLevel, Weather> CurrentWeathers = new Dictionary<SelectableLevel, Weather>();
		public static Weather GetCurrentLevelWeather(SelectableLevel level) =>
			CurrentWeathers.TryGetValue(level, out var w) ? w : new Weather { Name = level.currentWeather.ToString() };
	}
}
