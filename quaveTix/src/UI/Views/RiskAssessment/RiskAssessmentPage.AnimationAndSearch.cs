/*
 * Runs the slide-in and slide-out animations for four frames of the risk assessment page and
 * filters the hazard list from search text. Each animation tick moves a frame horizontally by up
 * to the page width and fades it, and the view-model visibility flags are switched on at the first
 * tick of a showing slide and off when a hiding slide ends. The finish callback decrements
 * numRunningAnimations, which WaitOfflineForAnimations polls.
 */
using quaveTix.Core;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.RiskAssessment;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment
{
    public partial class RiskAssessmentPage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// Here time runs from 0 to 1. Forward, the frame slides from the right edge to 0 while
        /// fading in; reverse does the opposite. For example, with Width 400 and time 0.25 forward,
        /// TranslationX is 300 and Opacity is 0.25. A hidden frame is made visible through its
        /// view-model flag, but activity, node and hazard list stay hidden when no entries are
        /// available.
        /// </summary>
        private void OnSlideAnimation(View view, bool reverse, double time)
        {
            view.TranslationX = this.Width * (reverse ? time : 1 - time);
            view.Opacity = reverse ? 1 - time : time;
            if(!view.IsVisible)
            {
                if (view == frmActivity)
                {
                    viewModel.IsActivityVisible = !viewModel.AreNoEntriesAvailable;
                } 
                else if  (view == frmNodeTypeSelection)
                {
                    viewModel.IsNodeTypeSelectionVisible = true;
                } 
                else if (view == frmNode)
                {
                    viewModel.IsNodeVisible = !viewModel.AreNoEntriesAvailable;
                } 
                else if ( view == frmHazardList)
                {
                    viewModel.IsHazardListVisible = !viewModel.AreNoEntriesAvailable;
                }
            }
        }

        /// <summary>
        /// Sets the exact end position so rounding in the last tick leaves no offset. A reversed
        /// slide then hides the frame through its flag before onComplete runs.
        /// </summary>
        private void OnSlideAnimationFinished(View view, bool reverse,double d , bool b, Action onComplete)
        {
            numRunningAnimations--;
            view.TranslationX = reverse ? this.Width : 0 ;
            view.Opacity = reverse ? 0 : 1;
            if(reverse && view.IsVisible)
            {
                if (view == frmActivity)
                {
                    viewModel.IsActivityVisible = false;
                }
                else if (view == frmNodeTypeSelection)
                {
                    viewModel.IsNodeTypeSelectionVisible = false;
                }
                else if (view == frmNode)
                {
                    viewModel.IsNodeVisible = false;
                }
                else if (view == frmHazardList)
                {
                    viewModel.IsHazardListVisible = false;
                }
            }
            if(onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Yields until the counter reaches zero, but only while forced offline mode is on;
        /// otherwise it returns at once.
        /// </summary>
        private async Task WaitOfflineForAnimations()
        {
            while(QueueManager.IsForcedOfflineModeOn() && numRunningAnimations > 0)
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// A match is a case-insensitive substring of a non-read-only hazard's text. Items with
        /// blank text keep their current visibility. Blank search text shows every item again and
        /// leaves search mode.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            if (!string.IsNullOrWhiteSpace(typedText))
            {
                viewModel.IsSearchModeNotActive = false;
                typedText = typedText.ToLower();
                foreach (HazardItem item in viewModel.HazardItems)
                {
                    if (!string.IsNullOrWhiteSpace(item.Hazard.text))
                    {
                        bool isMatch = !item.Hazard.readOnly && item.Hazard.text.ToLower().Contains(typedText);
                        item.ContentView.IsVisible = isMatch;
                    }
                }
            }
            else
            {
                viewModel.IsSearchModeNotActive = true;
                foreach (HazardItem item in viewModel.HazardItems)
                {
                    item.ContentView.IsVisible = true;
                }
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Typing alone does not filter; filtering waits for Enter.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);   
        }

        public void OnSearchCanceled()
        {
        }        
    }
}
