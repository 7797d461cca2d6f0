/*
 * Adds a Journey map button to the pause menu and hides the overlay whenever the menu closes.
 * After the menu's Start, a coroutine waits one frame, then clones the quit button into the slot
 * just above it. It pushes the quit button and any buttons below it down by one spacing step and
 * rewires the clone to toggle the map.
 */
using HarmonyLib;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlriVex {
	[HarmonyPatch(typeof(QuickMenuManager))]
	static class MenuPatch {
		[HarmonyPostfix, HarmonyPatch("Start")]
		static void Start(QuickMenuManager __instance){ __instance.StartCoroutine(AddButton(__instance)); }
		/// <summary>
		/// Closing the pause menu by any route also hides the map.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch("CloseQuickMenu")]
		static void Close(){ MapOverlay.Hide(); }

		static IEnumerator AddButton(QuickMenuManager menu) {
			yield return null;
			var panel = menu.mainButtonsPanel;
			// Stops if the panel is missing or already holds the button, so repeated Start calls
			// add only one.
			if (panel==null || panel.transform.Find("JourneyMapButton")!=null) yield break;
			// Only direct children of the panel count, sorted from top to bottom by their anchored
			// y.
			var buttons = panel.GetComponentsInChildren<Button>(true).Where(b=>b.transform.parent==panel.transform).OrderByDescending(b=>Y(b.transform)).ToList();
			if (buttons.Count==0) { Plugin.Log.LogWarning("No pause menu buttons found; use the key."); yield break; }
			// The clone is placed above the button whose text contains "quit", or above the lowest
			// button if none does.
			var quit = buttons.FirstOrDefault(b=>b.GetComponentsInChildren<TMP_Text>(true).Any(t=>t.text.ToLowerInvariant().Contains("quit"))) ?? buttons.Last();
			int qi = buttons.IndexOf(quit);
			// The step is the gap to the button above the target, or 40 if the target is topmost.
			// For example, buttons at y=-80 and y=-120 give a step of 40.
			float step = qi>0 ? Y(buttons[qi-1].transform)-Y(quit.transform) : 40;
			var go = Object.Instantiate(quit.gameObject, panel.transform);
			go.name="JourneyMapButton";
			go.transform.SetSiblingIndex(quit.transform.GetSiblingIndex());
			((RectTransform)go.transform).anchoredPosition = ((RectTransform)quit.transform).anchoredPosition;
			foreach (var b in buttons.Skip(qi)) ((RectTransform)b.transform).anchoredPosition -= new Vector2(0,step);
			foreach (var t in go.GetComponentsInChildren<TMP_Text>(true)) t.text="> Journey map";
			// A fresh click event drops the listeners copied from the quit button, so the clone
			// only toggles the map.
			var button = go.GetComponent<Button>(); button.onClick=new Button.ButtonClickedEvent();
			button.onClick.AddListener(()=>MapOverlay.Toggle(menu));
		}

		static float Y(Transform t)=>((RectTransform)t).anchoredPosition.y;
	}
}
