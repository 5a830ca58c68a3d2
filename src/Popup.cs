/*
 * Popup component that shows a title and a message cut down to fit. It destroys its game object
 * when a fade ends with the panel fully transparent.
 */
using UnityEngine;
using System.Text;

public class Popup : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel label;

	private static string TrimMessage(string msg, int maxLineCount, int maxSymbolCount)
	{
		string[] lines = msg.Split('\n');
		StringBuilder result = new StringBuilder();
		for (int l = 0; l < lines.Length; l++)
		{
			if (l > 0)
			{
				result.Append('\n');
			}

			for (int i = 0; i < lines[l].Length && result.Length < maxSymbolCount; i++)
			{
				result.Append(lines[l][i]);
			}

			if (l >= maxLineCount || result.Length >= maxSymbolCount)
			{
				result.Append("\n...");
				break;
			}
		}
		return result.ToString();
	}

	public void Setup(string title, string message)
	{
		Debug.Log("Showing Digitiser message: " + title + "\n\n" + message);
		titleLabel.text = title;
		label.text = TrimMessage(message, 10, 200);
		transform.localScale = Vector3.one;
	}

	public void FinishedTween()
	{
		// The popup is destroyed only when the tween ends fully faded out, so a fade back in keeps
		// it.
		if (GetComponent<UIPanel>().alpha <= 0)
			Destroy(this.gameObject);
	}
}
