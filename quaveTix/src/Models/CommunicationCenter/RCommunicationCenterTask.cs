/*
 * Holds one communication-center task that Newtonsoft fills from JSON and Realm stores, plus
 * read-only display values derived from its raw fields. Every stored property uses the same
 * two-mode accessor. While the object is unmanaged, meaning not yet added to a Realm, the value
 * lives in a private backing field and PropertyChanged is raised by hand. Once managed, reads and
 * writes go through Realm's GetValue and SetValue, and the backing field is no longer consulted.
 * Properties marked [Ignored] are computed on every read from the stored strings. They turn type
 * codes into localized labels and "yyyy-MM-dd ..." strings into short dates.
 */
#pragma warning disable CS1591

using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using System;
using quaveTix.UI.Helper;

namespace quaveTix.Models.CommunicationCenter
{
    /// <summary>
    /// With opt-in serialization, Newtonsoft reads and writes only members marked [JsonProperty].
    /// IsConfirmed, IsFeedbackConfirmed and all computed properties stay out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RCommunicationCenterTask : RealmObject
    {
        /// <summary>
        /// Task codes are matched against the raw type field with string ==, which is ordinal and
        /// case-sensitive, so a code that differs only in case matches none of these constants.
        /// </summary>
        public const string TYPE_OPEN_OFFERED_CHECKUP_RESPONSE = "OPEN_OFFERED_CHECKUP_RESPONSE";
        public const string TYPE_OPEN_OFFERED_CHECKUP_FEEDBACK = "OPEN_OFFERED_CHECKUP_FEEDBACK";
        public const string TYPE_OPEN_GROUP_TRAINING_CONFIRM = "OPEN_GROUP_TRAINING_CONFIRM";

        /// <summary>
        /// Only read or written while the object is unmanaged; after it is added to a Realm, the
        /// stored value there is the one that counts.
        /// </summary>
        private string _objectId;
        /// <summary>
        /// ObjectId is the Realm primary key. The constructor generates it, but a value in the JSON
        /// replaces it during deserialization.
        /// </summary>
        [PrimaryKey][JsonProperty]
        public string ObjectId
        {
            // The cast assumes the Realm property holds a string; the same pattern recurs below
            // with int and bool casts for the value-typed properties.
            get => IsManaged ? (string)GetValue(nameof(ObjectId)) : _objectId;
            set
            {
                if (!IsManaged)
                {
                    _objectId = value;
                    // The event is raised manually only in the unmanaged branch; the managed
                    // branch raises nothing here.
                    RaisePropertyChanged(nameof(ObjectId));
                }
                else
                {
                    // The primary key goes through SetValueUnique rather than SetValue, the call
                    // Realm uses for properties marked [PrimaryKey].
                    SetValueUnique(nameof(ObjectId), value);
                }
            }
        }

        private string _type;
        [JsonProperty]
        public string type
        {
            // Holds one of the TYPE_ constants or any other code the JSON carries; the Type,
            // IsGroupTraining, IsCheckupResponse and IsCheckupFeedback getters all branch on it.
            get => IsManaged ? (string)GetValue(nameof(type)) : _type;
            set
            {
                if (!IsManaged)
                {
                    _type = value;
                    RaisePropertyChanged(nameof(type));
                }
                else
                {
                    SetValue(nameof(type), value);
                }
            }
        }

        private string _text;
        [JsonProperty]
        public string text
        {
            get => IsManaged ? (string)GetValue(nameof(text)) : _text;
            set
            {
                if (!IsManaged)
                {
                    _text = value;
                    RaisePropertyChanged(nameof(text));
                }
                else
                {
                    SetValue(nameof(text), value);
                }
            }
        }

        private string _description;
        [JsonProperty]
        public string description
        {
            get => IsManaged ? (string)GetValue(nameof(description)) : _description;
            set
            {
                if (!IsManaged)
                {
                    _description = value;
                    RaisePropertyChanged(nameof(description));
                }
                else
                {
                    SetValue(nameof(description), value);
                }
            }
        }

        private string _assigned;
        [JsonProperty]
        public string assigned
        {
            get => IsManaged ? (string)GetValue(nameof(assigned)) : _assigned;
            set
            {
                if (!IsManaged)
                {
                    _assigned = value;
                    RaisePropertyChanged(nameof(assigned));
                }
                else
                {
                    SetValue(nameof(assigned), value);
                }
            }
        }

        /// <summary>
        /// Kept as a raw string; StartDate and HasStartDate interpret it on each read rather than
        /// storing a parsed value.
        /// </summary>
        private string _start;
        [JsonProperty]
        public string start
        {
            get => IsManaged ? (string)GetValue(nameof(start)) : _start;
            set
            {
                if (!IsManaged)
                {
                    _start = value;
                    RaisePropertyChanged(nameof(start));
                }
                else
                {
                    SetValue(nameof(start), value);
                }
            }
        }

        private string _end;
        [JsonProperty]
        public string end
        {
            get => IsManaged ? (string)GetValue(nameof(end)) : _end;
            set
            {
                if (!IsManaged)
                {
                    _end = value;
                    RaisePropertyChanged(nameof(end));
                }
                else
                {
                    SetValue(nameof(end), value);
                }
            }
        }

        /// <summary>
        /// Unlike ObjectId, this integer carries no [PrimaryKey], so Realm does not require it to
        /// be unique across tasks.
        /// </summary>
        private int _id;
        [JsonProperty]
        public int id
        {
            get => IsManaged ? (int)GetValue(nameof(id)) : _id;
            set
            {
                if (!IsManaged)
                {
                    _id = value;
                    RaisePropertyChanged(nameof(id));
                }
                else
                {
                    SetValue(nameof(id), value);
                }
            }
        }

        private string _title;
        [JsonProperty]
        public string title
        {
            get => IsManaged ? (string)GetValue(nameof(title)) : _title;
            set
            {
                if (!IsManaged)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(title));
                }
                else
                {
                    SetValue(nameof(title), value);
                }
            }
        }

        /// <summary>
        /// Being a bool, it reads as false when the JSON omits it, the same as an explicit false.
        /// </summary>
        private bool _mandatory;
        [JsonProperty]
        public bool mandatory
        {
            get => IsManaged ? (bool)GetValue(nameof(mandatory)) : _mandatory;
            set
            {
                if (!IsManaged)
                {
                    _mandatory = value;
                    RaisePropertyChanged(nameof(mandatory));
                }
                else
                {
                    SetValue(nameof(mandatory), value);
                }
            }
        }

        private string _assignee;
        [JsonProperty]
        public string assignee
        {
            get => IsManaged ? (string)GetValue(nameof(assignee)) : _assignee;
            set
            {
                if (!IsManaged)
                {
                    _assignee = value;
                    RaisePropertyChanged(nameof(assignee));
                }
                else
                {
                    SetValue(nameof(assignee), value);
                }
            }
        }

        private string _instructor;
        [JsonProperty]
        public string instructor
        {
            get => IsManaged ? (string)GetValue(nameof(instructor)) : _instructor;
            set
            {
                if (!IsManaged)
                {
                    _instructor = value;
                    RaisePropertyChanged(nameof(instructor));
                }
                else
                {
                    SetValue(nameof(instructor), value);
                }
            }
        }

        private string _organizer;
        [JsonProperty]
        public string organizer
        {
            get => IsManaged ? (string)GetValue(nameof(organizer)) : _organizer;
            set
            {
                if (!IsManaged)
                {
                    _organizer = value;
                    RaisePropertyChanged(nameof(organizer));
                }
                else
                {
                    SetValue(nameof(organizer), value);
                }
            }
        }

        private string _utInfo;
        [JsonProperty]
        public string utInfo
        {
            get => IsManaged ? (string)GetValue(nameof(utInfo)) : _utInfo;
            set
            {
                if (!IsManaged)
                {
                    _utInfo = value;
                    RaisePropertyChanged(nameof(utInfo));
                }
                else
                {
                    SetValue(nameof(utInfo), value);
                }
            }
        }

        /// <summary>
        /// Being an int, it is 0 when the JSON omits it, so 0 cannot be told apart from an absent
        /// checkup reference.
        /// </summary>
        private int _checkupId;
        [JsonProperty]
        public int checkupId
        {
            get => IsManaged ? (int)GetValue(nameof(checkupId)) : _checkupId;
            set
            {
                if (!IsManaged)
                {
                    _checkupId = value;
                    RaisePropertyChanged(nameof(checkupId));
                }
                else
                {
                    SetValue(nameof(checkupId), value);
                }
            }
        }

        private bool _wasAnswered;
        [JsonProperty]
        public bool wasAnswered
        {
            get => IsManaged ? (bool)GetValue(nameof(wasAnswered)) : _wasAnswered;
            set
            {
                if (!IsManaged)
                {
                    _wasAnswered = value;
                    RaisePropertyChanged(nameof(wasAnswered));
                }
                else
                {
                    SetValue(nameof(wasAnswered), value);
                }
            }
        }

        //****************************************************************************************************
        //* These values do not get sent to or from the API, but is instead used internally
        //****************************************************************************************************
        private bool _isConfirmed;
        /// <summary>
        /// Not marked [Ignored], so Realm persists this flag even though it never appears in the
        /// JSON; it keeps its value only while the stored object is updated rather than replaced.
        /// </summary>
        public bool IsConfirmed
        {
            get => IsManaged ? (bool)GetValue(nameof(IsConfirmed)) : _isConfirmed;
            set
            {
                if (!IsManaged)
                {
                    _isConfirmed = value;
                    RaisePropertyChanged(nameof(IsConfirmed));
                }
                else
                {
                    SetValue(nameof(IsConfirmed), value);
                }
            }
        }

        private bool _isFeedbackConfirmed;
        /// <summary>
        /// Same local-only storage as IsConfirmed, kept as a separate flag from it.
        /// </summary>
        public bool IsFeedbackConfirmed
        {
            get => IsManaged ? (bool)GetValue(nameof(IsFeedbackConfirmed)) : _isFeedbackConfirmed;
            set
            {
                if (!IsManaged)
                {
                    _isFeedbackConfirmed = value;
                    RaisePropertyChanged(nameof(IsFeedbackConfirmed));
                }
                else
                {
                    SetValue(nameof(IsFeedbackConfirmed), value);
                }
            }
        }

        public RCommunicationCenterTask()
        {
            // A new GUID is generated on every construction, including the one Newtonsoft performs
            // before it assigns properties. A task whose JSON lacks ObjectId therefore gets a
            // different key each time it is deserialized.
            ObjectId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// [Ignored] keeps this computed label out of the Realm schema; it differs from the stored
        /// type only in capitalisation.
        /// </summary>
        [Ignored]
        public string Type
        {
            get
            {
                // Both checkup codes map to the same localized label. The group-training code gets
                // its own label, and any other value, including null, is returned unchanged.
                if (type == TYPE_OPEN_OFFERED_CHECKUP_RESPONSE)
                {
                    return Localize.GetString("medical_recommended_preventive_care");
                }
                else if (type == TYPE_OPEN_OFFERED_CHECKUP_FEEDBACK)
                {
                    return Localize.GetString("medical_recommended_preventive_care");
                }
                else if (type == TYPE_OPEN_GROUP_TRAINING_CONFIRM)
                {
                    return Localize.GetString("instruction_group_training");
                }
                else
                {
                    return type;
                }
            }
        }

        /// <summary>
        /// Returns a culture-formatted short date, or an empty string when start is null, blank or
        /// unparsable.
        /// </summary>
        [Ignored]
        public string StartDate
        {
            get
            {
                // Blank or whitespace-only values skip parsing entirely and fall through to the
                // empty string.
                if (!string.IsNullOrWhiteSpace(start))
                {
                    try
                    {
                        // Only the text before the first space is parsed, so a trailing time part
                        // is dropped. A value without a space is parsed whole, and a leading space
                        // yields an empty first segment, which then fails to parse.
                        var parsed = DateFormatter.ParseStringToDateTime(start.Split(" ")[0], "yyyy-MM-dd");
                        return parsed.ToShortDateString();
                    }
                    catch (Exception e)
                    {
                        // A parse failure is logged by message only and not rethrown, so a bound
                        // view shows an empty date instead of failing.
                        Logger.WriteLine(e.Message);
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors StartDate but reads assigned, with the same empty-string result for blank or
        /// unparsable input.
        /// </summary>
        [Ignored]
        public string AssignedDate
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(assigned))
                {
                    try
                    {
                        // As in StartDate, only the date part before the first space is parsed.
                        var parsed = DateFormatter.ParseStringToDateTime(assigned.Split(" ")[0], "yyyy-MM-dd");
                        return parsed.ToShortDateString();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Passes the raw title through unchanged, so it can be null.
        /// </summary>
        [Ignored]
        public string QueueItemTitle
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// The same localized label is returned for every task, whatever its type code.
        /// </summary>
        [Ignored]
        public string QueueItemType
        {
            get
            {
                return Localize.GetString("common_label_task");
            }
        }

        /// <summary>
        /// With a null type this and the two checks below all return false.
        /// </summary>
        [Ignored]
        public bool IsGroupTraining
        {
            get
            {
                return type == TYPE_OPEN_GROUP_TRAINING_CONFIRM;
            }
        }

        [Ignored]
        public bool IsCheckupResponse
        {
            get
            {
                return type == TYPE_OPEN_OFFERED_CHECKUP_RESPONSE;
            }
        }

        [Ignored]
        public bool IsCheckupFeedback
        {
            get
            {
                return type == TYPE_OPEN_OFFERED_CHECKUP_FEEDBACK;
            }
        }

        /// <summary>
        /// Whitespace-only counts as absent, which matches StartDate returning an empty string in
        /// exactly those cases. A non-blank but unparsable value still makes this true while
        /// StartDate is empty.
        /// </summary>
        [Ignored]
        public bool HasStartDate
        {
            get
            {
                return !string.IsNullOrWhiteSpace(start);
            }
        }

        [Ignored]
        public bool HasAssignedDate
        {
            get
            {
                return !string.IsNullOrWhiteSpace(assigned);
            }
        }

        /// <summary>
        /// Used as a presence check on text; a whitespace-only text counts as absent.
        /// </summary>
        [Ignored]
        public bool HasText
        {
            get
            {
                return !string.IsNullOrWhiteSpace(text);
            }
        }

        /// <summary>
        /// Returns the raw title, so the result is null when no title was set.
        /// </summary>
        public override string ToString()
        {
            return title;
        }
    }
}
