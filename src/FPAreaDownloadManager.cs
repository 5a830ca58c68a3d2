/*
 * Records on the Parse backend that a user downloaded an area. It runs as a coroutine on the
 * caller's MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using AssemblyCSharp;

public class FPAreaDownloadManager
{

    public FPAreaDownloadManager()
    {
    }

    /// <summary>
    /// Send download info to parse
    /// </summary>
    public static IEnumerator SendAreaDownloadToParse(MonoBehaviour parent, FPUser user, FPArea area, bool streaming)
    {
		ParseObject userAreaDownload = new ParseObject("UserAreaDownload");
		
		//User
		ParseUser parseUser = new ParseUser();
		// User and area are attached as pointer objects that carry only their ObjectId, so no
		// other field of either is sent.
		parseUser.ObjectId = user.Id;
		userAreaDownload["User"] = parseUser;
		
		//Area
		ParseObject parseArea = new ParseObject("Area");
		parseArea.ObjectId = area.Id;
		userAreaDownload["Area"] = parseArea;
		userAreaDownload["Premium"] = true;

        userAreaDownload["Streaming"] = streaming;
		
        ParseObject[] parseObject = new ParseObject[] { userAreaDownload };

        CoroutineResult<bool> success = new CoroutineResult<bool> ();
        // The parent runs ExecuteTask, which writes the outcome into success. A failure is only
        // logged; it is neither retried nor thrown.
        yield return parent.StartCoroutine(ParseUtils.ExecuteTask(() => ParseObject.SaveAllAsync(parseObject), "FPAreaDownloadManager.SendAreaDownloadToParse", success));

        if (!success.val)
        {
            Debug.LogError("Failed to save AreaDownload for area: " + area.Name);
		}
    }
}
