/*
 * On click, sets the target object's active state to switchToState.
 */
using UnityEngine;

public class SetGOActive : MonoBehaviour
{
  public GameObject go;
  public bool switchToState;

  public void OnClick()
  {
    this.go.SetActive(this.switchToState);
  }
}
