/*
 * Returns clipboard text through the native _getClipboard call on the iPhone player, and the fixed
 * string "123" on every other platform.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class Clipboard {
    [DllImport("__Internal", EntryPoint="_getClipboard")]
    private static extern string _getClipboard();

    public static string GetClipboard() {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
            return _getClipboard();
        }
        else {
            return "123";
        }
    }
}
