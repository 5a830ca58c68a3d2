/*
 * Drives one filter toggle. On enable it caches the UIToggle and shows the stored setting, which
 * is either the loved-it flag or the per-type filter state. Init restyles the on and off icons and
 * labels for a given type.
 */
using System;
using UnityEngine;

public class PisteFilter : MonoBehaviour
{
  public int type;
  public bool isLovedItFilter;
  public UISprite iconOn;
  public UISprite iconOff;
  public UILabel labelNameOn;
  public UILabel labelNameOff;
  private UIToggle toggle;

  public void OnEnable()
  {
    if (this.toggle == null)
      this.toggle = this.GetComponent<UIToggle>();
    this.toggle.value = this.GetValueByType();
  }

  private bool GetValueByType()
  {
    if (this.isLovedItFilter)
    {
      return UserSettings.LovedItFilter;
    }
    return UserSettings.GetFilterEnabled(this.type);
  }

  public void Init(int _type, bool enabled, string name, Color col, string spriteOn, string spriteOff, Color colTextOn, Color colTextOff)
  {
    this.type = _type;
    // Uses the toggle cached in OnEnable, so the object must have been enabled before Init is
    // called.
    this.toggle.Set(enabled);
    this.labelNameOn.text = this.labelNameOff.text = name;
    this.iconOff.color = this.iconOn.color = col;
    this.iconOff.spriteName = spriteOff;
    this.iconOn.spriteName = spriteOn;
    this.labelNameOn.color = colTextOn;
    this.labelNameOff.color = colTextOff;
  }
}
