/*
 * Feeds a scrollable piste list. Generate stores the list and sizes the base scroll list. SetData
 * wraps the piste at a row's index in a proxy and marks the row selected when that piste is the
 * same object as selectedItem.
 */
using AssemblyCSharp;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PisteListGenerator : SelectableScrollListGenerator<PisteManagedObject, MenuControllerPistesMenu>
{
  private List<PisteManagedObject> pisteList = new List<PisteManagedObject>();

  public override void SetData(Transform t, int index)
  {
    ListItemControllerPistesMenu component = t.GetComponent<ListItemControllerPistesMenu>();
    PisteManagedObjectProxy _item = new PisteManagedObjectProxy(this.pisteList[index]);
    component.InitItem(this.owner, (IManagedObjectUIProxy) _item, (object) _item.piste == (object) this.selectedItem);
  }

  public void Generate(List<PisteManagedObject> _pisteList)
  {
    this.pisteList = _pisteList;
    this.Initialize(this.pisteList.Count);
  }
}
