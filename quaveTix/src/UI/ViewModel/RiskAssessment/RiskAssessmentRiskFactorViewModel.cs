/*
 * Backs a page that rates one risk assessment node. LoadData reads the node from the Realm
 * database and loads the matrix rows for its area and matrix type. The bound Probability, Impact
 * and Frequency selections feed UpdateRiskFactor, which derives the score, text and colours, and
 * StoreToDatabase or ResetRiskFactor then write the result back to the node. LoadData must run
 * first, since it sets the node, the matrix type flag and the row lists that the other methods
 * read. The matrix is either three-factor, with a frequency entry and a multiplied score, or
 * two-factor, where the class comes from a probability and impact lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationPortableLib;
using Newtonsoft.Json.Linq;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Labels;
using quaveTix.Models.RiskAssessment;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.RiskAssessment
{
    public class RiskAssessmentRiskFactorViewModel : BaseViewModel
    {
        private IEnumerable<RRiskAssessmentRiskMatrixProbability> probabilities;
        private IEnumerable<RRiskAssessmentRiskMatrixImpact> impacts;
        /// <summary>
        /// Impacts of the two-factor type for the same area. They are loaded even for a
        /// three-factor matrix, so the auto method can take its prefix from the matching two-factor
        /// row.
        /// </summary>
        private IEnumerable<RRiskAssessmentRiskMatrixImpact> impacts2F;
        private IEnumerable<RRiskAssessmentRiskMatrixFrequency> frequencies;
        /// <summary>
        /// Risk classes for the current area and type; only the multiplied three-factor branch of
        /// UpdateRiskFactor walks them by riskNumber.
        /// </summary>
        private IEnumerable<RRiskAssessmentRiskMatrixClass> classes;
        private string nodeId;
        private string assessmentIdAndIdString;
        private RRiskAssessmentNode node;
        private RRiskAssessmentRiskMatrixProbability probability;
        private RRiskAssessmentRiskMatrixImpact impact;
        private RRiskAssessmentRiskMatrixFrequency frequency;
        private String riskFactorPrefix;
        private Double riskFactorScore;
        private String riskFactorText;
        private Color riskFactorColor;
        private Color riskFactorTextColor;
        private String riskFactorInfo;
        private Boolean isRiskFactorVisible;
        private Boolean isFrequencyEntryVisible;
        /// <summary>
        /// Set once by LoadData; decides whether Frequency is validated, used in the score and
        /// stored.
        /// </summary>
        private Boolean isMatrix3f;
        private String matrixType;
        private String matrixArea;
        private string headerText;
        /// <summary>
        /// True when the frequency list holds a row with no 0. Picking that row in a three-factor
        /// matrix switches scoring to the two-factor rules.
        /// </summary>
        private Boolean isAutoMethod;

        /// <summary>
        /// Starts with empty selection objects so that bindings and IsRiskFactorUpdateValid have
        /// non-null instances to read before LoadData runs, or after a stored id finds no row.
        /// </summary>
        public RiskAssessmentRiskFactorViewModel(string nodeId)
        {
            NodeId = nodeId;
            Probability = new RRiskAssessmentRiskMatrixProbability();
            Impact = new RRiskAssessmentRiskMatrixImpact();
            Frequency = new RRiskAssessmentRiskMatrixFrequency();
        }

        /// <summary>
        /// Fills the page from the stored node with the given id. If no node matches, nothing is
        /// set and IsRiskFactorVisible stays false.
        /// </summary>
        public void LoadData()
        {
            Node = DBManager.GetInstance().All<RRiskAssessmentNode>().FirstOrDefault(n => n.id == NodeId);

            if (Node != null)
            {
                HeaderText = Node.text;
                AssessmentIdAndIdString = Node.AssessmentIdAndIdString;
                IsRiskFactorVisible = true;
                // The matrix type decides which rows all later lookups return, so it is resolved
                // before any list is fetched.
                isMatrix3f = RiskAssessmentManager.Instance.IsMatrix3f();
                IsFrequencyEntryVisible = isMatrix3f;
                matrixType = isMatrix3f ? RiskAssessmentManager.MATRIX_TYPE_3F : RiskAssessmentManager.MATRIX_TYPE_NOHL;
                // Reads the field that was just set through Node; material nodes use the material
                // area and all others use the hazard area.
                matrixArea = node.IsMaterial ? RiskAssessmentManager.MATRIX_AREA_MATERIAL : RiskAssessmentManager.MATRIX_AREA_HAZARD;
                Probabilities = RiskAssessmentManager.Instance.GetMatrixProbabilities(matrixArea, matrixType);
                Impacts = RiskAssessmentManager.Instance.GetMatrixImpacts(matrixArea, matrixType);
                impacts2F = RiskAssessmentManager.Instance.GetMatrixImpacts(matrixArea, RiskAssessmentManager.MATRIX_TYPE_NOHL);
                Frequencies = RiskAssessmentManager.Instance.GetMatrixFrequencies(matrixArea, matrixType);
                // Set for every node, also one without a stored rating.
                isAutoMethod = Frequencies.FirstOrDefault(f => f.no == 0) != null;
                classes = RiskAssessmentManager.Instance.GetMatrixClasses(matrixArea, matrixType);

                // Stored ids are matched against the freshly loaded rows by no. An id with no
                // matching row leaves the blank instance from the constructor in place.
                if (Node.AreRiskFactorInformationAvailable)
                {
                    RRiskAssessmentRiskMatrixProbability itemProb = Probabilities.FirstOrDefault(p => p.no == Node.probabilityId);

                    if (itemProb != null)
                        Probability = itemProb;

                    RRiskAssessmentRiskMatrixImpact itemImpact = Impacts.FirstOrDefault(i => i.no == Node.impactId);

                    if (itemImpact != null)
                        Impact = itemImpact;

                    RRiskAssessmentRiskMatrixFrequency itemFreq = Frequencies.FirstOrDefault(f => f.no == Node.frequenceId);

                    if (itemFreq != null)
                        Frequency = itemFreq;

                    // Colours and text come from the stored rating rather than being recomputed,
                    // so the page shows what was saved.
                    RiskFactorColor = Node.Color;
                    RiskFactorText = Node.riskRating.ratingText;
                    RiskFactorTextColor = Node.TextColor;
                }
                else
                {
                    // No rating yet: white background with a black dash, the same look that
                    // ResetRiskFactor restores.
                    RiskFactorColor = Color.White;
                    RiskFactorText = "-";
                    RiskFactorTextColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Passes only when Probability and Impact have non-blank text, and Frequency as well in a
        /// three-factor matrix.
        /// </summary>
        public bool IsRiskFactorUpdateValid()
        {
            Boolean result = !string.IsNullOrWhiteSpace(Probability.text) && !string.IsNullOrWhiteSpace(Impact.text);

            if(isMatrix3f)
            {
                result &= !string.IsNullOrWhiteSpace(Frequency.text);
            }
            
            return result;
        }

        public void UpdateRiskFactor()
        {
            // An invalid selection leaves every displayed value untouched.
            if (IsRiskFactorUpdateValid())
            {
                if (isMatrix3f)
                {
                    // Auto method: the frequency row with no 0 falls back to two-factor rules
                    // inside a three-factor matrix.
                    if (isAutoMethod && Frequency.no == 0)
                    {
                        String prefix = Impact.prefix;

                        // Prefers the prefix of the two-factor impact with the same no, and keeps
                        // the three-factor prefix when no such row exists.
                        RRiskAssessmentRiskMatrixImpact itemImpact = impacts2F.FirstOrDefault(i => i.no == Impact.no);

                        if (itemImpact != null)
                        {
                            prefix = itemImpact.prefix;
                        }
                        
                        // Probability.prefix is numeric here, since it is assigned to a Double.
                        // For example, impact prefix C and probability prefix 2 give the text C2.
                        RiskFactorScore = Probability.prefix;
                        RiskFactorText = prefix + RiskFactorScore;
                        // The class lookup always uses the two-factor type with the selected
                        // numbers. If no class is found, the previous colour and info stay.
                        RRiskAssessmentRiskMatrixClass matrixClass = RiskAssessmentManager.Instance.GetMatrixClass(matrixArea, RiskAssessmentManager.MATRIX_TYPE_NOHL, Probability.no, Impact.no);

                        if (matrixClass != null)
                        {
                            RiskFactorColor = matrixClass.Color;
                            RiskFactorInfo = matrixClass.text;
                        }
                    }
                    else
                    {
                        // Multiplied score: factors 2, 3 and 4 give 24, which is shown as the
                        // impact prefix followed by 24.
                        RiskFactorScore = Probability.factor * Impact.factor * Frequency.factor;
                        RiskFactorText = Impact.prefix + RiskFactorScore;

                        // Every class whose riskNumber the score reaches overwrites colour and
                        // info, so the last such class in list order wins. With thresholds 1, 10
                        // and 20, a score of 24 ends on the class at 20. If no threshold is
                        // reached, the previous colour and info stay.
                        foreach (RRiskAssessmentRiskMatrixClass clazz in classes)
                        {
                            if (RiskFactorScore >= clazz.riskNumber)
                            {
                                RiskFactorColor = clazz.Color;
                                RiskFactorInfo = clazz.text;
                                continue;
                            }
                        };
                    }

                }
                else
                {
                    // Two-factor matrix: the same prefix-and-lookup rule as the auto method, but
                    // it uses the impact prefix from the current list directly.
                    RiskFactorScore = Probability.prefix;
                    RiskFactorText = Impact.prefix + RiskFactorScore;
                    RRiskAssessmentRiskMatrixClass matrixClass = RiskAssessmentManager.Instance.GetMatrixClass(matrixArea, RiskAssessmentManager.MATRIX_TYPE_NOHL, Probability.no, Impact.no);

                    if (matrixClass != null)
                    {
                        RiskFactorColor = matrixClass.Color;
                        RiskFactorInfo = matrixClass.text;
                    }
                }

                // Text colour is derived from whatever background results, including one left over
                // when no class matched.
                RiskFactorTextColor = Colors.GetReadableTextColor(RiskFactorColor);
            }
        }

        /// <summary>
        /// Writes the current score, text and colour into a new rating on the node inside one Realm
        /// write. It needs the node loaded by LoadData and stores the values as they stand, so
        /// UpdateRiskFactor has to run first for a fresh result.
        /// </summary>
        public void StoreToDatabase()
        {
            Realms.Realm realm = DBManager.GetInstance();
            // Colour channels run from 0 to 1 and are truncated to bytes, with alpha dropped: R
            // 1.0, G 0.5, B 0 becomes FF7F00.
            string hexColor = string.Format("{0:X2}{1:X2}{2:X2}", (int)(RiskFactorColor.R * 255), (int)(RiskFactorColor.G * 255), (int)(RiskFactorColor.B * 255));
            realm.Write(() =>
            {
                // The old rating is replaced by a fresh object rather than edited; its long text
                // and description are stored empty.
                node.riskRating = new RRiskAssessmentRiskRating()
                {
                    type = matrixType,
                    area = matrixArea,
                    ratingText = RiskFactorText,
                    ratingTextLong = string.Empty,
                    ratingDesc = string.Empty,
                    riskFactor = RiskFactorScore,
                    color = hexColor
                };
                node.probabilityId = Probability.no;
                node.impactId = Impact.no;
                // Frequency is kept only for three-factor matrices. Two-factor ratings store 0,
                // the same value ResetRiskFactor uses for none.
                node.frequenceId = isMatrix3f ? Frequency.no : 0;
            });
        }

        /// <summary>
        /// Deletes the stored rating and zeroes the ids in one write, then restores the unrated
        /// display that LoadData uses.
        /// </summary>
        public void ResetRiskFactor()
        {
            Realms.Realm realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                // Removing the rating object deletes it from the database, which also clears the
                // node's link to it. The null check covers nodes that were never rated.
                if (node.riskRating != null)
                {
                    realm.Remove(node.riskRating);
                }

                node.probabilityId = 0;
                node.impactId = 0;
                node.frequenceId = 0;
            });

            // Replaces the selections with new blank instances, matching the state that the
            // constructor sets up.
            Probability = new RRiskAssessmentRiskMatrixProbability();
            Impact = new RRiskAssessmentRiskMatrixImpact();
            Frequency = new RRiskAssessmentRiskMatrixFrequency();

            RiskFactorColor = Color.White;
            RiskFactorText = "-";
            RiskFactorTextColor = Color.Black;
        }

        /// <summary>
        /// Each setter stores the value and raises PropertyChanged under a literal name, which must
        /// match the property name for bindings to update.
        /// </summary>
        public string NodeId
        {
            get
            {
                return nodeId;
            }
            set
            {
                nodeId = value;
                RaisePropertyChanged("NodeId");
            }
        }

        public string AssessmentIdAndIdString
        {
            get
            {
                return assessmentIdAndIdString;
            }
            set
            {
                assessmentIdAndIdString = value;
                RaisePropertyChanged("AssessmentIdAndIdString");
            }
        }

        /// <summary>
        /// Setting Node also sets the node field that LoadData, StoreToDatabase and ResetRiskFactor
        /// read directly.
        /// </summary>
        public RRiskAssessmentNode Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
                RaisePropertyChanged("Node");
            }
        }

        public IEnumerable<RRiskAssessmentRiskMatrixProbability> Probabilities
        {
            get
            {
                return probabilities;
            }
            set
            {
                probabilities = value;
                RaisePropertyChanged("Probabilities");
            }
        }

        public IEnumerable<RRiskAssessmentRiskMatrixImpact> Impacts
        {
            get
            {
                return impacts;
            }
            set
            {
                impacts = value;
                RaisePropertyChanged("Impacts");
            }
        }

        public IEnumerable<RRiskAssessmentRiskMatrixFrequency> Frequencies
        {
            get
            {
                return frequencies;
            }
            set
            {
                frequencies = value;
                RaisePropertyChanged("Frequencies");
            }
        }

        public RRiskAssessmentRiskMatrixProbability Probability
        {
            get
            {
                return probability;
            }
            set
            {
                probability = value;
                RaisePropertyChanged("Probability");
            }
        }

        public RRiskAssessmentRiskMatrixImpact Impact
        {
            get
            {
                return impact;
            }
            set
            {
                impact = value;
                RaisePropertyChanged("Impact");
            }
        }

        public RRiskAssessmentRiskMatrixFrequency Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                frequency = value;
                RaisePropertyChanged("Frequency");
            }
        }

        public String RiskFactorPrefix
        {
            get
            {
                return riskFactorPrefix;
            }
            set
            {
                riskFactorPrefix = value;
                RaisePropertyChanged("RiskFactorPrefix");
            }
        }

        /// <summary>
        /// Holds a factor product for multiplied three-factor scores, and the probability prefix
        /// for two-factor and auto-method scores.
        /// </summary>
        public Double RiskFactorScore
        {
            get
            {
                return riskFactorScore;
            }
            set
            {
                riskFactorScore = value;
                RaisePropertyChanged("RiskFactorScore");
            }
        }

        public String RiskFactorText
        {
            get
            {
                return riskFactorText;
            }
            set
            {
                riskFactorText = value;
                RaisePropertyChanged("RiskFactorText");
            }
        }

        public Color RiskFactorColor
        {
            get
            {
                return riskFactorColor;
            }
            set
            {
                riskFactorColor = value;
                RaisePropertyChanged("RiskFactorColor");
            }
        }

        public Color RiskFactorTextColor
        {
            get
            {
                return riskFactorTextColor;
            }
            set
            {
                riskFactorTextColor = value;
                RaisePropertyChanged("RiskFactorTextColor");
            }
        }

        /// <summary>
        /// Text of the matched class. LoadData does not set it, so it stays unset until
        /// UpdateRiskFactor finds a class.
        /// </summary>
        public String RiskFactorInfo
        {
            get
            {
                return riskFactorInfo;
            }
            set
            {
                riskFactorInfo = value;
                RaisePropertyChanged("RiskFactorInfo");
            }
        }

        /// <summary>
        /// Only LoadData sets this, to true once the node is found.
        /// </summary>
        public Boolean IsRiskFactorVisible
        {
            get
            {
                return isRiskFactorVisible;
            }
            set
            {
                isRiskFactorVisible = value;
                RaisePropertyChanged("IsRiskFactorVisible");
            }
        }

        /// <summary>
        /// Mirrors isMatrix3f, so the frequency entry is shown only for three-factor matrices.
        /// </summary>
        public Boolean IsFrequencyEntryVisible
        {
            get
            {
                return isFrequencyEntryVisible;
            }
            set
            {
                isFrequencyEntryVisible = value;
                RaisePropertyChanged("IsFrequencyEntryVisible");
            }
        }

        public string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                headerText = value;
                RaisePropertyChanged("HeaderText");
            }
        }

        /// <summary>
        /// Label texts are looked up on every get, and no change notification is raised for them.
        /// </summary>
        public string ProbabilityLabel
        {
            get
            {
                return LabelManager.Instance.GetLabel<RRiskAssessmentLabels>("riskAssessmentFreqText", false);
            }
        }

        public string ImpactLabel
        {
            get
            {
                return LabelManager.Instance.GetLabel<RRiskAssessmentLabels>("riskAssessmentImpText", false);
            }
        }

        public string FrequencyLabel
        {
            get
            {
                return LabelManager.Instance.GetLabel<RRiskAssessmentLabels>("riskAssessmentExposureText", false);
            }
        }

        public string CurrentRiskFactorLabel
        {
            get
            {
                return Localize.GetString("risk_assessment_current_risk_assessment");
            }
        }

        public string LabelId
        {
            get
            {
                // Appends a colon to the localised id label, so a label Id is shown as Id:.
                return Localize.GetString("common_label_id") + ":";
            }
        }

        public string RiskAssessment
        {
            get
            {
                return Localize.GetString("risk_assessment");
            }
        }

        public string NotAvailable
        {
            get
            {
                return Localize.GetString("auth_page_last_download_value_not_available");
            }
        }

        public string Yes
        {
            get
            {
                return Localize.GetString("Yes");
            }
        }

        public string No
        {
            get
            {
                return Localize.GetString("No");
            }
        }

        public string Warning
        {
            get
            {
                return Localize.GetString("checklist_filter_warning");
            }
        }

        public string ResetRiskAssessment
        {
            get
            {
                return Localize.GetString("risk_assessment_reset_risk_assessment");
            }
        }

        public string LabelInfo
        {
            get
            {
                return Localize.GetString("common_label_info");
            }
        }

        public string LabelError
        {
            get
            {
                return Localize.GetString("Error");
            }
        }

        public string LabelOk
        {
            get
            {
                return Localize.GetString("Ok");
            }
        }

        public string MessagePleaseWait
        {
            get
            {
                return Localize.GetString("common_message_please_wait");
            }
        }

        public string MessageSuccessfullyUploaded
        {
            get
            {
                return Localize.GetString("upload_success");
            }
        }

        public string MessageItemAddedToQueue
        {
            get
            {
                return Localize.GetString("added_to_queue");
            }
        }
    }
}
