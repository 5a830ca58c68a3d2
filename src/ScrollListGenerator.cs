/*
 * Virtualises a vertical NGUI scroll list, so only rows near the visible window exist as active
 * objects. Rows that leave the window are disabled and pooled for reuse. Initialize gives every
 * row the prefab height and sizes a hidden height widget to the total so the scroll view can cover
 * the full list. It then creates enough rows to fill the view. Each Update re-measures rows if
 * varyingHeight is set, computes the scroll offset, and keeps rows in the visible range plus two
 * on each side active. Subclasses override SetData to fill a row for an index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollListGenerator : MonoBehaviour
{
  private const string kItemName = "ListItem";
  /// <summary>
  /// Active rows keyed by list index. unusedDict holds disabled rows keyed by the index they last
  /// showed.
  /// </summary>
  private Dictionary<int, Transform> activeDict = new Dictionary<int, Transform>();
  private Dictionary<int, Transform> unusedDict = new Dictionary<int, Transform>();
  /// <summary>
  /// One entry per list index. Heights start at the prefab height and change only through
  /// re-measuring when varyingHeight is set.
  /// </summary>
  private ScrollListGenerator.ItemHeight[] itemHeights = new ScrollListGenerator.ItemHeight[0];
  public GameObject prefab;
  public bool varyingHeight;
  private UIWidget heightWidget;
  private float currentHeightWidgetHeight;
  private float targetHeightWidgetHeight;
  private UIScrollView scrollView;
  private UIPanel panel;
  private int itemCount;
  private bool refreshHeights;
  private float scrollViewHeight;
  private int lastBeginIndex;
  private int lastEndIndex;
  /// <summary>
  /// Starts at -1 so that the first Update normally fails the unchanged-offset check and runs a
  /// full pass.
  /// </summary>
  private float lastScrollOffset = -1f;

  public virtual void SetData(Transform t, int index)
  {
  }

  /// <summary>
  /// Counts down each row's refreshFrames and re-measures the row when its count reaches zero, if
  /// it is still active. A row filled by UpdateData is therefore measured on the third pass, and a
  /// row pooled by then keeps its old height. Returns true when any row was re-measured, after
  /// moving active rows and recomputing the total height.
  /// </summary>
  private bool UpdateItemHeights()
  {
    bool flag = false;
    if (!this.varyingHeight)
      return false;
    if (this.refreshHeights)
    {
      this.refreshHeights = false;
      for (int index = 0; index < this.itemHeights.Length; ++index)
      {
        // ItemHeight is a class, so decrementing through this local variable changes the array
        // entry itself.
        ScrollListGenerator.ItemHeight itemHeight = this.itemHeights[index];
        if (itemHeight.refreshFrames >= 0)
        {
          // The pass keeps running while any count is at or above zero. A count needs one more
          // pass to drop from 0 to -1 after measuring.
          this.refreshHeights = true;
          --itemHeight.refreshFrames;
          Transform _t;
          if (itemHeight.refreshFrames == 0 && this.activeDict.TryGetValue(index, out _t))
          {
            this.itemHeights[index].height = ScrollListGenerator.GetUIHeight(_t);
            flag = true;
          }
        }
      }
      // A row's position depends on every earlier height, so all active rows are placed again.
      using (Dictionary<int, Transform>.Enumerator enumerator = this.activeDict.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          KeyValuePair<int, Transform> current = enumerator.Current;
          this.SetPosition(current.Value, current.Key);
        }
      }
      this.targetHeightWidgetHeight = 0.0f;
      foreach (ScrollListGenerator.ItemHeight itemHeight in this.itemHeights)
        this.targetHeightWidgetHeight += itemHeight.height;
    }
    // The widget is resized only when the total changed, and its height is truncated to whole
    // units.
    if (!Mathf.Approximately(this.targetHeightWidgetHeight, this.currentHeightWidgetHeight))
    {
      this.currentHeightWidgetHeight = this.targetHeightWidgetHeight;
      this.heightWidget.SetDimensions(2, (int) this.currentHeightWidgetHeight);
    }
    return flag;
  }

  /// <summary>
  /// Sums local y from this object up to the scroll view, then subtracts the clip region's top
  /// edge, which is its centre y plus half the view height. The result is how far the view's top
  /// lies below the list's top, and it grows as the list scrolls. It assumes a y scale of 1 on
  /// every transform in between; debug builds report other scales.
  /// </summary>
  private float CalculateScrollOffset()
  {
    float num = 0.0f;
    Transform obj;
    for (obj = this.transform; obj != null && obj != this.scrollView.transform; obj = obj.parent)
    {
      if (!Mathf.Approximately(1f, obj.localScale.y) && Debug.isDebugBuild)
        Debug.LogError("Calculating offset for scaled objects is not supported", obj);
      num += obj.localPosition.y;
    }
    return num - (this.panel.finalClipRegion.y + this.scrollViewHeight / 2f);
  }

  public virtual void Update()
  {
    bool heightsChanged = this.UpdateItemHeights();
    float y = this.CalculateScrollOffset();
    // Skips the pass when the offset is unchanged and no row was re-measured.
    if (Mathf.Approximately(y, this.lastScrollOffset) && !heightsChanged)
      return;
    this.lastScrollOffset = y;
    int firstVisible = this.itemCount;
    int lastVisible = -1;
    float rowTop = 0.0f;
    for (int index = 0; index < this.itemHeights.Length; ++index)
    {
      float height = this.itemHeights[index].height;
      float rowBottom = rowTop + height;
      // A row counts as visible when its top or bottom falls in [y, y + view height], or when it
      // spans y. For example, with rows 100 high, y = 250 and a 300-high view, rows 2 to 5
      // qualify.
      if ((double) y <= (double) rowTop && (double) rowTop <= (double) y + (double) this.scrollViewHeight || (double) y <= (double) rowBottom && (double) rowBottom <= (double) y + (double) this.scrollViewHeight || (double) rowTop <= (double) y && (double) y <= (double) rowBottom)
      {
        firstVisible = Mathf.Min(firstVisible, index);
        lastVisible = Mathf.Max(lastVisible, index);
      }
      rowTop = rowBottom;
    }
    // Keeps two spare rows on each side. With rows 2 to 5 visible, rows 0 to 7 stay active, and
    // out-of-range bounds are never reached by the loop below.
    int begin = firstVisible - 2;
    int end = lastVisible + 2;
    if (this.lastBeginIndex == begin && this.lastEndIndex == end && !heightsChanged)
      return;
    // Every index is checked. AddItem ignores rows that are already active, and RemoveItem ignores
    // rows that are not active.
    for (int index = 0; index < this.itemCount; ++index)
    {
      if (index >= begin && index <= end)
        this.AddItem(index);
      else
        this.RemoveItem(index);
    }
    this.lastBeginIndex = begin;
    this.lastEndIndex = end;
  }

  /// <summary>
  /// Checks for a UITable on this object and logs only in debug builds. An enabled table is
  /// reported as an error and a disabled one as a warning.
  /// </summary>
  private void Validate()
  {
    UITable component = this.GetComponent<UITable>();
    if (!(component != null))
      return;
    if (component.enabled)
    {
      if (!Debug.isDebugBuild)
        return;
      Debug.LogError("There enabled UITable component next to ScrollListGenerator - this can lead to layout issues, because ScrollListGenerator controlls layout of its own items", this);
    }
    else
    {
      if (!Debug.isDebugBuild)
        return;
      Debug.LogWarning("There is UITable component next to ScrollListGenerator", this);
    }
  }

  /// <summary>
  /// Resets the list to itemCount_ rows. Every height becomes the prefab height, all active rows go
  /// to the pool, and only enough rows to fill the view plus one are created before the scroll view
  /// returns to its start. For example, a 400-high view with 60-high rows creates min(count, 6 + 1)
  /// rows, and Update adds the rest as needed.
  /// </summary>
  public void Initialize(int itemCount_)
  {
    this.Validate();
    this.itemCount = itemCount_;
    if (Debug.isDebugBuild)
      Debug.Log("Initializing ScrollList. Item count: " + this.itemCount);
    this.scrollView = NGUITools.FindInParents<UIScrollView>(this.gameObject);
    this.panel = NGUITools.FindInParents<UIPanel>(this.gameObject);
    if (this.scrollView.transform != this.panel.transform && Debug.isDebugBuild)
      Debug.LogError("Expected to find ScrollView (" + MemoryManager.GetGOPath(this.scrollView.transform) + ") and UIPanel (" + MemoryManager.GetGOPath(this.panel.transform) + ") on same GameObject");
    float prefabHeight = this.GetPrefabHeight(this.prefab);
    this.itemHeights = new ScrollListGenerator.ItemHeight[this.itemCount];
    for (int index = 0; index < this.itemCount; ++index)
    {
      this.itemHeights[index] = new ScrollListGenerator.ItemHeight();
      this.itemHeights[index].height = prefabHeight;
    }
    this.scrollViewHeight = this.panel.GetViewSize().y;
    // Copies the keys first because RemoveItem changes activeDict during the loop.
    foreach (int index in new List<int>((IEnumerable<int>) this.activeDict.Keys))
      this.RemoveItem(index);
    this.GenerateHeightWidget(this.itemCount, prefabHeight);
    this.CreateItems(Mathf.Min(this.itemCount, (int) ((double) this.scrollViewHeight / (double) prefabHeight) + 1));
    this.scrollView.ResetPosition();
  }

  private float GetPrefabHeight(GameObject prefab)
  {
    GameObject go = NGUITools.AddChild(this.gameObject, prefab);
    go.SetActive(true);
    float uiHeight = ScrollListGenerator.GetUIHeight(go.transform);
    go.SetActive(false);
    UnityEngine.Object.Destroy(go);
    return uiHeight;
  }

  private static float GetUIHeight(Transform t)
  {
    return NGUIMath.CalculateRelativeWidgetBounds(t).size.y;
  }

  /// <summary>
  /// Creates the top-left-pivoted spacer widget once and reuses it later. Its width is fixed at 2
  /// and its height is rows times prefab height, so 20 rows of 60 give 1200.
  /// </summary>
  private void GenerateHeightWidget(int listLength, float prefabHeight)
  {
    if (this.heightWidget == null)
    {
      GameObject go = NGUITools.AddChild(this.gameObject);
      go.name = "HeightWidget";
      this.heightWidget = go.AddComponent<UIWidget>();
      this.heightWidget.rawPivot = UIWidget.Pivot.TopLeft;
    }
    this.targetHeightWidgetHeight = this.currentHeightWidgetHeight = (float) listLength * prefabHeight;
    this.heightWidget.SetDimensions(2, (int) this.currentHeightWidgetHeight);
  }

  private void CreateItems(int itemCount)
  {
    for (int index = 0; index < itemCount; ++index)
      this.AddItem(index);
  }

  /// <summary>
  /// Picks a transform for index in this order: a pooled row that last showed the same index, then
  /// any pooled row, then a new copy of the prefab. The row is then activated, moved into
  /// activeDict, and repositioned and refilled through UpdateData.
  /// </summary>
  private void AddItem(int index)
  {
    if (this.activeDict.ContainsKey(index))
    {
      if (!this.activeDict[index].gameObject.activeInHierarchy && Debug.isDebugBuild)
        Debug.LogError("Object is in active list, but disabled!");
    }
    else
    {
      Transform transform;
      int key;
      if (this.unusedDict.ContainsKey(index))
      {
        transform = this.unusedDict[index];
        key = index;
      }
      else
      {
        // -1 means the pool is empty. Pool keys are list indices, so they are never negative.
        key = this.GetAnyValue(this.unusedDict);
        if (key >= 0)
        {
          transform = this.unusedDict[key];
        }
        else
        {
          transform = this.CreateItem(index);
          key = index;
        }
      }
      transform.gameObject.SetActive(true);
      this.activeDict.Add(index, transform);
      if (this.unusedDict.ContainsKey(key))
        this.unusedDict.Remove(key);
      else if (Debug.isDebugBuild)
        Debug.LogWarning("Skipping removal from unusedDict " + key);
      this.UpdateData(index, transform);
    }
  }

  /// <summary>
  /// Renames, positions and fills the row, then schedules its re-measure three refresh passes
  /// later.
  /// </summary>
  private void UpdateData(int index, Transform t)
  {
    t.name = "ListItem" + index;
    this.SetPosition(t, index);
    this.SetData(t, index);
    this.itemHeights[index].refreshFrames = 3;
    this.refreshHeights = true;
  }

  /// <summary>
  /// Refills and schedules re-measuring for every active row without changing which rows exist.
  /// Pooled rows get their data when AddItem reuses them.
  /// </summary>
  public void UpdateData()
  {
    using (Dictionary<int, Transform>.Enumerator enumerator = this.activeDict.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<int, Transform> current = enumerator.Current;
        this.UpdateData(current.Key, current.Value);
      }
    }
  }

  /// <summary>
  /// Moves an active row into the pool under its own index and disables it. If the pool already
  /// holds that index, both dictionaries stay unchanged.
  /// </summary>
  private void RemoveItem(int index)
  {
    if (!this.activeDict.ContainsKey(index))
      return;
    if (this.unusedDict.ContainsKey(index))
    {
      if (!Debug.isDebugBuild)
        return;
      Debug.LogError("Unused item already exist: " + index);
    }
    else
    {
      Transform transform = this.activeDict[index];
      this.activeDict.Remove(index);
      this.unusedDict.Add(index, transform);
      transform.gameObject.SetActive(false);
    }
  }

  private Transform CreateItem(int index)
  {
    GameObject go = NGUITools.AddChild(this.gameObject, this.prefab);
    go.SetActive(true);
    go.name = "ListItem" + index;
    return go.transform;
  }

  /// <summary>
  /// A row's y is minus the sum of all earlier heights, so rows stack downward from 0. With heights
  /// 60, 80 and 60, row 2 sits at -140.
  /// </summary>
  private void SetPosition(Transform tr, int index)
  {
    Vector3 localPosition = tr.localPosition;
    localPosition.y = 0.0f;
    for (int index1 = 0; index1 < index; ++index1)
      localPosition.y -= this.itemHeights[index1].height;
    tr.localPosition = localPosition;
  }

  private int GetAnyValue(Dictionary<int, Transform> dict)
  {
    using (Dictionary<int, Transform>.Enumerator enumerator = dict.GetEnumerator())
    {
      if (enumerator.MoveNext())
        return enumerator.Current.Key;
    }
    return -1;
  }

  /// <summary>
  /// Returns only active rows, which is what selection updates iterate.
  /// </summary>
  protected System.Collections.IEnumerable GetItems()
  {
    return this.activeDict.Values;
  }

  /// <summary>
  /// refreshFrames is -1 when idle. UpdateData sets it to 3 and UpdateItemHeights counts it down.
  /// </summary>
  private class ItemHeight
  {
    public int refreshFrames = -1;
    public float height;
  }
}
