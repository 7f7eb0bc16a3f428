/*
 * Stores a gate-visitor record in the Realm database, filled from JSON where only members marked
 * JsonProperty are read or written. The persisted properties mirror the JSON fields. The [Ignored]
 * properties are kept out of the database and serve the UI: a formatted name, readable dates,
 * localized labels and an expand/collapse state with its icon. UpdateDetails copies a freshly
 * fetched record into this object inside one Realm write and replaces its training list. IsVisible
 * and UpdateProperty raise change notifications so bound views refresh.
 */
using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.Models.Gatekeeper
{
    [JsonObject(MemberSerialization.OptIn), Preserve(AllMembers = true)]
    public class RGatekeeperAttendee : RealmObject
    {
        /// <summary>
        /// Plain backing field for IsVisible, so this state lives only in memory and is lost when
        /// the object is reloaded from Realm.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Primary key; the constructor fills it with a new GUID, and deserialized JSON or a stored
        /// Realm object can replace that value.
        /// </summary>
        [JsonProperty, Preserve]
        [PrimaryKey]
        public virtual string ObjectId { get; set; }
        [JsonProperty, Preserve]
        public virtual int uId { get; set;}
        [JsonProperty, Preserve]
        public virtual string firstname { get; set; }
        [JsonProperty, Preserve]
        public virtual string lastname { get; set; }
        /// <summary>
        /// Kept as the raw string from JSON; the DateCome property parses it for display.
        /// </summary>
        [JsonProperty, Preserve]
        public virtual string dateCome { get; set; }
        [JsonProperty, Preserve]
        public virtual string uPhoneNumber { get; set; }
        [JsonProperty, Preserve]
        public virtual string uPassport { get; set; }
        [JsonProperty, Preserve]
        public virtual int oId { get; set; }
        [JsonProperty, Preserve]
        public virtual string oName { get; set; }
        [JsonProperty, Preserve]
        public virtual string oCertcomp { get; set; }
        [JsonProperty, Preserve]
        public virtual string oCertaddress { get; set; }
        [JsonProperty, Preserve]
        public virtual string oCertcity { get; set; }
        [JsonProperty, Preserve]
        public virtual int utId { get; set; }
        [JsonProperty, Preserve]
        public virtual int hId { get; set; }
        [JsonProperty, Preserve]
        public virtual int dId { get; set; }
        [JsonProperty, Preserve]
        public virtual string phoneNumber { get; set; }
        [JsonProperty, Preserve]
        public virtual bool isActive { get; set; }
        [JsonProperty, Preserve]
        public virtual bool canCheckOut { get; set; }
        [JsonProperty, Preserve]
        public virtual string area { get; set; }
        [JsonProperty, Preserve]
        public virtual int areaId { get; set; }
        [JsonProperty, Preserve]
        public virtual string contactPerson { get; set; }
        [JsonProperty, Preserve]
        public virtual int contactPersonId { get; set; }
        [JsonProperty, Preserve]
        public virtual int preRegId { get; set; }
        [JsonProperty, Preserve]
        public virtual string licensePlate { get; set; }
        [JsonProperty, Preserve]
        public virtual int cntEmployee { get; set; }
        [JsonProperty, Preserve]
        public virtual string comment { get; set; }
        [JsonProperty, Preserve]
        public virtual bool info1 { get; set; }
        [JsonProperty, Preserve]
        public virtual bool info2 { get; set; }
        [JsonProperty, Preserve]
        public virtual string cardNumber { get; set; }
        [JsonProperty, Preserve]
        public virtual string identificationNr { get; set; }
        [JsonProperty, Preserve]
        public virtual string datetimeTo { get; set; }
        [JsonProperty, Preserve]
        public virtual bool isOnBlacklist { get; set; }
        [JsonProperty, Preserve]
        public virtual string blacklistReason { get; set; }
        [JsonProperty, Preserve]
        public virtual bool checkedIn { get; set; }
        [JsonProperty, Preserve]
        public virtual double imageSize { get; set; }
        [JsonProperty, Preserve]
        public virtual string imageMD5 { get; set; }
        [JsonProperty, Preserve]
        public virtual string imageMimeType { get; set; }
        /// <summary>
        /// Get-only, so the list is never reassigned; UpdateDetails changes its contents in place
        /// instead.
        /// </summary>
        [JsonProperty, Preserve]
        public virtual IList<RGatekeeperAttendeeTopicState> neededTrainings { get; }

        [Ignored] public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                // Both notifications are needed because ExpandHideIconSource is computed from
                // IsVisible; without the second one a bound icon would keep its old image.
                RaisePropertyChanged(nameof(IsVisible));
                RaisePropertyChanged(nameof(ExpandHideIconSource));
            }
        }

        /// <summary>
        /// Holds a view reference on the record itself, outside the database.
        /// </summary>
        [Ignored] public View View { get; set; }

        [Ignored] public string FormattedFullName
        {
            get
            {
                // With firstname "Ana" and lastname "Berg" the result is "Berg, Ana"; with only
                // lastname it is "Berg". Whenever lastname is blank, including when only firstname
                // is set, the result is empty.
                if (!string.IsNullOrWhiteSpace(firstname) && !string.IsNullOrWhiteSpace(lastname))
                    return $"{lastname}, {firstname}";
                if (string.IsNullOrWhiteSpace(firstname) && !string.IsNullOrWhiteSpace(lastname))
                    return lastname;
                
                return string.Empty;
            }
        }
        
        [Preserve]
        public RGatekeeperAttendee()
        {
            // A fresh GUID gives each new instance a distinct key. Setting IsVisible through the
            // property makes the record start collapsed and raises its notifications.
            ObjectId = Guid.NewGuid().ToString();
            IsVisible = false;
        }

        /// <summary>
        /// A null argument is ignored. All assignments happen in one Write transaction, so they are
        /// committed together. ObjectId and dateCome are not copied, so this record keeps its own
        /// key and arrival date.
        /// </summary>
        public void UpdateDetails(RGatekeeperAttendee attendeeDetails)
        {
            if(attendeeDetails == null) return;
            var realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                uId = attendeeDetails.uId;
                firstname = attendeeDetails.firstname;
                lastname = attendeeDetails.lastname;
                uPhoneNumber = attendeeDetails.uPhoneNumber;
                uPassport = attendeeDetails.uPassport;
                oId = attendeeDetails.oId;
                oName = attendeeDetails.oName;
                oCertcomp = attendeeDetails.oCertcomp;
                oCertaddress = attendeeDetails.oCertaddress;
                oCertcity = attendeeDetails.oCertcity;
                utId = attendeeDetails.utId;
                hId = attendeeDetails.hId;
                dId = attendeeDetails.dId;
                phoneNumber = attendeeDetails.phoneNumber;
                isActive = attendeeDetails.isActive;
                canCheckOut = attendeeDetails.canCheckOut;
                area = attendeeDetails.area;
                areaId = attendeeDetails.areaId;
                contactPerson = attendeeDetails.contactPerson;
                contactPersonId = attendeeDetails.contactPersonId;
                preRegId = attendeeDetails.preRegId;
                licensePlate = attendeeDetails.licensePlate;
                cntEmployee = attendeeDetails.cntEmployee;
                comment = attendeeDetails.comment;
                info1 = attendeeDetails.info1;
                info2 = attendeeDetails.info2;
                cardNumber = attendeeDetails.cardNumber;
                identificationNr = attendeeDetails.identificationNr;
                datetimeTo = attendeeDetails.datetimeTo;
                isOnBlacklist = attendeeDetails.isOnBlacklist;
                blacklistReason = attendeeDetails.blacklistReason;
                checkedIn = attendeeDetails.checkedIn;
                imageSize = attendeeDetails.imageSize;
                imageMD5 = attendeeDetails.imageMD5;
                imageMimeType = attendeeDetails.imageMimeType;
                // Iterates over a copy because removing objects while enumerating the live Realm
                // list would change that list mid-loop. realm.Remove deletes each old topic-state
                // object from the database, not only its link.
                foreach (var trainigItem in new List<RGatekeeperAttendeeTopicState>(neededTrainings))
                {
                    realm.Remove(trainigItem);
                }
                // Empties the list of any links still left after the deletions, before the new
                // entries are added.
                neededTrainings.Clear();
                // Links the incoming record's training entries into this object's list, inside the
                // same transaction.
                foreach (var trainigItem in attendeeDetails.neededTrainings)
                {
                    neededTrainings.Add(trainigItem);
                }
            });
        }

        [Ignored]
        public string DateCome
        {
            get
            {
                // Returns an empty string when the stored value is blank or cannot be parsed.
                // Parse errors are only logged, so the UI shows nothing instead of throwing.
                string dateTime = string.Empty;
                if (!string.IsNullOrWhiteSpace(dateCome))
                {
                    try
                    {
                        // DateTime.Parse reads the string with the current culture's rules before
                        // DateFormatter formats it.
                        dateTime = DateFormatter.FormatFull(DateTime.Parse(dateCome),true);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }
                }
                return dateTime;
            }
        }
        [Ignored]
        public string DateTimeTo
        {
            get
            {
                // Same parse-or-empty handling as DateCome, applied to datetimeTo.
                string dateTimeTo = string.Empty;
                if (!string.IsNullOrWhiteSpace(datetimeTo))
                {
                    try
                    {
                        dateTimeTo = DateFormatter.FormatFull(DateTime.Parse(datetimeTo), true);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }
                }
                return dateTimeTo;
            }
        }
        
        /// <summary>
        /// Zero or a negative count gives false; for example, cntEmployee 2 gives true.
        /// </summary>
        [Ignored] public bool AreAdditionalPeoplePresent => cntEmployee > 0;
        /// <summary>
        /// A collapsed item (IsVisible false) shows the expand-more icon, and an expanded item
        /// shows expand-less.
        /// </summary>
        [Ignored] public string ExpandHideIconSource => !IsVisible ? "ic_expand_more_white" : "ic_expand_less_white";
        /// <summary>
        /// The label is looked up in the current language on each read, and a colon is appended for
        /// display before a value.
        /// </summary>
        [Ignored] public string LabelOrganisation => Localize.GetString("gatekeeper_organisation") + ":";
        [Ignored] public string LabelDateCome => Localize.GetString("gatekeeper_date_come") + ":";
        [Ignored] public string LabelNumberAdditionalPeople => Localize.GetString("gatekeeper_number_additional_people") + ":";

        /// <summary>
        /// Lets outside code raise a change notification for any property name, for example after
        /// changing state that a derived display property depends on.
        /// </summary>
        public void UpdateProperty(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
