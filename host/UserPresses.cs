// The user's presses by name (--press: buttons of the OnGUI screens or of the pages shown) and the link the native app sends (--link).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Presses the buttons named by --press (comma-separated) in turn, each once it is there: a button a frame's OnGUI
	/// drew (the VELLENO viewer's download screen, the GPS harness), or a button object of that name on a page shown.
	/// With --link METHOD[:ARG] the app it is embedded in sends that deep link to TordeLorNative once it is up.
	/// </summary>
	public class UserPresses
	{
		readonly Queue<string> names;
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		long seenAt = -1;
		string link;

		public UserPresses(Options options)
		{
			names = new Queue<string>(options.Press == null ? new string[0] : options.Press.Split(','));
			link = options.Link;
		}

		public void Act()
		{
			var native = Object.FindObjectOfType<TordeLorNative>();
			if (link != null && native != null)
			{
				string[] parts = link.Split(':');
				Scenes.Log("native app: sending " + link + " at frame " + Time.frameCount);
				if (parts.Length > 1) native.SendMessage(parts[0], parts[1]);
				else native.SendMessage(parts[0]);
				link = null;
			}
			if (names.Count == 0) return;
			string name = names.Peek();
			Transform button = null;
			foreach (MenuControllerBase page in Object.FindObjectsOfType<MenuControllerBase>())
				if (button == null && page.MainMenuPanelGO != null && page.MainMenuPanelGO.activeInHierarchy) button = page.MainMenuPanelGO.transform.Find(name);
			bool drawn = GUI.Controls.Exists(c => c.kind == "Button" && c.text == name);
			if (!drawn && (button == null || button.GetComponent<UIButton>() == null)) return;
			// The user looks at it for a moment (1.5 s of real time) before pressing.
			if (seenAt < 0) seenAt = clock.ElapsedMilliseconds;
			if (clock.ElapsedMilliseconds - seenAt < 1500) return;
			seenAt = -1;
			Scenes.Log("user: pressing " + names.Dequeue() + " at frame " + Time.frameCount);
			if (drawn) GUI.Press(name);
			else button.gameObject.SendMessage("OnClick");
		}
	}
}
