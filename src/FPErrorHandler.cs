/*
 * Central error path. Failed Parse tasks are scanned for an invalid session. Reported errors are
 * logged, sent to analytics in production, and shown in a popup.
 */
using System;
using Parse;
using AssemblyCSharp;
using UnityEngine;

public static class FPErrorHandler
{
    public static void HandleException(AggregateException ex)
    {
        foreach(var innerEx in ex.InnerExceptions)
        {
            // Only a ParseException carries a code; other inner exceptions are skipped.
            ParseException parseEx = innerEx as ParseException;
            if (parseEx == null)
                continue;
            switch(parseEx.Code)
            {
                // An invalid session schedules a logout and, if the map scene is open, leaves the
                // map.
                case ParseException.ErrorCode.InvalidSessionToken:
                    UserSettings.LogoutScheduled = true;
                    if(UIMainController.instance.IsInMapScene())
                    {
                        FMMapUIController.instance.ExitMap();
                    }
                    break;
                default:
                    break;
            }
        }
    }
    
    public static void ReportError(FPErrorType errorType, string source, string message)
    {
        ReportErrorInternal(errorType, source, message, null);
    }
    public static void ReportError(FPErrorType errorType, string source, string message, string area)
    {
        ReportErrorInternal(errorType, source, message, area);
    }
    public static void ReportError(DataDownloader.Result errorType, string source, string area)
    {
        string message = DataDownloader.ErrorToString(errorType);

        // Download results other than connection and disk-full errors map to the default error
        // type; the message text always comes from DataDownloader.
        FPErrorType fpError = FPErrorType.DalvolixError;

        switch (errorType)
        {
        case DataDownloader.Result.ErrorConnection:
            fpError = FPErrorType.NoInternetConnection;
            break;
        case DataDownloader.Result.ErrorDiskFull:
            fpError = FPErrorType.DiskFull;
            break;
        default:
            break;
        }

        ReportErrorInternal(fpError, source, message, area);
    }
    
    private static void ReportErrorInternal(FPErrorType errorType, string source, string message, string area)
    {
        mixpanel.Value errorValue = new mixpanel.Value();
        errorValue["ErrorType"] = errorType.ToString();
        errorValue["Source"] = source;
        errorValue["Message"] = message;
        // A null area is reported as "None".
        errorValue["Area"] = area == null ? "None" : area;
        
        string displayMessage = errorValue.toStyledString();
        
        Debug.LogError(displayMessage);
        
        if(CurrentApplicationInfo.IsProduction())
        {
            // In production the technical details are dropped from the popup; elsewhere they are
            // appended after a Details header.
            displayMessage = string.Empty;
            MonoBehaviourSingleton<AnalyticsController>.Instance.LogEvent("Error", errorValue);
        }
        else
        {
            displayMessage = "\n\nDetails:\n" + displayMessage;
        }

        // DontShowError is still logged and, in production, sent to analytics; only the popup is
        // skipped.
        if (errorType != FPErrorType.DontShowError) {
            MenuControllerCenterPopup.instance.ShowWithText (LocalizationUtils.ErrorMessageTitle, LocalizationUtils.ErrorMessageText (errorType) + displayMessage);
        }
    }
}
