/*
 * Lays out a horizontal row of filter buttons across a 320-unit width. Generate removes earlier
 * buttons, measures the prefab once, and sizes one slot for each colour plus each enabled extra.
 * It then walks currentX from left to right. It adds one button per colour not skipped for the
 * summer activity, a blank slot per skipped colour, an optional freeride-extreme button, and then
 * the existing done-it and loved-it objects when the app info allows them. Each item is scaled so
 * the prefab width matches the slot width.
 */
using AssemblyCSharp;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PisteFiltersGenerator : MonoBehaviour
{
  public bool enableDoneIt = true;
  public bool enableLovedIt = true;
  public GameObject prefab;
  public GameObject filterDoneIt;
  public GameObject filterLovedIt;
  public string singleIconOffName;
  public string dashedIconOffName;
  public string singleIconBgName;
  public string dashedIconBgName;
  public bool includeFreerideExtreme;
  public float paddingX = 10f;
  private Vector2 prefabSize = Vector2.zero;
  private float itemWidth;
  private float currentX;
  private float camWidth = 320f;
  private List<GameObject> filterList = new List<GameObject>();
  private bool filtersGenerated;

  public void Generate(IManagerUIProxy _manager, bool forceGenerate)
  {
    // A repeat call does nothing unless forceGenerate is set. A forced call destroys the earlier
    // buttons first so they don't pile up.
    if (this.filtersGenerated && !forceGenerate)
      return;
    if (this.filterList.Count > 0)
    {
      foreach (UnityEngine.Object go in this.filterList)
        UnityEngine.Object.Destroy(go);
      this.filterList.Clear();
    }
    List<ConfigColor> configColors = _manager.GetConfigColors();
    Debug.Log((object) ("Colors count: " + (object) configColors.Count));
    this.prefabSize = this.GetPrefabSize(this.prefab);
    // The width is split among every colour plus the done, loved and freeride-extreme slots, so skipped colours
    // still take up room. For example, with 5 colours and both extras, 7 items give (320-10)/7-10,
    // about 34.3 each.
    this.itemWidth = this.CalculateItemWidth(configColors.Count + (this.enableDoneIt ? 1 : 0) + (this.enableLovedIt ? 1 : 0) + (this.includeFreerideExtreme ? 1 : 0));
    this.currentX = this.paddingX + this.itemWidth * 0.5f;
    int index = 0;
    using (List<ConfigColor>.Enumerator enumerator = configColors.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        ConfigColor current = enumerator.Current;
        bool skip = false;
        if (CurrentApplicationInfo.IsSummer)
        {
          MapActivity? currentActivity = Terrascope.Instance.CurrentActivity;
          // In summer, colour type 500 is left out while hiking and type 400 while climbing. Any
          // other activity, and winter, keeps every colour.
          skip = currentActivity == MapActivity.Hike && current.type == 500
            || currentActivity == MapActivity.Climb && current.type == 400;
        }
        if (!skip)
        {
          // index only grows for placed buttons, so names stay consecutive, such as Filter0 and
          // Filter1, even when a colour is skipped.
          GameObject gameObject = this.AddFilterButton(this.prefab, index++);
          this.PrepareFilterButton(gameObject, current);
        }
      }
    }
    // Advances currentX by one slot per skipped colour, so the extras always start after
    // configColors.Count slots. For example, with 5 colours and 1 skipped, index is 4 and one
    // blank slot is added.
    this.CreateDummyItems(configColors.Count - index);
    if (this.includeFreerideExtreme)
    {
      // This button reuses the next index and is counted in the width, so the row stays within
      // camWidth.
      GameObject gameObject = this.AddFilterButton(this.prefab, index);
      this.PrepareFilterButton(gameObject, _manager.colorFreerideExtreme);
    }
    if (CurrentApplicationInfo.DynamicInfo.ShowPisteFilterMountain)
    {
      this.filterDoneIt.SetActive(true);
      this.PrepareFilterTransform(this.filterDoneIt.transform);
    }
    if (CurrentApplicationInfo.DynamicInfo.ShowPisteFilterHeart)
    {
      this.filterLovedIt.SetActive(true);
      this.PrepareFilterTransform(this.filterLovedIt.transform);
    }
    this.filtersGenerated = true;
  }

  private void PrepareFilterButton(GameObject go, ConfigColor cc)
  {
    // Dashed colour types get the dashed sprites and others get the single ones. The background
    // sprite goes into Init's on-sprite argument, and the toggle starts from the stored per-type
    // setting.
    bool flag = cc.colorType == ConfigColor.ColorType.Dashed;
    string spriteBG = flag ? this.dashedIconBgName : this.singleIconBgName;
    string spriteOff = flag ? this.dashedIconOffName : this.singleIconOffName;
    go.GetComponent<PisteFilter>().Init(cc.type, UserSettings.GetFilterEnabled(cc.type), cc.GetFilterName(), cc.filterColor, spriteBG, spriteOff, cc.FilterNameColor(true), cc.FilterNameColor(false));
  }

  private void CreateDummyItems(int itemCount)
  {
    // Moves the cursor as if itemCount buttons had been placed, without creating anything.
    this.currentX += (float) itemCount * (this.itemWidth + this.paddingX);
  }

  private void PrepareFilterTransform(Transform t)
  {
    Vector3 localPosition = t.localPosition;
    localPosition.x = this.currentX;
    t.localPosition = localPosition;
    // Scale is slot width over measured prefab width. For example, a 34.3-wide slot and a 50-wide
    // prefab give about 0.69.
    t.localScale = Vector3.one * this.itemWidth / this.prefabSize.x;
    // Each item moves the cursor by one slot plus padding. Since currentX starts half a slot in,
    // items are centred paddingX apart.
    this.currentX += this.itemWidth + this.paddingX;
  }

  private GameObject AddFilterButton(GameObject prefabGO, int index)
  {
    GameObject go = NGUITools.AddChild(this.gameObject, prefabGO);
    go.SetActive(true);
    go.name = "Filter" + index;
    this.filterList.Add(go);
    this.PrepareFilterTransform(go.transform);
    return go;
  }

  private float CalculateItemWidth(int itemCount)
  {
    // Divides the width left after the leading padding among the items, then takes off each item's
    // trailing padding. With 320 and padding 10, 4 items give (310/4)-10 = 67.5.
    return (this.camWidth - this.paddingX) / (float) itemCount - this.paddingX;
  }

  private Vector2 GetPrefabSize(GameObject prefab)
  {
    // Measures a throwaway active copy of the prefab under this object. It then disables the copy
    // at once and destroys it so it never shows in the row.
    GameObject go = NGUITools.AddChild(this.gameObject, prefab);
    go.SetActive(true);
    Vector2 uiSize = PisteFiltersGenerator.GetUISize(go.transform);
    go.SetActive(false);
    UnityEngine.Object.Destroy(go);
    return uiSize;
  }

  private static Vector2 GetUISize(Transform t)
  {
    return (Vector2) NGUIMath.CalculateRelativeWidgetBounds(t).size;
  }
}
