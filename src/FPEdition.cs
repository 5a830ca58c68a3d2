/*
 * Subscription edition read from Parse, with its Name mapped to EditionType.
 */
using Parse;
using System;
using UnityEngine;

public class FPEdition
{
    public FPEdition()
    {

	}

    public FPEdition(ParseObject parseEdition)
    {
        this.Id = parseEdition.ObjectId;
		
		string tempString;
		if(parseEdition.TryGetValue<string>("Name", out tempString)) {
			this.Name = tempString;
            try
            {
                // An unknown name is logged, and edition stays at its default, Free.
                this.edition = (EditionType)System.Enum.Parse(typeof(EditionType), tempString);
            }
            catch(ArgumentException)
            {
                Debug.LogError(tempString + " is not a member of the EditionType enumeration.");
            }
		}
	}
    
	public static bool IsObsolete(EditionType edition) {
		// Only Monthly and YearlyNew count as current; every other edition, Free included, is
		// obsolete.
		return edition != EditionType.Monthly && edition != EditionType.YearlyNew;
	}

    public string Id { get; set; }
    public string Name { get; set; }
    public EditionType edition { get; set; }

    public enum EditionType {
        Free,
        Piste,
        Freeride,
        Walk,
        Hike,
        Roll,
        Ride,
        Holiday,
        Yearly,
		Monthly,
		YearlyNew
    }
}
