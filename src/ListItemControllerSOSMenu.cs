using UnityEngine;

public class ListItemControllerSOSMenu : MonoBehaviour {
	
	public MenuController	myMenuController;
	public UIScrollView 	myScrollView;
	public UILabel			labelHeader;
	public UILabel 			labelDescription;
	public UILabel 			labelPhoneNr;
	public UILabel			labelButton;
	public UILabel			labelButton2;
	public UIDragScrollView[] uiDragScrollViewItems;
	public UIButton			myButton;
	public UIButton			myButton2;

	public string phoneNrToCall = string.Empty;
	public string phoneNr2ToCall = string.Empty;

	public void InitItem(SOSMenuItemData sosMenuItemData)
	{
		labelHeader.text = sosMenuItemData.labelHeader;
		labelDescription.text = sosMenuItemData.labelDescriction;
		labelPhoneNr.text = sosMenuItemData.labelPhoneNr;
		
		phoneNrToCall = sosMenuItemData.phoneNrToCall;
		phoneNr2ToCall = sosMenuItemData.phoneNrToCall2;
		
		// An empty second number, or the literal "No number available", means a single contact.
		// Both buttons then get the same call text, and the second button's parent is hidden.
		// Otherwise the phone label lists both areas on two lines, e.g. "A - 111\nB - 222".
		if(phoneNr2ToCall == string.Empty || phoneNr2ToCall == "No number available"){
			string labelText = LocalizationUtils.LabelCall+" [b] "+sosMenuItemData.labelCallDescription.ToUpper()+"[/b]";
			labelButton.text = labelText;
			labelButton2.text = labelText;
			myButton2.transform.parent.gameObject.SetActive(false);
		}
		else{
			labelPhoneNr.text = sosMenuItemData.areaName+" - "+labelPhoneNr.text + "\n" + sosMenuItemData.areaName2+" - "+sosMenuItemData.labelPhoneNr2;
			labelButton.text = LocalizationUtils.LabelCall+" [b] "+sosMenuItemData.areaName+" "+sosMenuItemData.labelCallDescription.ToUpper()+"[/b]";
			labelButton2.text = LocalizationUtils.LabelCall+" [b] "+sosMenuItemData.areaName2+" "+sosMenuItemData.labelCallDescription.ToUpper()+"[/b]";
		}

	}

	void Start () {
		
		// With no scroll view assigned, the component is looked up on the grandparent, so the row
		// is expected to sit two levels below its UIScrollView.
		if (myScrollView == false) {
			myScrollView = transform.parent.parent.gameObject.GetComponent(typeof(UIScrollView)) as UIScrollView;
		}
		if (myScrollView) {
			for( int i = 0 ; i < uiDragScrollViewItems.Length; i++)
			{
				uiDragScrollViewItems[i].scrollView = myScrollView;
			}
		}

		// EventDelegate binds handlers by method name, so renaming OnItemClick or OnItem2Click
		// breaks these bindings.
		myButton.onClick.Add( new EventDelegate(this, "OnItemClick") );
		myButton2.onClick.Add( new EventDelegate(this, "OnItem2Click") );
	}

	public void OnItemClick()
	{
		Debug.Log ("OnItemClick(),tel: " + phoneNrToCall);
		if(phoneNrToCall != string.Empty)
		{
			CallNumber(phoneNrToCall);
		}
	}

	public void OnItem2Click()
	{
		Debug.Log ("OnItem2Click(),tel: " + phoneNr2ToCall);
		if(phoneNr2ToCall != string.Empty)
		{
			CallNumber(phoneNr2ToCall);
		}
	}

	static public void CallNumber(string number)
	{
		// Null or empty numbers stop here before a URL is built.
		if(string.IsNullOrEmpty(number)){
			Debug.LogError("Number is empty");
			return;
		}
		Debug.Log("CallNumber: " + number);
		Application.OpenURL("tel://"+number);
	}

}
