using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Opt-in serialization: only members marked [JsonProperty] go into or come out of JSON, so a
    /// new setting without that attribute is stored locally but never exchanged.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class RIncidentManagementSystemShow : RealmObject
    {
        /// <summary>
        /// Realm primary key: it must be unique among stored records and cannot be changed once
        /// Realm manages the object.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        /// <summary>
        /// Every flag defaults to false when its key is missing from the incoming JSON, so an
        /// absent server setting reads as switched off.
        /// </summary>
        [JsonProperty]
        public bool userTreeOwnHierarchy { get; set; }//Benutzerbaum eigene Hierarchieebene            "TREE_OWN_HIERARCHY_LEVEL"             
        [JsonProperty]
        public bool infoAllEmployee { get; set; }//Aufklaerung ist Pflichtsache eines Vorgesetzten         "INFO_IS_ALWAYS_N_HRCHY"                
        [JsonProperty]
        public bool infoAdditionalUser { get; set; }//Pflichteingaben in Extrafenster verschieben             "UNIV_LITTLE_WINDOW"                    
        [JsonProperty]
        public bool witnessAllEmployee { get; set; }//Zeugenausage ist Pflichtsache eines Vorgesetzten        "WITN_IS_ALWAYS_N_HRCHY"                
        [JsonProperty]
        public bool firstAiderAllEmployee { get; set; }//Erste-Hilfe-Leistung ist Pflichtsache eines Vorgesetzten "AIDER_IS_ALWAYS_N_HRCHY"   
        [JsonProperty]
        public bool witnessTree { get; set; }//Zeugenbaumtabellenanzeige durchsuchbar                                        "WITN_TREE_ON_DEMAND"                          
        [JsonProperty]
        public bool firstAiderTree { get; set; }//Erste-Hilfe-Leistender-Baum-Tabellenanzeige durchsuchbar                     "AIDER_TREE_ON_DEMAND"
        [JsonProperty]
        public bool potential { get; set; }//Geräte Baumbasis Mand                                                      "PROD_TREE_MAND"                        
        [JsonProperty]
        public bool orgTree { get; set; }//Organisationsbaum verwenden                                                  "SAMTREE_ACTIVE"
        [JsonProperty]
        public bool placeTree { get; set; }//Ortsbaum                                                                         "PLACE_TREE"                            
        /// <summary>
        /// This is the only text setting here, and it stays null when the payload omits it.
        /// </summary>
        [JsonProperty]
        public string defaultTree { get; set; }//Standardcode für Geräte UNIV_DEFAULTPOT                                        "UNIV_DEFAULTPOT"                       
        [JsonProperty]
        public bool typesCategory { get; set; }//    Kategorien und Unter-Kategorien statt der einzelnen TYPEN verwenden   "CAUSE_FROM_TYPES"              
        [JsonProperty]
        public bool placeExtension { get; set; }//Nachmeldung bestätigen                                                      "PLACE_ADD_SUBA_CONFIRM"                
        [JsonProperty]
        public bool cause { get; set; }//    Ursache erfassen                                                                "EDCATEGORY_MNDAT"                            
        [JsonProperty]
        public bool causeCommentLiability { get; set; }//	Kommentarfeld Veranwortlich-ES	"CAUSE_COMMENT_LIABILITY"		
        [JsonProperty]
        public bool measure { get; set; }//    Maßnahme erfassen                                                               "MEASURE_MNDAT"                               
        [JsonProperty]
        public bool measureLiability { get; set; }//    Maßnahme für jedermann zugänglich                                      "MEASURE_LIABILITIES"                         
        [JsonProperty]
        public bool measureDoneToCloseIncident { get; set; }//    Maßnahme bestätigung ist Pflicht um Vorgang abzuschließen   "MEASURE_DONE_TO_CLOSE_INC"            
        [JsonProperty]
        public bool majorIncident { get; set; }//    Störung (Vorgang des Großschadens) aktiv                                    "I_MAJOR_ON"                                  
        [JsonProperty]
        public bool needMeasure { get; set; }//    Störung (Vorgang des Großschadens) Fristen Angaben mussfeld                   "I_MAJOR_NEEDMEASURE"                         
        [JsonProperty]
        public bool needMeasureDefault { get; set; }//    Störung (Vorgang des Großschadens) mit Fristen Angaben                "I_MAJOR_NEEDMEASURE_DEFAULT"                 
        [JsonProperty]
        public bool addPlaceAccessByRole { get; set; }//    Berechtigung zum Erweitern weitere Orte über Rolle steuern falls nicht administrator
        public RIncidentManagementSystemShow()
        {
            // Newtonsoft calls this constructor before it applies JSON values, so an objectId in
            // the payload replaces this fresh GUID. Without one, the GUID is kept.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
