/*
 * Realm-stored record of string values that Json.NET fills from a payload; each property reads the
 * JSON key equal to its own name, because no JsonProperty attribute here gives a different name.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Labels
{
    /// <summary>
    /// Opt-in serialization means Json.NET reads and writes only members marked JsonProperty, so a
    /// new property added without that attribute is still stored by Realm but skipped in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RVisitorLabels : RealmObject
    {
        /// <summary>
        /// The key defaults to a new GUID, but a payload containing objectId overwrites it during
        /// deserialization, so the stored key then comes from the payload.
        /// </summary>
        [PrimaryKey,JsonProperty]
        public string objectId { get; set; }  = Guid.NewGuid().ToString();

        [JsonProperty]
        public string visWelcomeMsg { get; set; }
        [JsonProperty]
        public string visLoginFrmCompIdent { get; set; }  
        [JsonProperty]
        public string visFrmCompanyIdent { get; set; }  
        [JsonProperty]
        public string visLoginFrmFname { get; set; }  
        [JsonProperty]
        public string visLoginFrmLname { get; set; }  
        [JsonProperty]
        public string visLoginFrmCompName { get; set; }  
        [JsonProperty]
        public string visLoginFrmCompCity { get; set; }  
        [JsonProperty]
        public string visFrmBtnLogin { get; set; }  
        [JsonProperty]
        public string visDlgSamLoginErrorSystemOffline { get; set; }
        [JsonProperty]
        public string visProfileFrmWin { get; set; }  
        [JsonProperty]
        public string visProfileFrmCBoxLbl { get; set; }  
        [JsonProperty]
        public string visNewUserProfileDlgTitle { get; set; }  
        [JsonProperty]
        public string visOldUserProfileDlgTitle { get; set; }  
        [JsonProperty]
        public string visCertificatePrintText { get; set; }  
        /// <summary>
        /// Not every name carries the vis prefix, and each name is used verbatim as its JSON key,
        /// so renaming a property changes which key it reads.
        /// </summary>
        [JsonProperty]
        public string preRegFrmFieldContact { get; set; }
        [JsonProperty]
        public string cmLblChief { get; set; }
        [JsonProperty]
        public string visitor_LegalNotice { get; set; }  
        [JsonProperty]
        public string visitor_LegalNoticeDesc { get; set; }
        [JsonProperty]
        public string visitorProcessCome { get; set; }
        [JsonProperty]
        public string visitorProcessLeave { get; set; }  
        [JsonProperty]
        public string visitorProcessPassCreate { get; set; }  
        [JsonProperty]
        public string visitorProcessPassPresent { get; set; }  
        [JsonProperty]
        public string visitorProcessSelfCheckin { get; set; }  
        [JsonProperty]
        public string visitorProcessPassLeave { get; set; }  
        [JsonProperty]
        public string visitorProcessScanViaCam { get; set; }
        /// <summary>
        /// None of these strings has a default, so any key missing from the payload leaves its
        /// property null.
        /// </summary>
        [JsonProperty]
        public string salutationMr { get; set; }
        [JsonProperty]
        public string salutationMrs { get; set; }
    }
}
