/*
 * Converts a JSON array of live status entries into LiveStatusInfo objects keyed by integer id and
 * answers lookups by id. Parse walks each array element and reads its fields through GetNode and
 * the typed GetNodeValue overloads. It maps string literals to LiveStatus and GroomingStatus
 * values and stores each entry in the dictionary that GetEntry reads. A malformed entry is logged
 * and skipped without stopping the rest, and Parse's result tells whether every entry succeeded.
 */
using LitJson;
using System;
using System.Collections.Generic;

namespace LiveStatusUtils
{
    public class LiveStatusInfo
    {

        public int id;
        public LiveStatus status;
        public GroomingStatus groomingStatus;
        public TimeSpan openingTime;
        public TimeSpan closingTime;
        public string message;
        /// <summary>
        /// True when the opening or closing time was missing or could not be parsed;
        /// GetFormattedWorkingHours then returns an empty string instead of the times.
        /// </summary>
        public bool isWorkingHoursFailed;

        public string GetFormattedWorkingHours() {
            // Hours are not padded but minutes are, so 8:30 and 16:05 format as 8:30 - 16:05.
            return isWorkingHoursFailed ? string.Empty : string.Format("{0}:{1:d2} - {2}:{3:d2}", openingTime.Hours, openingTime.Minutes, closingTime.Hours, closingTime.Minutes);
        }
    }

    internal class LiveStatusInfos
    {
        /// <summary>
        /// Keyed by entry id and never cleared, so entries from earlier Parse calls remain, and a
        /// repeated id replaces the older entry.
        /// </summary>
        Dictionary<int, LiveStatusInfo> entries = new Dictionary<int, LiveStatusInfo>(); 
        public LiveStatusInfos()
        {
        }

        public bool Parse(JsonData entriesNodes) {
            bool successfulParse = true;

            // Each element is parsed on its own; an exception inside the try discards only that
            // element, and the loop goes on.
            for (int i = 0; i < entriesNodes.Count; ++i) {
                JsonData entryNode = entriesNodes[i];

                try {
                    LiveStatusInfo entry = new LiveStatusInfo();

                    JsonData node = null;

                    node = GetNode(entryNode, "id");
                    if (node != null)
                    {
                        // The id must be a JSON integer: a quoted "5" fails the read and rejects
                        // the whole entry.
                        if (!GetNodeValue(node, out entry.id))
                            throw new Exception("Failed to parse JSON entry. Error reading node 'id' integer value.");
                    }
                    else
                        throw new Exception("Failed to parse JSON entry. Node={'id'} is NULL");


                    //////////////////////////////////////////////////////////////
                    node = GetNode(entryNode, "status");
                    // A missing status is allowed and becomes Unknown, as does an unrecognised
                    // literal; only a value that is present but not a string rejects the entry.
                    if (node != null) {
                        string status = string.Empty;
                        if (GetNodeValue(node, out status)) {
                            if (status == "closed") {
                                entry.status = LiveStatus.Closed;
                            }
                            else if (status == "non_operational") {
                                entry.status = LiveStatus.NonOperational;
                            }
                            else if (status == "open") {
                                entry.status = LiveStatus.Open;
                            }
                            else if (status == "planned") {
                                entry.status = LiveStatus.Planned;
                            }
                            else {
                                entry.status = LiveStatus.Unknown; // unknown status id received
                            }
                        }
                        else
                            throw new Exception("Failed to parse JSON entry. Error reading node 'status' string value.");
                    }
                    else
                        entry.status = LiveStatus.Unknown;



                    //////////////////////////////////////////////////////////////
                    node = GetNode(entryNode, "grooming_status");
                    // Grooming status follows the same rules as status: absent or unrecognised
                    // gives Unknown, and a value that is not a string rejects the entry.
                    if (node != null) {
                        string groomingStatusLiteral = string.Empty;
                        if (GetNodeValue(node, out groomingStatusLiteral)) {
                            if (groomingStatusLiteral == "not_groomed") {
                                entry.groomingStatus = GroomingStatus.NotGroomed;
                            }
                            else if (groomingStatusLiteral == "groomed") {
                                entry.groomingStatus = GroomingStatus.Groomed;
                            }
                            else if (groomingStatusLiteral == "partially_groomed") {
                                entry.groomingStatus = GroomingStatus.PartiallyGroomed;
                            }
                            else if (groomingStatusLiteral == "planned") {
                                entry.groomingStatus = GroomingStatus.Planned;
                            }
                            else {
                                entry.groomingStatus = GroomingStatus.Unknown; // unknown status id received
                            }
                        }
                        else
                            throw new Exception("Failed to parse JSON entry. Error reading node 'grooming_status' string value.");
                    }
                    else
                        entry.groomingStatus = GroomingStatus.Unknown;


                    //////////////////////////////////////////////////////////////
                    bool isOpeningTimeParseFailed = true;
                    node = GetNode(entryNode, "opening_time");
                    if (node != null) {
                        string openingTimeLiteral = string.Empty;

                        if (GetNodeValue(node, out openingTimeLiteral)) {
                            // The flag starts true, so a missing node counts as a failure; a
                            // string such as 08:30 parses to 8 hours 30 minutes and clears it.
                            isOpeningTimeParseFailed = !TimeSpan.TryParse(openingTimeLiteral, out entry.openingTime);
                        }
                        else
                            throw new Exception("Failed to parse JSON entry. Error reading node 'opening_time' string value.");
                    }


                    //////////////////////////////////////////////////////////////
                    bool isClosingTimeParseFailed = true;
                    node = GetNode(entryNode, "closing_time");
                    if (node != null) {
                        string closingTimeLiteral = string.Empty;
                        
                        if (GetNodeValue(node, out closingTimeLiteral)) {
                            // Same rule as the opening time; a failed parse keeps the entry but
                            // marks its hours unusable below.
                            isClosingTimeParseFailed = !TimeSpan.TryParse(closingTimeLiteral, out entry.closingTime);
                        }
                        else
                            throw new Exception("Failed to parse JSON entry. Error reading node 'closing_time' string value.");
                    }

                    // if opening or closing times are missing or failed to parse then we need to set a flag so that we do not use this 'hour' 
                    // values as they are not understandable.
                    entry.isWorkingHoursFailed = isOpeningTimeParseFailed || isClosingTimeParseFailed;


                    //////////////////////////////////////////////////////////////
                    node = GetNode(entryNode, "message");
                    // The message is optional; when absent the field stays null, but a value that
                    // is not a string rejects the entry.
                    if (node != null && !GetNodeValue(node, out entry.message))
                        throw new Exception("Failed to parse JSON entry. Error reading node 'message' string value.");


                    //////////////////////////////////////////////////////////////
                   entries[entry.id] = entry;
                }
                catch (Exception e) {
                    // The raw node is logged with the exception, and the false result only reports
                    // that at least one entry failed.
                    UnityEngine.Debug.LogError(string.Format("Failed to parse JSON entry.\n\nNode: {0}\nException: {1}", entryNode.ToString(), e));
                    successfulParse = false;
                }
            }

            return successfulParse;
        }

        /// <summary>
        /// Used for every field lookup so that absence can be checked before any value is read.
        /// </summary>
        static JsonData GetNode(JsonData rootNode_, string nodeName_) {
            /// <summary>
            /// The *string* id is stored as the key for each node and the rootNode_.Keys returns
            /// and IEnumerable<string> so we can perform an "Contains" on the string.
            /// </summary>

            if (rootNode_.Keys.Contains(nodeName_))
                return rootNode_[nodeName_];
            
            // A null result means the key is absent; each caller decides whether that is an error.
            return null;
        }

        /// <summary>
        /// SOMETIMES things can go wrong in the parse of the data for example you assume it is a string
        /// but for some reason it has returned an integer. In this scenario we need to capture this and 
        /// not crash the application.
        /// </summary>
        static bool GetNodeValue(JsonData node_, out string value_) {
            if (node_ != null && node_.IsString) {
                value_ = node_.ToString();
                return true;
            }

            // On failure the out value is empty, and callers treat false as a type mismatch and
            // throw.
            value_ = string.Empty;
            return false;
        }
        static bool GetNodeValue(JsonData node_, out int value_) {
            if (node_ != null && node_.IsInt) {
                value_ = (int)node_;
                return true;
            }
            
            // int.MinValue only fills the out parameter; Parse throws whenever this returns false.
            value_ = int.MinValue;
            return false;
        }
        public LiveStatusInfo GetEntry(int id)
        {
            LiveStatusInfo entry;
            if (entries.TryGetValue(id, out entry)) {
                return entry;
            }

            // Null for an id that no successful Parse has stored.
            return null;
        }
    }
}
