/// <summary>
/// Callers use the list's items, value and onChange as they are.
/// </summary>
public class UIScrollablePopupList : UIPopupList
{
}
