/*
 * Wraps one risk-assessment node for display in a hazard list, linking it to a parent item and
 * exposing count texts for its children, measures and attachments. NumChildren is set from outside
 * and is not computed from ChildrenItems.
 */
using System.Linq;

using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Views.RiskAssessment.Views;

namespace quaveTix.UI.Models
{
	public class HazardItem
	{
        #region Fields

        public RRiskAssessmentNode Hazard { get; set; }

        public HazardItem ChildrenItems { get; set; }

        public int NumChildren { get; set; }

		public RiskAssessmentHazardContentView ContentView { get; set; }

		public string Path { get; set; }

        public bool IsRoot { get; set; }

        public HazardItem ParentItem { get; set; }

        public bool HasParentItem => ParentItem != null;

        public string ParentId => Hazard?.parentId;

		public int ListIndex { get; set; }

        public string ChildrenCount => $"({NumChildren})";
        /// <summary>
        /// These members read Hazard directly, so Hazard must be set first. Only measures is
        /// checked for null; attachments is enumerated as is.
        /// </summary>
        public bool HasMeasures => Hazard.measures != null && Hazard.measures.Count > 0;
        public bool HasAttachments => Hazard.attachments.Any();
		public string MeasureCount => Hazard.measures == null ? "0" : Hazard.measures.Count.ToString();
        public string AttachmentCount => Hazard.attachments.Count().ToString();

        #endregion
    }
}
