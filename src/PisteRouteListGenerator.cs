/*
 * Scroll list whose rows are filled by the manager. SetManager must be called before Generate,
 * because Generate already fills the first rows through SetData, which hands each row, its item
 * and the selection to that manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class PisteRouteListGenerator : SelectableScrollListGenerator<IManagedObjectUIProxy, MenuControllerPistesMenu>
{
  private List<IManagedObjectUIProxy> list;
  private IManagerUIProxy manager;

  public void SetManager(IManagerUIProxy _manager)
  {
    this.manager = _manager;
  }

  public void Generate(List<IManagedObjectUIProxy> _list)
  {
    this.list = _list;
    this.Initialize(this.list.Count);
  }

  public override void SetData(Transform t, int index)
  {
    this.manager.InitListItem(t, this.list[index], this.owner, (IManagedObjectUIProxy) this.selectedItem);
  }
}
