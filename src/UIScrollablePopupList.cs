// A popup list for long item lists (checkpoints, feature names); it is used as a plain UIPopupList.
/// <summary>
/// Callers use the list's items, value and onChange as they are.
/// </summary>
public class UIScrollablePopupList : UIPopupList
{
}
