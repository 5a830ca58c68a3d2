// Stand-in for NGUI: UIWidgetContainer, the base of controls that hold widgets (buttons, toggles, tables...).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
