// Loads the plug-in into the stand-in game, then plays the pause menu, the key and the mouse,
// printing what the player would see after each step.
using System;
using System.Linq;
using UnityEngine;
using AlriVex;

Host.Build();
Host.Load();
Console.WriteLine($"Toggle key: {Plugin.ToggleKey}");
Console.WriteLine("Rings: " + string.Join("; ", Plugin.Rings.Select(e => $"{e.Definition.Key} = {e.Value}")));
Console.WriteLine("Planets: " + string.Join("; ", Plugin.Planets.Select(e => $"{e.Definition.Key} = {e.Value}")));

PlayerLoop.Frame(); PlayerLoop.Frame();
Console.WriteLine("\nPause menu, top to bottom:");
foreach (var b in Host.Buttons()) Console.WriteLine($"  {Host.Text(b),-15} y={Host.Y(b)}");

Console.WriteLine("\nThe player opens the pause menu and clicks \"> Journey map\".");
Host.Menu.OpenQuickMenu();
Host.Buttons().First(b => Host.Text(b) == "> Journey map").onClick.Invoke();
PlayerLoop.Frame();
Console.WriteLine(Host.State());
var labels = Host.Labels(GUI.Calls);
var rings = GUI.Calls.Count(c => c.Texture != null && c.Matrix.angle != 0);
// Backdrop, map square and info tab are the other textures; nothing is hovered yet, so no halo.
Console.WriteLine($"Drawn on {Screen.width}x{Screen.height}: {rings} rings, {GUI.Calls.Count(c => c.Texture != null) - 3 - rings} planets");
Console.WriteLine("Texts: " + string.Join(" | ", labels.Select(l => l.Text)));

void Point(Vector2 at) {
	Event.current.mousePosition = at; PlayerLoop.Frame();
	Console.WriteLine($"\nMouse at ({at.x:0},{at.y:0}), info tab:");
	foreach (var l in Host.InfoTab()) Console.WriteLine($"  {l.Text.Replace("\n", "\n  ")}  #{Hex(l.Color)}");
}
string Hex(Color c) { Color32 x = c; return $"{x.r:X2}{x.g:X2}{x.b:X2}"; }
Point(Host.MoonAt("Titan"));
Console.WriteLine("Titan's labels on the map: " + string.Join(", ", Host.MapLabels().Where(l => l.Text is "TITAN" or "700").Select(l => $"{l.Text} #{Hex(l.Color)}")));
Point(Host.MoonAt("Experimentation"));
Point(new Vector2(5, 5));

// The map square is the second texture drawn, after the backdrop.
int MapSquare() => GUI.Calls.Where(c => c.Texture != null).ElementAt(1).Texture.width;
var before = MapSquare();
Screen.SetResolution(1280, 720, true);
PlayerLoop.Frame();
Console.WriteLine($"\nScreen 1280x720: map square rebaked from {before} to {MapSquare()} pixels");

Console.WriteLine("\nThe player closes the pause menu.");
Host.Menu.CloseQuickMenu(); PlayerLoop.Frame();
Console.WriteLine(Host.State());

Console.WriteLine($"\nThe player presses {Plugin.ToggleKey}.");
Host.Press(Plugin.ToggleKey);
Console.WriteLine(Host.State());
Console.WriteLine($"The player presses {Plugin.ToggleKey} again.");
Host.Press(Plugin.ToggleKey);
Console.WriteLine(Host.State());
Console.WriteLine($"The player types in chat and presses {Plugin.ToggleKey}.");
Host.Player.isTypingChat = true;
Host.Press(Plugin.ToggleKey);
Console.WriteLine(Host.State());
