/*
 * Generic list row that reports clicks to its owning list and shows selection through the
 * background's alpha. The toggle variant remembers its state, so a second click deselects the row
 * and reports null.
 */
using UnityEngine;

public class SelectableListItem<T> : MonoBehaviour
{
    public interface SelectableList
    {
        void SelectListItem(T managedObject);
    };

    protected SelectableList owner;
    public T managedObject;
    public UISprite background;

    public virtual void OnClickItem()
    {
        owner.SelectListItem(managedObject);
    }

    public virtual void SetSelected(bool selected)
    {
		Color c = Color.white;
		// Selected rows get alpha 20/255 and others 1/255, on a white base.
		c.a = (selected ? 20 : 1) / 255.0f;
        background.color = c;
    }
}

public abstract class SelectableToggleListItem<T> : SelectableListItem<T> where T: class
{
    bool selected;
    public override void OnClickItem()
    {
        SetSelected(!selected);
        // SetSelected stores the flipped state before the owner is told, so the owner receives the
        // object when switched on and null when switched off.
        owner.SelectListItem(selected ? managedObject : null);
    }

    public override void SetSelected(bool selected_)
    {
        base.SetSelected(selected_);
        this.selected = selected_;
    }
}
