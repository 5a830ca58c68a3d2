/// <summary>
/// Adds a selection to the scroll list. SetSelectedItem stores the item and re-marks each active
/// row by comparing that row's managedObject reference with it; pooled rows are not touched.
/// </summary>
public abstract class SelectableScrollListGenerator<T, TOwner> : ScrollListGenerator where T : class
{
  public TOwner owner;
  protected T selectedItem;

  public void SetSelectedItem(T item)
  {
    this.selectedItem = item;
    foreach (UnityEngine.Transform transform in this.GetItems())
    {
      SelectableListItem<T> component = transform.GetComponent<SelectableListItem<T>>();
      component.SetSelected((object) component.managedObject == (object) this.selectedItem);
    }
  }
}
