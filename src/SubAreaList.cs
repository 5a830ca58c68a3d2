/*
 * Drives a sub-area dropdown. The popup lists an "all" entry followed by the chosen area's
 * sub-area names and starts on the stored selection. GetSelectedId saves the choice and turns it
 * into an id. After a click that finds the drop-down list object, the background is stretched by
 * that list's tallest sprite and the arrow is flipped, and Update restores both once the list
 * object is gone.
 */
using AssemblyCSharp;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (UISprite))]
public class SubAreaList : MonoBehaviour
{
  public UIPopupList popupList;
  public UISprite downArrow;
  private UISprite spritePopupBg;
  private Transform dropdownList;
  private bool listOpen;
  private int initHeight;
  private Vector3 initArrowRotation = Vector3.zero;

  private void OnEnable()
  {
    this.InitSubAreaList();
    this.spritePopupBg = this.GetComponent<UISprite>();
    this.initHeight = this.spritePopupBg.height;
    this.initArrowRotation = this.downArrow.transform.eulerAngles;
  }

  public void InitSubAreaList()
  {
    List<string> list = new List<string>();
    list.Add(LocalizationUtils.SubareaNameAll);
    using (List<SubArea>.Enumerator enumerator = UIMainController.instance.chosenArea.AreaConfig.SubAreas.GetEnumerator())
    {
      while (enumerator.MoveNext())
        list.Add(enumerator.Current.Name);
    }
    this.popupList.items = list;
    this.popupList.value = UserSettings.SelectedSubArea;
  }

  public string GetSelectedId()
  {
    // Reading the id also stores the selection, so the next InitSubAreaList starts on it.
    UserSettings.SelectedSubArea = this.popupList.value;
    return DataHelper.GetSubAreaId(UIMainController.instance.chosenArea, this.popupList.value);
  }

  private void OnClick()
  {
    this.dropdownList = this.transform.parent.Find("Drop-down List");
    if (!(bool) ((UnityEngine.Object) this.dropdownList))
    {
      Debug.LogError("Cannot get dropdown list object");
    }
    else
    {
      this.listOpen = true;
      int tallestSprite = 0;
      foreach (Transform transform in this.dropdownList)
      {
        if (transform.name == "Sprite")
        {
          UISprite sprite = transform.GetComponent<UISprite>();
          // Keeps the largest height among children named "Sprite". For example, heights 30 and
          // 120 give 120.
          tallestSprite = (int) ((double) sprite.height <= (double) tallestSprite ? (double) tallestSprite : (double) sprite.height);
        }
      }
      // Divides by this sprite's y scale to convert to its local units. For example, initHeight
      // 40, tallest sprite 120 and scale 2 give 100.
      this.spritePopupBg.height = this.initHeight + (int) ((double) tallestSprite / (double) this.spritePopupBg.transform.localScale.y);
      this.downArrow.transform.eulerAngles = new Vector3(this.initArrowRotation.x, this.initArrowRotation.y, this.initArrowRotation.z + 180f);
    }
  }

  private void Update()
  {
    // Restores only while listOpen is set and the drop-down list object has been destroyed, since
    // a destroyed Unity object tests false.
    if (!this.listOpen || (bool) ((UnityEngine.Object) this.dropdownList))
      return;
    this.listOpen = false;
    this.spritePopupBg.height = this.initHeight;
    this.downArrow.transform.eulerAngles = this.initArrowRotation;
  }
}
