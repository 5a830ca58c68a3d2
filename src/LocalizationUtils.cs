/*
 * Turns translation keys into display text by passing them to Localization.Get, plus a few helpers
 * that read or set the active language. Every property and method does a fresh lookup on each call
 * and caches nothing, so once SetLanguage changes Localization.language, the next read returns
 * text in the new language. Some keys are built at runtime: a season prefix, or the ToString text
 * of a value appended to a fixed prefix. Other texts come from string.Format, which fills the
 * translated template's placeholders with unit labels from UnitConverter, the app name, sizes or
 * counts. The strings and numbers passed in are the only outside input.
 */
using System;
using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Holds only static members, and none of them keeps any state of its own, so how these calls are
/// ordered matters only through the current value of Localization.language.
/// </summary>
public class LocalizationUtils
{
    /// <summary>
    /// These three values are compared exactly, and case-sensitively, against Localization.language
    /// and returned by GetEnglishDialect. They must match the language names the localization data
    /// uses, or IsEnglish and IsFrench will report false.
    /// </summary>
    public const string kLanguageEnglishUK = "English";
    public const string kLanguageEnglishUS = "English(US)";
    public const string kLanguageFrench = "French";

    /// <summary>
    /// Gives the string form of the current season, used as a key prefix so that each season can
    /// have its own translation. For example, if CurrentSeason prints as X, the key
    /// "TrackDetailsHorizontalTitle" is looked up as "XTrackDetailsHorizontalTitle". It is read
    /// again on every use, so a season change takes effect at once.
    /// </summary>
    private static string Season { get { return CurrentApplicationInfo.DynamicInfo.CurrentSeason.ToString(); } }

    /// <summary>
    /// Is true for both English variants, UK and US, so callers that only care about English in
    /// general need not tell the dialects apart.
    /// </summary>
    public static bool IsEnglish { get { return Localization.language == kLanguageEnglishUK || Localization.language == kLanguageEnglishUS; } }

    /// <summary>
    /// Is true only for an exact match with the French constant.
    /// </summary>
    public static bool IsFrench { get { return Localization.language == kLanguageFrench; } }

    /// <summary>
    /// Picks which English language name to use from the device's country code, without looking at
    /// the current language setting.
    /// </summary>
    public static string GetEnglishDialect()
    {
        // Whatever UnitConverter reports is compared as a plain string. A null or empty code
        // matches none of the three codes below, so it falls through to the UK dialect.
        var countryCode = UnitConverter.GetCountryCode();

        // Exactly three two-letter codes select the US dialect. The comparison is case-sensitive,
        // so a lower-case "us" would not match.
        var isUS = countryCode == "US" || countryCode == "LR" || countryCode == "MM";

        // Any code other than the three listed, including null, gives the UK English name.
        return isUS ? kLanguageEnglishUS : kLanguageEnglishUK;
    }

    /// <summary>
    /// Changes the active language and stores the same value in the user settings. Nothing here
    /// checks that the name is one the localization data knows.
    /// </summary>
    public static void SetLanguage(string language)
    {
        // Localization.language is set first, so texts read straight after this call already use
        // the new language.
        Localization.language = language;
        UserSettings.Language = language;
    }

    #region Summer

    /// <summary>
    /// Fills the {0} placeholder of the season-specific template with the label for the metre/foot
    /// unit pair that UnitConverter chooses. A template with no placeholder simply ignores that
    /// label.
    /// </summary>
    public static string TrackDetailsVerticalTitle { get { return string.Format(Localization.Get(Season + "TrackDetailsVerticalTitle"), UnitConverter.UnitsToString(UnitConverter.LengthUnits.m_ft, false)); } }
    public static string TrackDetailsHorizontalTitle { get { return Localization.Get(Season + "TrackDetailsHorizontalTitle"); } }
    /// <summary>
    /// Works the same way as the vertical title: the season-prefixed key, with the metre/foot unit
    /// label put in place of {0}.
    /// </summary>
    public static string TrackDetailsAltitudeTitle { get { return string.Format(Localization.Get(Season + "TrackDetailsAltitudeTitle"), UnitConverter.UnitsToString(UnitConverter.LengthUnits.m_ft, false)); } }
    /// <summary>
    /// Uses the per-hour speed unit pair and calls UnitsToString without the false argument that
    /// the length titles pass.
    /// </summary>
    public static string TrackDetailsSpeedTitle { get { return string.Format(Localization.Get(Season + "TrackDetailsSpeedTitle"), UnitConverter.UnitsToString(UnitConverter.SpeedUnits.km_mi_perHour)); } }
    /// <summary>
    /// Formats with the kilometre/mile unit pair, while the other slope-related text uses the
    /// vertical pair. The placeholder receives the km_mi label.
    /// </summary>
    public static string TrackDetailsSlopeTitle { get { return string.Format(Localization.Get(Season + "TrackDetailsSlopeTitle"), UnitConverter.UnitsToString(UnitConverter.LengthUnits.km_mi, false)); } }
    public static string TrackDetailsVerticalUp { get { return Localization.Get(Season + "TrackDetailsVerticalUp"); } }
    public static string TrackDetailsVerticalTotal { get { return Localization.Get(Season + "TrackDetailsVerticalTotal"); } }
    public static string TrackDetailsSpeedSubtitle { get { return Localization.Get(Season + "TrackDetailsSpeedSubtitle"); } }
    /// <summary>
    /// Unlike the TrackDetails titles above, both axis labels use keys with no season prefix, so
    /// they are the same in every season.
    /// </summary>
    public static string TrackProfileAxisAltitude { get { return string.Format(Localization.Get("TrackProfileAxisAltitude"), UnitConverter.UnitsToString(UnitConverter.LengthUnits.m_ft, false)); } }
    public static string TrackProfileAxisDistance { get { return string.Format(Localization.Get("TrackProfileAxisDistance"), UnitConverter.UnitsToString(UnitConverter.LengthUnits.km_mi, false)); } }
    /// <summary>
    /// The property name does not match its key: the text comes from the
    /// "MainMenuAvalancheBulletinTitle" key.
    /// </summary>
    public static string AvalancheBulletinTitle { get { return Localization.Get("MainMenuAvalancheBulletinTitle"); } }
    public static string LabelLiftStatus { get { return Localization.Get("LabelLiftStatus"); } }
    public static string LabelInfo { get { return Localization.Get("LabelInfo"); } }
    public static string LabelWebcams { get { return Localization.Get("LabelWebcams"); } }
    public static string LabelWeather { get { return Localization.Get("LabelWeather"); } }
    public static string LabelRecording { get { return Localization.Get("LabelRecording"); } }
    public static string LabelRecordingPaused { get { return Localization.Get("LabelRecordingPaused"); } }
    public static string LabelRecordingNow { get { return Localization.Get("LabelRecordingNow"); } }
    public static string LabelRecordingEnable { get { return Localization.Get("LabelRecordingEnable"); } }
    public static string LabelRecordingName { get { return Localization.Get("LabelRecordingName"); } }
    /// <summary>
    /// Puts the numeric track id in place of {0} using the current culture's default number format.
    /// For example, an id of 42 fills the template with "42".
    /// </summary>
    public static string LabelRecordingMyTrack(long id) { return string.Format(Localization.Get("LabelRecordingMyTrack"), id); }
    public static string LabelRescuePatrol { get { return Localization.Get("LabelRescuePatrol"); } }
    public static string LabelPistePatrol { get { return Localization.Get("LabelPistePatrol"); } }
    /// <summary>
    /// Inserts the altitude string unchanged. The caller must already have formatted it with its
    /// units.
    /// </summary>
    public static string LabelAltitudeAbbr(string altitude) { return string.Format(Localization.Get("LabelAltitudeAbbr"), altitude); }
    /// <summary>
    /// Each of the four time abbreviations fills {0} with the integer as given. No conversion
    /// between days, hours, minutes and seconds happens here.
    /// </summary>
    public static string LabelDaysAbbr(int value) { return string.Format(Localization.Get("LabelDaysAbbr"), value); }
    public static string LabelHoursAbbr(int value) { return string.Format(Localization.Get("LabelHoursAbbr"), value); }
    public static string LabelMinutesAbbr(int value) { return string.Format(Localization.Get("LabelMinutesAbbr"), value); }
    public static string LabelSecondsAbbr(int value) { return string.Format(Localization.Get("LabelSecondsAbbr"), value); }
    public static string LabelAgo { get { return Localization.Get("LabelAgo"); } }
    public static string LabelMapLabel { get { return Localization.Get("LabelMapLabel"); } }
    public static string LabelOutsideMap { get { return Localization.Get("LabelOutsideMap"); } }

    #endregion Summer

    public static string LabelPerson { get { return Localization.Get("LabelPerson"); } }
    public static string LabelPeople { get { return Localization.Get("LabelPeople"); } }
    public static string LabelNotKnown { get { return Localization.Get("LabelNotKnown"); } }
    public static string LabelLifts { get { return Localization.Get("LabelLifts"); } }
    public static string LabelStart { get { return Localization.Get("LabelStart"); } }
    public static string LabelFinish { get { return Localization.Get("LabelFinish"); } }
    public static string LabelMaxGradient { get { return Localization.Get("LabelMaxGradient"); } }
    public static string LabelAvgGradient { get { return Localization.Get("LabelAvgGradient"); } }
    public static string LabelCall { get { return Localization.Get("LabelCall"); } }
    public static string LabelCapacity { get { return Localization.Get("LabelCapacity"); } }
    public static string LabelWebsite { get { return Localization.Get("LabelWebsite"); } }
    /// <summary>
    /// Two of the "Label" properties in this block read keys with a "Menu" prefix: this one and
    /// LabelPistesItemGrooming. Renaming either key in the data means changing this code too.
    /// </summary>
    public static string LabelLiftsItemUplift { get { return Localization.Get("MenuLiftsItemUplift"); } }
    public static string LabelPistesItemOpen { get { return Localization.Get("LabelPistesItemOpen"); } }
    public static string LabelPistesItemGrooming { get { return Localization.Get("MenuPistesItemGrooming"); } }
    public static string LabelGrade { get { return Localization.Get("LabelGrade"); } }
    public static string LabelExposure { get { return Localization.Get("LabelExposure"); } }
    public static string LabelGlacier { get { return Localization.Get("LabelGlacier"); } }
    public static string LabelWalk { get { return Localization.Get("LabelWalk"); } }
    public static string LabelRisks { get { return Localization.Get("LabelRisks"); } }
    public static string LabelEquipment { get { return Localization.Get("LabelEquipment"); } }
    public static string LabelTime { get { return Localization.Get("LabelTime"); } }
    public static string LabelRouteFind { get { return Localization.Get("LabelRouteFind"); } }
    public static string LabelGrooming { get { return Localization.Get("LabelGrooming"); } }
    public static string LabelSnowMaking { get { return Localization.Get("LabelSnowMaking"); } }
    public static string LabelNumber { get { return Localization.Get("LabelNumber"); } }
    public static string LabelTerrain { get { return Localization.Get("LabelTerrain"); } }
    public static string LabelTrackCharacter { get { return Localization.Get("LabelTrackCharacter"); } }
    public static string LabelAltitude { get { return Localization.Get("LabelAltitude"); } }
    public static string LabelAspect { get { return Localization.Get("LabelAspect"); } }
    public static string LabelNearestTown { get { return Localization.Get("LabelNearestTown"); } }
    public static string LabelPublicTransport { get { return Localization.Get("LabelPublicTransport"); } }
    public static string LabelSeasonalVariation { get { return Localization.Get("LabelSeasonalVariation"); } }
    public static string LabelAccess { get { return Localization.Get("LabelAccess"); } }
    public static string LabelSeason { get { return Localization.Get("LabelSeason"); } }
    public static string LabelDescription { get { return Localization.Get("LabelDescription"); } }
    public static string LabelDirections { get { return Localization.Get("LabelDirections"); } }

    /// <summary>
    /// Each Prop method puts its single argument into the {0} slot of its own template. The
    /// argument is a pre-formatted string, so any units or rounding must be applied before the
    /// call.
    /// </summary>
    public static string PropName(string name) { return string.Format(Localization.Get("PropName"), name); }
    public static string PropLength(string length) { return string.Format(Localization.Get("PropLength"), length); }
    public static string PropVertical(string vertical) { return string.Format(Localization.Get("PropVertical"), vertical); }
    public static string PropCapacity(string capacity) { return string.Format(Localization.Get("PropCapacity"), capacity); }
    public static string PropUplift(string uplift) { return string.Format(Localization.Get("PropUplift"), uplift); }
    /// <summary>
    /// With a null value, string.Format puts an empty string in the placeholder, so a missing
    /// number shows as blank text rather than causing an error.
    /// </summary>
    public static string PropNumber(int? value) { return string.Format(Localization.Get("PropNumber"), value); }
    public static string PropAccess(string value) { return string.Format(Localization.Get("PropAccess"), value); }
    public static string PropMaxGradient(string value) { return string.Format(Localization.Get("PropMaxGradient"), value); }
    public static string PropAvgGradient(string value) { return string.Format(Localization.Get("PropAvgGradient"), value); }
    public static string PropStartLocation(string value) { return string.Format(Localization.Get("PropStartLocation"), value); }
    public static string PropEndLocation(string value) { return string.Format(Localization.Get("PropEndLocation"), value); }
    public static string PropStartAltitudeUnit(string value) { return string.Format(Localization.Get("PropStartAltitudeUnit"), value); }
    public static string PropEndAltitudeUnit(string value) { return string.Format(Localization.Get("PropEndAltitudeUnit"), value); }
    public static string PropStartAltitude(string value) { return string.Format(Localization.Get("PropStartAltitude"), value); }
    public static string PropEndAltitude(string value) { return string.Format(Localization.Get("PropEndAltitude"), value); }
    public static string PropFreerideCompoundGrade(string value) { return string.Format(Localization.Get("PropFreerideCompoundGrade"), value); }
    public static string PropType(string value) { return string.Format(Localization.Get("PropType"), value); }
    public static string PropPrice(string value) { return string.Format(Localization.Get("PropPrice"), value); }
    public static string PropLocation(string value) { return string.Format(Localization.Get("PropLocation"), value); }

    /// <summary>
    /// The saved and was-saved messages both take the track name as their only format argument.
    /// They differ only in the template they use.
    /// </summary>
    public static string MessageTrackSaved(string trackName) { return string.Format(Localization.Get("MessageTrackSaved"), trackName); }
    public static string MessageTrackWasSaved(string trackName) { return string.Format(Localization.Get("MessageTrackWasSaved"), trackName); }
    public static string MessageLocationNotTracked { get { return Localization.Get("MessageLocationNotTracked"); } }
    public static string MessageStoppingGPS { get { return Localization.Get("MessageStoppingGPS"); } }
    public static string MessageNeedMapReload { get { return Localization.Get("MessageNeedMapReload"); } }
    public static string MessageRescuePatrol { get { return Localization.Get("MessageRescuePatrol"); } }
    public static string MessageMountainRescue { get { return Localization.Get("MessageMountainRescue"); } }
    public static string MessageNotAvailable { get { return Localization.Get("MessageNotAvailable"); } }
    public static string MessageCheckUpdates { get { return Localization.Get("MessageCheckUpdates"); } }
    public static string MessageSubscriptionNotice { get { return Localization.Get("MessageSubscriptionNotice"); } }
    public static string MessageSubscriptionExpireSoon { get { return Localization.Get("MessageSubscriptionExpireSoon"); } }
    public static string MessageSubscriptionExpiredTitle { get { return Localization.Get("MessageSubscriptionExpiredTitle"); } }
    public static string MessageSubscriptionExpired { get { return Localization.Get("MessageSubscriptionExpired"); } }
    public static string MessageRecordingBeta { get { return Localization.Get("MessageRecordingBeta"); } }
    public static string MessageUnreliableArea { get { return Localization.Get("MessageUnreliableArea"); } }
    public static string MessageOutsideArea { get { return Localization.Get("MessageOutsideArea"); } }
    public static string MessageLiveStatusCouldntBeUpdated { get { return Localization.Get("MessageLiveStatusCouldntBeUpdated"); } }
    public static string MessageLiveStatusLoadingData { get { return Localization.Get("MessageLiveStatusLoadingData"); } }
    /// <summary>
    /// The area name fills {0} of the streaming-updates template.
    /// </summary>
    public static string MessageStreamingNewUpdates(string areaName) { return string.Format(Localization.Get("MessageStreamingNewUpdates"), areaName); }
    public static string MessageStreamingNewUpdatesTitle { get { return Localization.Get("MessageStreamingNewUpdatesTitle"); } }
    /// <summary>
    /// These two button texts read the shared "ButtonLabelUpdateNow" and "ButtonLabelUpdateLater"
    /// keys instead of keys with a Message prefix.
    /// </summary>
    public static string MessageStreamingNewUpdatesUpdateNow { get { return Localization.Get("ButtonLabelUpdateNow"); } }
    public static string MessageStreamingNewUpdatesUpdateLater { get { return Localization.Get("ButtonLabelUpdateLater"); } }

    public static string MenuKeyAltitudeIntervals { get { return Localization.Get("MenuKeyAltitudeIntervals"); } }
    /// <summary>
    /// Reads the "ButtonLabelDone" key, so this text is the same as any other use of that key.
    /// </summary>
    public static string ButtonDone { get { return Localization.Get("ButtonLabelDone"); } }

    /// <summary>
    /// Each of these display-text methods builds its key from a fixed prefix plus value.ToString().
    /// For example, a value that prints as Blue looks up "PisteTypeTextBlue". Renaming a member of
    /// the type changes the key, so the translation data has to be updated to match.
    /// </summary>
    public static string PisteTypeDisplayText(PisteType type) { return Localization.Get("PisteTypeText" + type); }
    public static string MapLabelTypeDisplayText(MapLabelType type) { return Localization.Get("MapLabelText" + type); }
    public static string SkiDifficultyDisplayText(SkiDifficulty type) { return Localization.Get("SkiDifficultyText" + type); }
    public static string SkiSeriousnessDisplayText(SkiSeriousness type) { return Localization.Get("SkiSeriousnessText" + type); }
    public static string RouteFindingDisplayText(RouteFinding type) { return Localization.Get("RouteFindingText" + type); }
    public static string LiftTypeDisplayText(LiftType type) { return Localization.Get("LiftTypeText" + type); }
    /// <summary>
    /// Both the method name and the key prefix are spelled "GroomingTatus", so the data entries
    /// must use that exact spelling.
    /// </summary>
    public static string GroomingTatusDisplayText(LiveStatusUtils.GroomingStatus type) { return Localization.Get("GroomingTatusText" + type); }
    public static string ServiceTypeDisplayText(ServiceType type) { return Localization.Get("ServiceTypeText" + type); }
    public static string ZoneTypeDisplayText(ZoneType type) { return Localization.Get("ZoneTypeText" + type); }

    /// <summary>
    /// The same piste type value maps to two key families, EU and US. Which one is used is up to
    /// the caller; nothing here consults GetEnglishDialect or the country code.
    /// </summary>
    public static string FilterNameEU(PisteType type) { return Localization.Get("PisteFilterEU" + type); }
    public static string FilterNameUS(PisteType type) { return Localization.Get("PisteFilterUS" + type); }
    /// <summary>
    /// Uses the "RouteFilter" prefix with the route grade's ToString text.
    /// </summary>
    public static string FilterName(RouteGrade type) { return Localization.Get("RouteFilter" + type); }
    /// <summary>
    /// Chooses the title of the route list page from the season flag and an optional activity.
    /// </summary>
    public static string RouteListPageName(bool isSummer, MapActivity? activity)
    {
        // Only summer with an activity set gives an activity-specific key, built from the
        // nullable's underlying value. For example, isSummer true with an activity printing as
        // Hike gives "MainMenuRouteTitleHike". isSummer false, or a null activity, both give
        // "MainMenuRouteTitleSki".
        return isSummer && activity.HasValue ? Localization.Get("MainMenuRouteTitle" + activity) : Localization.Get("MainMenuRouteTitleSki");
    }

    /// <summary>
    /// Builds a contributor line from the content's contributor list. The content argument itself
    /// must not be null, because its Contributors property is read directly.
    /// </summary>
    public static string ContributorsLine(DalvolixContent content)
    {
        // Chooses the plural key only when there are two or more contributors. A null list, an
        // empty list or a single entry all use "LabelContributor". For example, a count of 3 gives
        // "LabelContributors".
        var txt = "LabelContributor" + (content.Contributors != null && content.Contributors.Count > 1 ? "s" : string.Empty);
        // The translated label, the contributor list (which may be null) and true are all passed
        // to DataHelper.GetUsersListing, which produces the final text.
        return DataHelper.GetUsersListing(Localization.Get(txt), content.Contributors, true);
    }

    /// <summary>
    /// Puts the translated "AppName" string into {0} of the reset-password template. That makes two
    /// lookups per read.
    /// </summary>
    public static string ResetPasswordText { get { return string.Format(Localization.Get("ResetPasswordText"), Localization.Get("AppName")); } }

    /// <summary>
    /// Forms the key from "DownloadMessage_" followed by the status value's ToString text. For
    /// example, a status printing as Ready gives "DownloadMessage_Ready".
    /// </summary>
    public static string DownloadUpdateMessage(ModelDataManager.DownloadStatus status) { return Localization.Get("DownloadMessage_" + status); }
    public static string DownloadMessageStreaming { get { return Localization.Get("DownloadMessage_Streaming"); } }
    public static string DownloadMessageStreamingFirstTimeOnly { get { return Localization.Get("DownloadMessage_StreamingFirstTimeOnly"); } }
    public static string DownloadButtonNow { get { return Localization.Get("DownloadButtonNow"); } }
    public static string DownloadButtonContinue { get { return Localization.Get("DownloadButtonContinue"); } }
    public static string DownloadButtonLater { get { return Localization.Get("DownloadButtonLater"); } }
    public static string DownloadButtonOpen { get { return Localization.Get("DownloadButtonOpen"); } }
    /// <summary>
    /// The keys in this group carry an "AreaDownload-" prefix with a hyphen, unlike the
    /// underscore-separated DownloadMessage keys above.
    /// </summary>
    public static string DownloadPremiumExpired { get { return Localization.Get("AreaDownload-PremiumExpired"); } }
    public static string DownloadKeedPremiumTitle { get { return Localization.Get("AreaDownload-KeedPremiumTitle"); } }
    public static string DownloadKeedPremiumMessage { get { return Localization.Get("AreaDownload-KeedPremiumMessage"); } }
    public static string DownloadKeedPremiumNoThanks { get { return Localization.Get("AreaDownload-KeedPremiumNoThanks"); } }
    public static string AreaDownloadKeedPremiumExtend { get { return Localization.Get("AreaDownload-KeedPremiumExtend"); } }
    public static string DownloadSwitchToStreamingTitle { get { return Localization.Get("AreaDownload-SwitchToStreamingTitle"); } }
    public static string DownloadSwitchToStreamingMessage { get { return Localization.Get("AreaDownload-SwitchToStreamingMessage"); } }
    public static string DownloadSwitchToStreamingCancel { get { return Localization.Get("AreaDownload-SwitchToStreamingCancel"); } }
    public static string DownloadSwitchToStreamingOk { get { return Localization.Get("AreaDownload-SwitchToStreamingOk"); } }

    /// <summary>
    /// Both area-deletion texts put the area name into {0} of templates whose keys have an
    /// "AreaSelection-" prefix.
    /// </summary>
    public static string DeleteAreaMessage(string area) { return string.Format(Localization.Get("AreaSelection-DeleteAreaMessage"), area); }
    public static string DeleteAreaTitle(string area) { return string.Format(Localization.Get("AreaSelection-DeleteAreaTitle"), area); }

    /// <summary>
    /// Before the size reaches the template it is converted to a short megabyte string by
    /// DisplayDownloadSize, so the template receives text, not a number.
    /// </summary>
    public static string DownloadSizeWarning(long size) { return string.Format(Localization.Get("AreaDownload-DownloadSizeWarning"), DisplayDownloadSize(size)); }
    public static string DownloadSizeMessage(long size) { return string.Format(Localization.Get("AreaDownload-DownloadSizeMessage"), DisplayDownloadSize(size)); }
    /// <summary>
    /// Takes progress as a fraction and multiplies it by 100, then formats it with one decimal
    /// place. For example, 0.4567 becomes 45.67, shown as "45.7". The value is not clamped, so 1.2
    /// shows as "120.0". Only the label is translated; the surrounding pattern is fixed in code.
    /// </summary>
    public static string DownloadProgress(float progress) { return string.Format("({0}: {1}%", Localization.Get("AreaDownload-Progress"), (progress * 100).ToString("0.0")); }

    #region Error messages

    /// <summary>
    /// Gives the status text used when no open/closed state is known, in contrast to Status below,
    /// which needs a definite flag.
    /// </summary>
    public static string StatusNotAvailable { get { return Localization.Get("StatusNotAvailable"); } }
    /// <summary>
    /// A true flag reads "StatusOpen" and false reads "StatusClosed". There is no third state.
    /// </summary>
    public static string Status(bool open) { return Localization.Get(open ? "StatusOpen" : "StatusClosed"); }
    /// <summary>
    /// Shows the minute count unchanged in {0}. Zero and negative counts are not treated specially.
    /// </summary>
    public static string OpeningInNMinutes(int remainingMinutes) { return string.Format(Localization.Get("OpeningInNMinutes"), remainingMinutes); }
    public static string LengthOfPiste(string length) { return string.Format(Localization.Get("LengthOfPiste"), length); }

    public static string PopupPisteType { get { return Localization.Get("PopupPisteType"); } }
    public static string PopupLiftType { get { return Localization.Get("PopupLiftType"); } }
    public static string SubareaNameAll { get { return Localization.Get("SubareaAll"); } }

    /// <summary>
    /// The loading messages are plain lookups with no arguments, so any progress details must be
    /// added by the caller.
    /// </summary>
    public static string LoadingMessageMakingMountains { get { return Localization.Get("LoadingMessageMakingMountains"); } }
    public static string LoadingMessageUnloadingMap { get { return Localization.Get("LoadingMessageUnloadingMap"); } }
    public static string LoadingMessageStartingUpTitle { get { return Localization.Get("LoadingMessageStartingUpTitle"); } }
    public static string LoadingMessageStartingUpText { get { return Localization.Get("LoadingMessageStartingUpText"); } }
    public static string LoadingMessageLoading { get { return Localization.Get("LoadingMessageLoading"); } }
    public static string LoadingMessageAreaListTitle { get { return Localization.Get("LoadingMessageAreaListTitle"); } }
    public static string LoadingMessageAreaListText { get { return Localization.Get("LoadingMessageAreaListText"); } }
    public static string LoadingMessageWaitToFinish { get { return Localization.Get("LoadingMessageWaitToFinish"); } }
    public static string LoadingMessageUnloadingBigmap { get { return Localization.Get("LoadingMessageUnloadingBigmap"); } }
    public static string LoadingMessageDownloadScenes { get { return Localization.Get("LoadingMessageDownloadScenes"); } }
    public static string LoadingMessageMapScenes { get { return Localization.Get("LoadingMessageMapScenes"); } }
    public static string LoadingMessageUI { get { return Localization.Get("LoadingMessageUI"); } }
    public static string LoadingMessageManagers { get { return Localization.Get("LoadingMessageManagers"); } }
    public static string LoadingMessageBigMap { get { return Localization.Get("LoadingMessageBigMap"); } }


    #region Units

    /// <summary>
    /// The short and long unit names come only from the translation data. They are separate from
    /// the unit labels that UnitConverter.UnitsToString supplies to the formatted titles above.
    /// </summary>
    public static string Units_MetersShort { get { return Localization.Get("MetersShort"); } }
    public static string Units_KilometersShort { get { return Localization.Get("KilometersShort"); } }
    public static string Units_FeetShort { get { return Localization.Get("FeetShort"); } }
    public static string Units_MilesShort { get { return Localization.Get("MilesShort"); } }
    public static string Units_MetersLong { get { return Localization.Get("MetersLong"); } }
    public static string Units_KilometersLong { get { return Localization.Get("KilometersLong"); } }
    public static string Units_FeetLong { get { return Localization.Get("FeetLong"); } }
    public static string Units_MilesLong { get { return Localization.Get("MilesLong"); } }

    /// <summary>
    /// Unit names for speed, in short form, for metres per second, kilometres per hour, feet per
    /// second and miles per hour.
    /// </summary>
    public static string Units_MetersPerSecondShort { get { return Localization.Get("MetersPerSecondShort"); } }
    public static string Units_KilometersPerHourShort { get { return Localization.Get("KilometersPerHourShort"); } }
    public static string Units_FeetPerSecondShort { get { return Localization.Get("FeetPerSecondShort"); } }
    public static string Units_MilesPerHourShort { get { return Localization.Get("MilesPerHourShort"); } }

    #endregion Units


    /// <summary>
    /// A null count formats as an empty placeholder, in the same way as PropNumber.
    /// </summary>
    public static string Units_PerHour(int? count) { return string.Format(Localization.Get("PerHour"), count); }
    public static string MessageWelcome { get { return Localization.Get("MessageWelcome"); } }
    public static string MessageHi { get { return Localization.Get("MessageHi"); } }
    public static string MessageUpgradePremium { get { return Localization.Get("MessageUpgradePremium"); } }
    public static string MessageNoData { get { return Localization.Get("MessageNoData"); } }
    public static string MessageSuccess { get { return Localization.Get("MessageSuccess"); } }
    public static string MessageCheckEmailInstructions { get { return Localization.Get("MessageCheckEmailInstructions"); } }
    public static string MessageZeroAreas { get { return Localization.Get("MessageZeroAreas"); } }
    public static string MessageRegistering { get { return Localization.Get("MessageRegistering"); } }
    public static string MessageLoggingIn { get { return Localization.Get("MessageLoggingIn"); } }
    public static string MessageUnsupportedDevice { get { return Localization.Get("MessageUnsupportedDevice"); } }
    public static string MessageNoNumber { get { return Localization.Get("MessageNoNumber"); } }
    public static string MessageRegisterSuccess { get { return Localization.Get("MessageRegisterSuccess"); } }
    public static string MessageLoginSuccess { get { return Localization.Get("MessageLoginSuccess"); } }
    public static string MessageLoginPasswordResetSent { get { return Localization.Get("MessageLoginPasswordResetSent"); } }

    /// <summary>
    /// Inserts the price string as given. Currency symbols and number formatting must already be
    /// applied.
    /// </summary>
    public static string LabelPrice(string price) { return string.Format(Localization.Get("LabelPrice"), price); }
    public static string LabelTermsConditions { get { return Localization.Get("LabelTermsConditions"); } }
    public static string LabelNote { get { return Localization.Get("LabelNote"); } }
    public static string LabelVIP { get { return Localization.Get("LabelVIP"); } }
    /// <summary>
    /// These three source labels get ": " appended in code after the lookup, so the separator is
    /// the same in every language and does not come from the translation.
    /// </summary>
    public static string LabelImagery { get { return Localization.Get("LabelImagery") + ": "; } }
    public static string LabelElevationData { get { return Localization.Get("LabelElevationData") + ": "; } }
    public static string LabelStreetData { get { return Localization.Get("LabelStreetData") + ": "; } }

    /// <summary>
    /// Fills four placeholders, {0} to {3}, in argument order: code version, data version, revision
    /// and the dev flag text. A template that refers to {4} or higher would make string.Format
    /// throw.
    /// </summary>
    public static string LabelVersion(string codeVersion, string dataVersion, string svnRevision, string isDev) { return string.Format(Localization.Get("LabelVersion"), codeVersion, dataVersion, svnRevision, isDev); }

    public static string LabelEmail { get { return Localization.Get("LabelEmail"); } }
    public static string LabelName { get { return Localization.Get("LabelName"); } }
    public static string LabelPassword { get { return Localization.Get("LabelPassword"); } }
    public static string LabelPasswordConfirm { get { return Localization.Get("LabelPasswordConfirm"); } }
    public static string LabelNo { get { return Localization.Get("LabelNo"); } }
    public static string LabelAccept { get { return Localization.Get("LabelAccept"); } }
    public static string LabelRegistering { get { return Localization.Get("LabelRegistering"); } }
    public static string LabelLoggingIn { get { return Localization.Get("LabelLoggingIn"); } }
    public static string LabelUnsupportedDevice { get { return Localization.Get("LabelUnsupportedDevice"); } }

    public static string LabelZoneOutOfBounds { get { return Localization.Get("LabelZoneOutOfBounds"); } }
    public static string LabelZoneMoguls { get { return Localization.Get("LabelZoneMoguls"); } }
    public static string LabelZoneFlat { get { return Localization.Get("LabelZoneFlat"); } }
    public static string LabelZoneBeginner { get { return Localization.Get("LabelZoneBeginner"); } }

    /// <summary>
    /// Gives the title of a generic error.
    /// </summary>
    public static string ErrorTitle { get { return Localization.Get("ErrorTitle"); } }

    public static string ErrorMessageTitle { get { return Localization.Get("ErrorMessageTitle"); } }
    /// <summary>
    /// Maps the error type to its message text for three known cases.
    /// </summary>
    public static string ErrorMessageText(FPErrorType error)
    {
        switch (error)
        {
            // Each known case has its own fixed "ErrorMessageText_" key, so adding a new error
            // type needs both a new case here and a new translation entry.
            case FPErrorType.DalvolixError: return Localization.Get("ErrorMessageText_DalvolixError");
            case FPErrorType.NoInternetConnection: return Localization.Get("ErrorMessageText_NoInternetConnection");
            case FPErrorType.DiskFull: return Localization.Get("ErrorMessageText_DiskFull");
            // Any other value, including values with no named member, is logged through
            // Debug.LogError and returns null, so callers must cope with a null message.
            default: Debug.LogError("Unknown error type: " + error, null); return null;
        }
    }

    public static string FPErrorFailedLoad { get { return Localization.Get("FPErrorFailedLoad"); } }
    public static string ErrorMessageNoInternetTitle { get { return Localization.Get("ErrorMessageNoInternetTitle"); } }
    public static string ErrorMessageNoInternetShort { get { return Localization.Get("ErrorMessageNoInternetShort"); } }
    /// <summary>
    /// The property name does not match its key: the text is read from
    /// "ErrorMessageText_NoInternetLogin".
    /// </summary>
    public static string ErrorMessageNoInternetLogin { get { return Localization.Get("ErrorMessageText_NoInternetLogin"); } }

    /// <summary>
    /// Puts the area name into {0} of the update-error template.
    /// </summary>
    public static string ErrorMessageInternetUpdate(string areaName) { return string.Format(Localization.Get("ErrorMessageInternetUpdate"), areaName); }

    /// <summary>
    /// Joins two separately translated sentences with one space, in a fixed order: the specific
    /// failure, then the shared check-internet hint. The posting variant below follows the same
    /// pattern.
    /// </summary>
    public static string ErrorMessageGetComments { get { return string.Format("{0} {1}", Localization.Get("ErrorMessageGetComments"), Localization.Get("ErrorMessageCheckInternet")); } }
    public static string ErrorMessagePostComments { get { return string.Format("{0} {1}", Localization.Get("ErrorMessagePostComments"), Localization.Get("ErrorMessageCheckInternet")); } }

    public static string ErrorMessageNameExists { get { return Localization.Get("ErrorMessageNameExists"); } }
    public static string ErrorMessageNoData { get { return Localization.Get("ErrorMessageNoData"); } }
    public static string ErrorMessageInvalidEmail { get { return Localization.Get("ErrorMessageInvalidEmail"); } }
    public static string ErrorMessagePasswordSpaces { get { return Localization.Get("ErrorMessagePasswordSpaces"); } }
    public static string ErrorMessagePasswordMatch { get { return Localization.Get("ErrorMessagePasswordMatch"); } }

    public static string ErrorMessagePurchaseNotSupportedTitle { get { return Localization.Get("ErrorMessagePurchaseNotSupportedTitle"); } }
    public static string ErrorMessagePurchaseNotSupportedText { get { return Localization.Get("ErrorMessagePurchaseNotSupportedText"); } }

    public static string ErrorMessageEmailInUseHeader { get { return Localization.Get("ErrorMessageEmailInUseHeader"); } }
    public static string ErrorMessageEmailInUse { get { return Localization.Get("ErrorMessageEmailInUse"); } }
    public static string ErrorMessageLoginFailed { get { return Localization.Get("ErrorMessageLoginFailed"); } }
    public static string ErrorMessageNotRegistered { get { return Localization.Get("ErrorMessageNotRegistered"); } }

    public static string DiskErrorMessageTitle { get { return Localization.Get("DiskErrorMessageTitle"); } }
    /// <summary>
    /// Shifts the required size right by 20 bits, dividing it by 1,048,576 and dropping the
    /// remainder, before filling {0}. For example, 157,286,400 gives 150 and 1,048,575 gives 0.
    /// </summary>
    public static string DiskErrorMessageText(long diskSpaceRequired) { return string.Format(Localization.Get("DiskErrorMessageText"), diskSpaceRequired >> 20); }

    /// <summary>
    /// Puts the translated app name into {0} of the GPS-not-running template.
    /// </summary>
    public static string GPSNotRunningErrorMessageText { get { return string.Format(Localization.Get("GPSNotRunningErrorMessageText"), Localization.Get("AppName")); } }
    public static string GPSNotRunningErrorMessageTitle { get { return Localization.Get("GPSNotRunningErrorMessageTitle"); } }

    public static string GPSNoLocationErrorMessageText { get { return Localization.Get("GPSNoLocationErrorMessageText"); } }

    public static string GPSOutsideMapErrorMessageText { get { return Localization.Get("GPSOutsideMapErrorMessageText"); } }
    public static string GPSOutsideMapErrorMessageTitle { get { return Localization.Get("GPSOutsideMapErrorMessageTitle"); } }

    public static string GPSWaitingForSignalErrorMessageTitle { get { return Localization.Get("GPSWaitingForSignalErrorMessageTitle"); } }
    public static string GPSWaitingForSignalErrorMessageText { get { return Localization.Get("GPSWaitingForSignalErrorMessageText"); } }

    public static string GPSServiceInitializationErrorTitle { get { return Localization.Get("GPSServiceInitializationErrorTitle"); } }
    public static string GPSServiceInitializationTimedOutMessage { get { return Localization.Get("GPSServiceInitializationTimedOutMessage"); } }
    public static string GPSServiceInitializationFailureMessage { get { return Localization.Get("GPSServiceInitializationFailureMessage"); } }
    /// <summary>
    /// Each platform-specific GPS message has its own key. Choosing between the Android and iOS
    /// texts is left to the caller.
    /// </summary>
    public static string GPSServiceNotEnabledAndroidMessage { get { return Localization.Get("GPSServiceNotEnabledAndroidMessage"); } }
    public static string GPSServicePermissionsAndroidMessage { get { return Localization.Get("GPSServicePermissionsAndroidMessage"); } }
    public static string GPSServicePermissionsIOSMessage { get { return Localization.Get("GPSServicePermissionsIOSMessage"); } }

    public static string PurchaseErrorNoProductData { get { return Localization.Get("PurchaseErrorNoProductData"); } }
    public static string PurchaseErrorAppStoreConnection { get { return Localization.Get("PurchaseErrorAppStoreConnection"); } }
    public static string PurchaseFailed { get { return Localization.Get("PurchaseFailed"); } }

    public static string LocationSharingTitle { get { return Localization.Get("LocationSharingTitle"); } }
    public static string LocationSharingNotEnabled { get { return Localization.Get("LocationSharingNotEnabled"); } }
    public static string LocationSharingLoadFriends { get { return Localization.Get("LocationSharingLoadFriends"); } }
    public static string LocationSharingNoFriends { get { return Localization.Get("LocationSharingNoFriends"); } }
    /// <summary>
    /// The property name does not match its key: the text comes from
    /// "MenuLocationSharingFriendRequest", with the friend's name in {0}.
    /// </summary>
    public static string LocationSharingFriendRequest(string name) { return string.Format(Localization.Get("MenuLocationSharingFriendRequest"), name); }
    public static string LocationSharingBetaWarning { get { return Localization.Get("LocationSharingBetaWarning"); } }
    public static string LocationSharingStatusBroadcast { get { return Localization.Get("LocationSharingStatusBroadcast"); } }
    public static string LocationSharingRemoveFriendTitle { get { return Localization.Get("LocationSharingRemoveFriendTitle"); } }
    public static string LocationSharingRemoveFriendText(string name) { return string.Format(Localization.Get("LocationSharingRemoveFriendText"), name); }
    public static string LocationSharingRemoveConfirm { get { return Localization.Get("LocationSharingRemoveConfirm"); } }
    public static string LocationSharingRemoveCancel { get { return Localization.Get("LocationSharingRemoveCancel"); } }

    /// <summary>
    /// The key is the same whether plural is true or false. When it is true, a literal "S" is
    /// appended after the looked-up text. For example, a translation reading "Hut" would be
    /// returned as "HutS".
    /// </summary>
    public static string SymbolTypeText(SymbolType value, bool plural) { return Localization.Get("SymbolType" + value) + (plural ? "S" : string.Empty); }
    /// <summary>
    /// Uses a separate "SymbolTypeMenuHeader" prefix, so menu headers can be translated apart from
    /// the symbol names above.
    /// </summary>
    public static string SymbolTypeMenuHeader(SymbolType value) { return Localization.Get("SymbolTypeMenuHeader" + value); }
    public static string PathTypeText(PathType value) { return Localization.Get("PathType" + value); }
    public static string ZoneTypeText(ZoneType value) { return Localization.Get("ZoneType" + value); }
    public static string MapActivityText(MapActivity value) { return Localization.Get("MapActivity" + value); }

    #endregion Error messages

    /// <summary>
    /// Converts a byte count into a megabyte string with one decimal place, for the download size
    /// templates.
    /// </summary>
    private static string DisplayDownloadSize(long size)
    {
        // Divides by 1024 × 1024 in float arithmetic. For example, 1,572,864 bytes gives 1.5.
        var displayDownloadSize = (size / (1024f * 1024f));
        // Any value below 0.1 shows as "<0.1MB", and this covers zero and negative sizes too.
        // Other values are rounded to one decimal and printed with the current culture, so
        // 5,242,880 bytes gives "5MB" and 1,572,864 gives "1.5MB", or "1,5MB" where the culture
        // uses a comma.
        return (displayDownloadSize < 0.1f ? "<0.1" : Math.Round(displayDownloadSize, 1).ToString()) + "MB";
    }
}
