// Stand-in for NGUI: UIPopupList, a choice among strings; a change of value runs onChange with UIPopupList.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	/// <summary>The list whose onChange list is running.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	/// <summary>Shows the chosen item.</summary>
	public UILabel textLabel;
	public bool isLocalized = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;
	[System.NonSerialized] protected bool mIsOpen;

	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	/// <summary>The data of the chosen item, or null.</summary>
	public object data
	{
		get
		{
			int index = items.IndexOf(mSelectedItem);
			return index > -1 && index < itemData.Count ? itemData[index] : null;
		}
	}

	public bool isOpen { get { return mIsOpen; } }

	public bool isValid { get { return items != null && items.Count > 0; } }

	protected void Set(string value, bool notify)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		if (textLabel != null) textLabel.text = value == null ? "" : (isLocalized ? Localization.Get(value) : value);
		if (notify && current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}

	public void AddItem(string text)
	{
		items.Add(text);
		itemData.Add(null);
	}

	public void AddItem(string text, object data)
	{
		items.Add(text);
		while (itemData.Count < items.Count - 1) itemData.Add(null);
		itemData.Add(data);
	}

	public void RemoveItem(string text)
	{
		int index = items.IndexOf(text);
		if (index < 0) return;
		items.RemoveAt(index);
		if (index < itemData.Count) itemData.RemoveAt(index);
	}

	/// <summary>Opens the list; the stand-in has no list to show, so it only records it.</summary>
	public void Show() { mIsOpen = isValid && enabled; }

	public void CloseSelf() { mIsOpen = false; }

	protected virtual void OnClick()
	{
		if (mIsOpen) CloseSelf();
		else Show();
	}

	protected virtual void Start()
	{
		if (textLabel != null && mSelectedItem != null) textLabel.text = isLocalized ? Localization.Get(mSelectedItem) : mSelectedItem;
	}
}
