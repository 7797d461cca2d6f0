/*
 * Shows the moon map over the game. Show hides the pause-menu buttons and builds a MapCore from
 * the configured rings and planets plus live level data, then clears the frame. OnGUI then lays
 * out the map each repaint and rebakes textures when the size changes. It draws the backdrop,
 * rotating rings, wobbling planets with a halo on the hovered one, and the labels and info panel
 * for the hovered moon. The fields open, openedMenu and hiddenPanel tie it to the pause menu,
 * whose close patch calls Hide.
 */
using LethalLevelLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlriVex {
	// Draws the prebaked sprites: square map + one halo texture, the info panel texture, and animated rings/planets.
	public class MapOverlay : MonoBehaviour {
		internal static MapOverlay inst;
		bool open, openedMenu;
		MapCore map;
		Palette palette;
		Frame frame;
		Texture2D bg, halo, info;
		Texture2D[] rings, planets;
		int texSide;
		Font font;
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		QuickMenuManager menu;
		GameObject hiddenPanel;
		void Awake(){ inst=this; }

		public static void Toggle(QuickMenuManager m=null){ if(inst.open)inst.Close();else inst.Show(m); }
		/// <summary>
		/// Restores the pause-menu button panel that Show hid and forgets it, so it is re-enabled
		/// only once.
		/// </summary>
		public static void Hide(){ if(inst==null||!inst.open)return; inst.open=false; inst.openedMenu=false; if(inst.hiddenPanel!=null)inst.hiddenPanel.SetActive(true); inst.hiddenPanel=null; }
		/// <summary>
		/// Closes the quick menu only if this overlay opened it, leaving a menu the player opened
		/// alone.
		/// </summary>
		void Close(){ if(openedMenu&&menu!=null&&menu.isMenuOpen)menu.CloseQuickMenu(); Hide(); }

		void Show(QuickMenuManager m) {
			menu = m!=null ? m : FindObjectOfType<QuickMenuManager>();
			// Opens the quick menu only when a local player exists.
			if (menu!=null && !menu.isMenuOpen && GameNetworkManager.Instance!=null && GameNetworkManager.Instance.localPlayerController!=null) {
				menu.OpenQuickMenu(); openedMenu=true;
			}
			if (menu!=null && menu.mainButtonsPanel!=null && menu.mainButtonsPanel.activeSelf) {
				hiddenPanel = menu.mainButtonsPanel; hiddenPanel.SetActive(false);
			}
			var levels = new Dictionary<string, ExtendedLevel>();
			// Levels whose keys match overwrite earlier ones, so the last loaded level wins.
			foreach (var l in PatchedContent.ExtendedLevels) levels[MapCore.Key(l.NumberlessPlanetName)] = l;
			map = MapCore.Build(Plugin.Rings.Select(e=>new KeyValuePair<string,string>(e.Definition.Key,e.Value)),
			                    Plugin.Planets.Select(e=>new KeyValuePair<string,string>(e.Definition.Key,e.Value)),
			                    k => levels.TryGetValue(k, out var l) ? Info(l) : null);
			map.Hint = Plugin.ToggleKey.ToString();
			// The palette, and the font chosen alongside it, are computed on the first open only
			// and reused afterwards.
			if (palette==null) palette = GamePalette(menu);
			// Clearing the frame forces OnGUI to rebake textures for the newly built map.
			frame = null; open=true;
		}

		static LevelInfo Info(ExtendedLevel l) {
			var s = l.SelectableLevel;
			// A weather enum value with no name prints as a number. The TryParse check then leaves
			// Weather null rather than showing digits.
			string weather = s.currentWeather==LevelWeatherType.None ? "Clear" : s.currentWeather.ToString();
			// Any error reading the terminal node text is ignored, and the level's own description
			// is used instead.
			string desc=null; try{ if(l.InfoNode!=null)desc=l.InfoNode.displayText; }catch(Exception){}
			var info = new LevelInfo{ Found=true, Locked=l.IsRouteLocked, Price=l.RoutePrice, Risk=s.riskLevel,
				Weather = int.TryParse(weather,out _) ? null : weather,
				Text = MapCore.Clean(string.IsNullOrWhiteSpace(desc) ? s.LevelDescription : desc) };
			try {
				// WeatherRegistry (if installed) adds named and mixed weathers and a colour.
				// Everything guarded; the fallback above stands.
				var wm = Type.GetType("WeatherRegistry.WeatherManager, WeatherRegistry");
				var w = wm?.GetMethod("GetCurrentLevelWeather", new[]{typeof(SelectableLevel)})?.Invoke(null,new object[]{s});
				// Looks the member up as a property first, then as a field, and returns null if
				// neither exists.
				object Get(string n){ var v=w.GetType().GetProperty(n)?.GetValue(w); if(v==null){var fi=w.GetType().GetField(n); if(fi==null)return null; v=fi.GetValue(w);} return v; }
				if (w!=null) {
					var name = Get("Name") as string;
					// An empty name keeps the fallback weather, and "None" is shown as "Clear"
					// like the vanilla case.
					if (name!=null && name.Length>0) info.Weather = name=="None" ? "Clear" : name;
					var c = Get("Color");
					if (c is Color color) info.WeatherColor = From(color);
				}
			} catch (Exception e) { Plugin.Log.LogDebug(e.Message); }
			return info;
		}

		// Theme from the game: font = the pause menu button font, green = the terminal's screen text.
		Palette GamePalette(QuickMenuManager m) {
			var p = new Palette();
			var t = m!=null && m.mainButtonsPanel!=null ? m.mainButtonsPanel.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault() : null;
			if (t!=null && t.font!=null && t.font.sourceFontFile!=null) font = t.font.sourceFontFile;
			var term = FindObjectOfType<Terminal>();
			if (term!=null && term.screenText!=null && term.screenText.textComponent!=null) p.Green = From(term.screenText.textComponent.color);
			if (font==null) font = Font.CreateDynamicFontFromOSFont(new[]{"Consolas","Courier New"},16);
			Plugin.Log.LogInfo($"Palette accent #{Hex(p.Accent)} green #{Hex(p.Green)} font {font.name}");
			return p;
		}
		/// <summary>
		/// Alpha is always forced to 255.
		/// </summary>
		static Rgba From(Color c){ var x=(Color32)c; return new Rgba(x.r,x.g,x.b,255); }
		static string Hex(Rgba c)=>$"{c.R:X2}{c.G:X2}{c.B:X2}";

		void Update() {
			var kb = Keyboard.current;
			if (kb==null) return;
			// Escape only hides the map directly when no quick menu was found. Otherwise the
			// game's own menu close reaches Hide through the patch.
			if (open && kb.escapeKey.wasPressedThisFrame && menu==null) { Hide(); return; }
			if (!kb[Plugin.ToggleKey].wasPressedThisFrame) return;
			var p = GameNetworkManager.Instance!=null ? GameNetworkManager.Instance.localPlayerController : null;
			// The key is ignored while the player types in chat or uses the terminal.
			if (p!=null && (p.isTypingChat || p.inTerminalMenu)) return;
			if (open) Close(); else Show(null);
		}

		static Texture2D Tex(Canvas c) {
			var px = new Color32[c.W*c.H];
			// Rows are written in reverse order, so canvas row y becomes texture row H-1-y. For
			// example, with H=4, canvas row 0 lands in texture row 3, which Unity treats as the
			// top.
			for (int y=0; y<c.H; y++) for (int x=0; x<c.W; x++) { var p=c.Px[y*c.W+x]; px[(c.H-1-y)*c.W+x]=new Color32(p.R,p.G,p.B,p.A); }
			var t = new Texture2D(c.W, c.H, TextureFormat.RGBA32, false){ filterMode=FilterMode.Bilinear, wrapMode=TextureWrapMode.Clamp, hideFlags=HideFlags.HideAndDontSave };
			t.SetPixels32(px); t.Apply(); return t;
		}

		void Rebuild(int side, int infoW) {
			// Frees the previous textures before baking new ones. On the first call bg and the
			// arrays are null, so nothing is destroyed.
			foreach (var t in (bg!=null?new[]{bg,halo,info}:new Texture2D[0]).Concat(rings??new Texture2D[0]).Concat(planets??new Texture2D[0]))
				if (t!=null) Destroy(t);
			frame = map.Render(side, palette);
			// The info panel texture is as tall as the map square and uses the frame's scale.
			bg = Tex(frame.Bg); halo = Tex(frame.Halo); info = Tex(MapCore.InfoPanel(infoW, side, palette, frame.S));
			rings = frame.Rings.Select(r=>Tex(r.C)).ToArray();
			planets = frame.Planets.Select(p=>Tex(p.C)).ToArray();
			texSide = side;
		}

		void OnGUI() {
			// Drawing happens only on Repaint events, so layout and input passes draw nothing.
			if (!open || Event.current.type!=EventType.Repaint) return;
			GUI.depth = -1000;
			var (side,x,y,infoX,infoW) = MapCore.Layout(Screen.width, Screen.height);
			// Textures are rebaked only when the square's side changes, or after Show cleared the
			// frame.
			if (frame==null || side!=texSide) Rebuild(side,infoW);
			float now = Time.realtimeSinceStartup, S = frame.S;

			GUI.color = new Color(0,0,0,0.6f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), Texture2D.whiteTexture); GUI.color=Color.white;
			GUI.DrawTexture(new Rect(x,y,side,side), bg);
			for (int i=0;i<rings.Length;i++) {
				var r=frame.Rings[i]; var c=new Vector2(x+r.X,y+r.Y);
				// The matrix is saved and restored around each ring, so one ring's rotation does
				// not carry into the next.
				var m=GUI.matrix; GUIUtility.RotateAroundPivot(MapCore.RingAngle(i,now), c);
				GUI.DrawTexture(new Rect(c.x-r.C.W/2f,c.y-r.C.H/2f,r.C.W,r.C.H), rings[i]);
				GUI.matrix=m;
			}
			var mp = Event.current.mousePosition;
			// The mouse offset is divided by S to hit-test in map units.
			int hover = map.HitTest((mp.x-x)/S,(mp.y-y)/S,now);
			for (int i=0;i<planets.Length;i++) {
				var p=frame.Planets[i]; var (wx,wy)=map.Wobble(i,now);
				float px=x+p.X+wx*S, py=y+p.Y+wy*S;
				GUI.DrawTexture(new Rect(px-p.C.W/2f,py-p.C.H/2f,p.C.W,p.C.H), planets[i]);
				if (i==hover) {
					// The S factors cancel, so the radius is (R+5)/34 of half the halo texture
					// width. For example, with R=12 and a 256-pixel halo, the radius is 17/34·128
					// = 64 pixels.
					float hr=(map.Planets[i].R+5)*S/(34*S)*halo.width/2f;
					GUI.DrawTexture(new Rect(px-hr,py-hr,2*hr,2*hr), halo);
				}
				// Labels on the hovered planet are drawn in the accent colour.
				foreach (var l in p.Labels) Label(l, px, py, i==hover ? palette.Accent : null);
			}
			foreach (var l in frame.Labels) Label(l, x, y);
			GUI.DrawTexture(new Rect(infoX,y,infoW,side), info);
			foreach (var l in MapCore.Info(hover>=0 ? map.Planets[hover] : null, infoW, S, palette)) Label(l, infoX, y);
		}

		// Drawn twice (dark, then colour) as GUI.Label rather than baked into the sprite, in the game's font.
		void Label(Label l, float ox, float oy, Rgba? color=null) {
			// Font sizes below 8 are raised to 8.
			int size=Mathf.Max(8,Mathf.RoundToInt(l.Size));
			// Styles are cached per size, boldness, alignment and wrapping, so each combination is
			// built once.
			string key=$"{size}{l.Bold}{l.Align}{l.W>0}";
			if (!styles.TryGetValue(key,out var s)) styles[key]=s=new GUIStyle{ font=font, fontSize=size,
				fontStyle=l.Bold?FontStyle.Bold:FontStyle.Normal, wordWrap=l.W>0, richText=false,
				alignment=l.Align<0?TextAnchor.UpperLeft:l.Align>0?TextAnchor.UpperRight:TextAnchor.UpperCenter };
			// Wrapped labels use their own width and the full screen height. Unwrapped ones get a
			// 600-pixel box two font sizes tall.
			float w = l.W>0 ? l.W : 600, h = l.W>0 ? Screen.height : size*2;
			// The box is placed so X is its left edge, right edge or centre, by alignment. For
			// example, an unwrapped centred label at X=100 starts at ox-200.
			float lx = ox+l.X - (l.Align<0?0:l.Align>0?w:w/2), ly = oy+l.Y;
			var c = color ?? l.Color;
			// The shadow is drawn one pixel down-right in the palette's dark colour at alpha 220.
			// The real text then goes over it.
			s.normal.textColor = new Color32(palette.Dark.R,palette.Dark.G,palette.Dark.B,220);
			GUI.Label(new Rect(lx+1,ly+1,w,h), l.Text, s);
			s.normal.textColor = new Color32(c.R,c.G,c.B,255);
			GUI.Label(new Rect(lx,ly,w,h), l.Text, s);
		}
	}
}
