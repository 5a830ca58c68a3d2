/*
 * Supplies name, type, subtype, share text and email subject, varying by source and target
 * platform.
 */
namespace AssemblyCSharp
{
    public interface IShareableObject
	{		
		string GetShareName();
		string GetShareType();
		string GetShareSubType();
		string GetShareCopy(SharingFromPlatform shareFromPlatform, SharingToPlatform shareToPlatform);
        string GetEmailSubject(SharingFromPlatform shareFromPlatform);
	}
}
