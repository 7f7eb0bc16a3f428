/*
 * Handles selection in the risk assessment view, either of a tree node or of a hazard item under
 * an activity. Both paths refresh the view model's selected node, risk-factor colors and text,
 * safety data sheet count, measure and attachment counts, expander state and node buttons.
 * Selecting a node loads its attachments first and loads its hazards only after the slide
 * animation, and only when it has children. Selecting a hazard resolves its parent activity
 * through the repositories, loads that activity's hazards, then fills the activity's measure and
 * attachment counts and loads the hazard's attachments.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Models.Enums;
using quaveTix.Models.RiskAssessment;
using quaveTix.Models.Settings;
using quaveTix.UI.Base;
using quaveTix.Resources;
using quaveTix.UI.Views.Base;
using quaveTix.UI.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment
{
    public partial class RiskAssessmentPage : SEContentPage,
        ICustomSearchBar
    {
        #region Private Static Fields

        private static readonly double MARGIN_IPHONEX = 40;
        private static readonly double HORIZONTAL_MODE_MIN_WIDTH_PERCENTAGE = 80;

        private static readonly string IMG_EXPAND_LESS = "ic_expand_less";
        private static readonly string IMG_EXPAND_MORE = "ic_expand_more";

        #endregion

        #region Public Methods

        public async Task NodeSelect(RRiskAssessmentNode node)
        {
            StartUpdateHazardsViewAnimation();

            // Awaited before UpdateAttachmentCounts runs below, so the counts are refreshed only
            // after this load has finished.
            await AttachmentManager.Instance.Load(node.ObjectId, node.id, "gbu_hazardreview_detail", false);

            viewModel.Node = node;
            viewModel.NoDataMessage = viewModel.MessageNoHazardsAvailable;
            // All three risk-factor values depend on the same flag: without rating information,
            // both colors and the text fall back to the view model defaults together.
            viewModel.RiskFactorColor = node.AreRiskFactorInformationAvailable ? node.Color : viewModel.DefaultRiskFactorColor;
            viewModel.RiskFactorTextColor = node.AreRiskFactorInformationAvailable ? node.TextColor : viewModel.DefaultRiskFactorTextColor;
            viewModel.RiskFactorText = node.AreRiskFactorInformationAvailable ? node.riskRating.ratingText : viewModel.LabelNoRiskFactorAvailable;
            // Zero sheets still shows "0" here, unlike the activity measure count, which is
            // blanked for zero.
            viewModel.NodeSafetyDataSheetsCountText = viewModel.Node.safetyDataSheets.Count().ToString();

            UpdateMeasureCounts();
            UpdateAttachmentCounts();

            // A node selection expands the node section and collapses the activity section; a
            // hazard selection does the reverse.
            viewModel.IsActivityExpanded = false;
            viewModel.IsNodeExpanded = true;

            UpdateExpanderIcons();

            SetupNodeButtons();

            // Hazards are loaded in the callback that runs once the slide finishes; a leaf node
            // loads nothing and only raises the no-entries flag.
            StartSlideAnimation(frmNode, async () =>
            {
                if (node.hasChildren)
                {
                    await LoadHazards(node.id);
                }
                else
                {
                    viewModel.AreNoEntriesAvailable = true;
                }
            }, false);
        }

        public async Task NodeSelect(HazardItem hazardItem)
        {
            StartUpdateHazardsViewAnimation();

            // Each lookup feeds the next: the activity id comes from the hazard id, and the
            // activity's text and node are then read by that id.
            viewModel.ActivityId = await DbManager.RiskAssessmentNodesRepository.GetActivityIdyNodeIdAsync(hazardItem.Hazard.id);
            viewModel.ParentNodeText = await DbManager.RiskAssessmentNodesRepository.GetNodeTextyNodeIdAsync(viewModel.ActivityId);
            viewModel.ParentNode = await DbManager.RiskAssessmentNodesRepository.GetRiskAssessmentNodeAsync(viewModel.ActivityId);

            // The parent activity's hazard list is loaded before Node switches to the hazard, so
            // the highlight below has a list to mark.
            await LoadHazards(viewModel.ParentNode.id);

            viewModel.Node = hazardItem.Hazard;
            viewModel.NoDataMessage = viewModel.MessageNoHazardsAvailable;
            viewModel.RiskFactorColor = hazardItem.AreRiskFactorInformationAvailable ? hazardItem.Color : viewModel.DefaultRiskFactorColor;
            viewModel.RiskFactorTextColor = hazardItem.AreRiskFactorInformationAvailable ? hazardItem.TextColor : viewModel.DefaultRiskFactorTextColor;
            viewModel.RiskFactorText = hazardItem.AreRiskFactorInformationAvailable ? hazardItem.Hazard.riskRating.ratingText : viewModel.LabelNoRiskFactorAvailable;
            viewModel.NodeSafetyDataSheetsCountText = viewModel.Node.safetyDataSheets.Count().ToString();
            viewModel.HasSafetyData = hazardItem.HasSafetyData;
            viewModel.HasSafetyDataMessage = viewModel.HasSafetyData ? viewModel.MessageHasSafetyData : viewModel.MessageHasntSafetyData;

            UpdateMeasureCounts();
            UpdateAttachmentCounts();

            viewModel.IsActivityExpanded = true;
            viewModel.IsNodeExpanded = false;

            UpdateHazzardHightlight();
            UpdateExpanderIcons();

            SetupNodeButtons();

            StartAttachmentsLoadingAnimation();

            var activityMeasuresCountText =
                (await DbManager.ActivityMeasuresRepository.ListActivityMeasuresByNodeIdAsync(viewModel.ActivityId)).Count().ToString();

            // A count of "0" becomes empty, so no number is shown; for example, two measures show
            // "2". The attachment count below keeps "0".
            viewModel.ActivityMeasuresCountText = activityMeasuresCountText == "0" ? string.Empty : activityMeasuresCountText;
            viewModel.ActivityNodeAttachmentsCountText =
                (await DbManager.SamAttachmentsRepository.CountAttachmentsByObjectTypeAndNodeIdAsync(AttachmentObjectType.RiskAssessment,
                    viewModel.ActivityId)).ToString();

            LoadAttachments(hazardItem.Hazard.ObjectId, hazardItem.Hazard.id);
        }

        #endregion

        #region ICustomSearchBar implementation

        /// <summary>
        /// The body is empty, so text changes in the search bar have no effect on this page.
        /// </summary>
        public void SearchChanged(object sender, TextChangedEventArgs args)
        {

        }


        #endregion
    }
}
