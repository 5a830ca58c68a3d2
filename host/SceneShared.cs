// The shared scene: the UI that every other scene uses (blocker, status messages, status bar, centre popup, premium dialog).
using UnityEngine;

namespace Host
{
	/// <summary>Loaded additively by SceneLoader at start and kept across scene loads.</summary>
	public static class SceneShared
	{
		public static void Build(Options options)
		{
			var root = Make.Go("SharedUI");
			root.AddComponent<DontDestroy>();
			root.AddComponent<UIPanel>();

			var blocker = Make.Child<BlockerPanel>(root, "BlockerPanel");
			blocker.panel = Make.Widget(blocker.gameObject, "Panel").gameObject;
			blocker.activityIndicator = Make.Sprite(blocker.gameObject, "ActivityIndicator").gameObject;

			var status = Make.Child<UIStatusMessageController>(root, "StatusMessage");
			status.messageContainer = Make.Widget(status.gameObject, "Container").gameObject;
			status.labelMessage = Make.Label(status.messageContainer, "LabelMessage");
			status.activityIndicator = Make.Sprite(status.messageContainer, "ActivityIndicator").gameObject;

			var shared = Make.Child<FMSharedUIController>(root, "SharedUIController");
			shared.statusBar = Make.Widget(shared.gameObject, "StatusBar").gameObject;
			Make.Sprite(shared.statusBar, "Background").gameObject.AddComponent<ApplyColor>();

			var popup = Make.Menu<MenuControllerCenterPopup>(root, "CenterPopup");
			popup.labelTitle = Make.Label(Make.Content(popup), "LabelTitle");
			popup.labelText = Make.Label(Make.Content(popup), "LabelText");
			ScenePremium.Dialog(root);
			Make.Button(Make.Content(popup), "ButtonOK").onClick.Add(new EventDelegate(popup, "OnButtonPressOK"));
			Serialized.Fill(root);
		}
	}
}
