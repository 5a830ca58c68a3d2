/*
 * Clears the placeholder label on every selection change, selected or not.
 */
using UnityEngine;

public class TextInputOnSelectClearPlaceholderLabel : MonoBehaviour {

    public UILabel placeholderTextLabel;

    public void OnSelect(bool isSelected)
    {
        placeholderTextLabel.text = string.Empty;
    }
}
