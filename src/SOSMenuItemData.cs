/// <summary>
/// Plain container of text for one SOS menu entry: a header, a description, up to two phone numbers
/// with display labels, a call description and two area names.
/// </summary>
public class SOSMenuItemData 
{
	public string labelHeader = string.Empty;
	public string labelDescriction = string.Empty;
	public string labelPhoneNr = string.Empty;
	public string labelCallDescription = string.Empty;
	public string phoneNrToCall = string.Empty;
    public string labelPhoneNr2 = string.Empty;
    public string phoneNrToCall2 = string.Empty;
    
    public string areaName = string.Empty;
    public string areaName2 = string.Empty;
}
