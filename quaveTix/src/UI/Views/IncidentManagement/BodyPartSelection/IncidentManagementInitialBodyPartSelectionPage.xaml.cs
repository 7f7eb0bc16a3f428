/*
 * Lets the user pick one of five body regions, by tapping its grid or by choosing its name from a
 * sorted list overlay, and then opens a modal page for that region. Taps and list choices both go
 * through OnBodyPartGridTapped, which hides the previous selection grid and shows the new one. It
 * also labels btnSelection, enables the check item and starts a repeating opacity pulse on the
 * region's box view. lastSelectedGrid and lastSelectedBoxView hold the current selection and are
 * shared by that handler, the animation callbacks and OnNext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.UI.ViewModel.IncidentManagement.BodyPartSelection;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    public partial class IncidentManagementInitialBodyPartSelectionPage : SEContentPage
    {
        /// <summary>
        /// Supplies the header Title, the SelectBodyPart prompt for the overlay and the Cancel text
        /// that list selection ignores.
        /// </summary>
        IncidentManagementBodyPartSelectionViewModel viewModel;

        /// <summary>
        /// Header padding; the larger top inset replaces the default when
        /// DeviceInfoManager.IsIphoneX() is true.
        /// </summary>
        private readonly Thickness topPaddingDefault = new Thickness(0, 10, 0, 10);
        private readonly Thickness topPaddingIphoneX = new Thickness(0, 40, 0, 10);

        ListSelectionOverlayContentView listSelectionOverlay;

        /// <summary>
        /// The pulse moves opacity between 0.1 and 0.5; selectionAnimationLength is in seconds and
        /// is multiplied by 1000 for Animate, so one cycle lasts 1000 ms.
        /// </summary>
        private double selectionAnimationMinOpacity = 0.1;
        private double selectionAnimationMaxOpacity = 0.5;
        private bool selectionAnimationIsFadingIn = false;
        private uint selectionAnimationLength = 1;

        /// <summary>
        /// Current highlight; both are null until the first selection.
        /// </summary>
        private Grid lastSelectedGrid;
        private BoxView lastSelectedBoxView;

        /// <summary>
        /// Index returned by AddAsyncItem, used to enable the check item later.
        /// </summary>
        private int nextItemIndex;

        public IncidentManagementInitialBodyPartSelectionPage() : base(false, true)
        {
            InitializeComponent();

            viewModel = new IncidentManagementBodyPartSelectionViewModel();
            BindingContext = viewModel;

            listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);

            BottomBar.SetRowIndex(2);
            // The check item starts disabled, so OnNext cannot run before a region has been
            // selected.
            nextItemIndex = BottomBar.AddAsyncItem("ic_check_white_24dp", OnNext);
            BottomBar.DisableItem(nextItemIndex);

            // Both setup calls come after InitializeComponent because they use XAML-named
            // elements; SetupHeaderBar also needs viewModel to be assigned for the Title.
            SetupTapGestureRecognizers();
            SetupHeaderBar();
        }

        private void SetupHeaderBar()
        {
            var headerStackLayout = new StackLayout
            {
                BackgroundColor = Colors.SAM_CDC,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = topPaddingDefault
            };

            if (DeviceInfoManager.IsIphoneX())
            {
                headerStackLayout.Padding = topPaddingIphoneX;
            }

            var headerIcnBack = new Image { Source = "ic_navigate_before_white", VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand };
            headerIcnBack.WidthRequest = 50;
            headerIcnBack.Margin = new Thickness(5,0,0,0);
            // The back icon is invisible but keeps its 50-unit width, so the title sits between
            // two slots of equal width.
            headerIcnBack.Opacity = 0;

            var headerLabelTitle = new Label { Text = viewModel.Title, TextColor = Color.White, FontAttributes = FontAttributes.Bold };  
            headerLabelTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
            headerLabelTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var headerIcnClose = new Image { Source = "ic_Fenster_schliessen_white", VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand };
            headerIcnClose.WidthRequest = 50;
            headerIcnClose.Margin = new Thickness(0,0,5,0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            // OnClose returns a Task, so the event handler wraps it in an async lambda.
            tapGestureRecognizer.Tapped += async (sender, eventArgs) =>
            {
                await OnClose(sender, eventArgs);
            };
            headerIcnClose.GestureRecognizers.Add(tapGestureRecognizer);

            headerStackLayout.Children.Add(headerIcnBack);
            headerStackLayout.Children.Add(headerLabelTitle);
            headerStackLayout.Children.Add(headerIcnClose);

            // The header is added to row 0 only when the page content is a Grid; otherwise no
            // header appears.
            if (Content is Grid mainGrid)
            {
                mainGrid.Children.Add(headerStackLayout, 0, 0);
            }
        }

        /// <summary>
        /// Frame sizes are only known after layout, so the box views are resized on every size
        /// allocation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            SetupSelectionBoxViews();
        }

        private void SetupSelectionBoxViews()
        {
            // Copies each frame's rendered size and layout options so its selection box view
            // matches that frame's size and alignment.
            bvFrontBodySelection.WidthRequest = frmFrontBody.Width;
            bvFrontBodySelection.HeightRequest = frmFrontBody.Height;
            bvFrontBodySelection.HorizontalOptions = frmFrontBody.HorizontalOptions;
            bvFrontBodySelection.VerticalOptions = frmFrontBody.VerticalOptions;

            bvHeadSelection.WidthRequest = frmHead.Width;
            bvHeadSelection.HeightRequest = frmHead.Height;
            bvHeadSelection.HorizontalOptions = frmHead.HorizontalOptions;
            bvHeadSelection.VerticalOptions = frmHead.VerticalOptions;

            bvHandsSelection.WidthRequest = frmHands.Width;
            bvHandsSelection.HeightRequest = frmHands.Height;
            bvHandsSelection.HorizontalOptions = frmHands.HorizontalOptions;
            bvHandsSelection.VerticalOptions = frmHands.VerticalOptions;

            bvFeetSelection.WidthRequest = frmFeet.Width;
            bvFeetSelection.HeightRequest = frmFeet.Height;
            bvFeetSelection.HorizontalOptions = frmFeet.HorizontalOptions;
            bvFeetSelection.VerticalOptions = frmFeet.VerticalOptions;

            bvBackBodySelection.WidthRequest = frmBackBody.Width;
            bvBackBodySelection.HeightRequest = frmBackBody.Height;
            bvBackBodySelection.HorizontalOptions = frmBackBody.HorizontalOptions;
            bvBackBodySelection.VerticalOptions = frmBackBody.VerticalOptions;
        }

        private void SetupTapGestureRecognizers()
        {
            // One recognizer is shared by all five grids; the handler tells them apart by
            // comparing sender by reference.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnBodyPartGridTapped;
            gridFrontBody.GestureRecognizers.Add(tapGestureRecognizer);
            gridHead.GestureRecognizers.Add(tapGestureRecognizer);
            gridHands.GestureRecognizers.Add(tapGestureRecognizer);
            gridFeet.GestureRecognizers.Add(tapGestureRecognizer);
            gridBackBody.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async Task OnClose(object sender, EventArgs eventArgs)
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void OnBodyPartGridTapped(object sender, EventArgs eventArgs)
        {
            string animationHandle = "fading";

            // Tapping the same region again hides its grid and shows it again, which restarts the
            // pulse.
            if (lastSelectedGrid != null)
            {
                lastSelectedGrid.IsVisible = false;
            }

            if (lastSelectedBoxView != null)
            {
                // Aborting under the same handle keeps only one pulse running at a time.
                lastSelectedBoxView.AbortAnimation(animationHandle);
            }

            if (sender == gridFrontBody)
            {
                lastSelectedGrid = gridFrontBodySelection;
                lastSelectedBoxView = bvFrontBodySelection;
                btnSelection.Text = IncidentManagementManager.Instance.FrontBody;
            }
            else if (sender == gridHead)
            {
                lastSelectedGrid = gridHeadSelection;
                lastSelectedBoxView = bvHeadSelection;
                btnSelection.Text = IncidentManagementManager.Instance.Head;
            }
            else if (sender == gridHands)
            {
                lastSelectedGrid = gridHandsSelection;
                lastSelectedBoxView = bvHandsSelection;
                btnSelection.Text = IncidentManagementManager.Instance.Hands;
            }
            else if (sender == gridFeet)
            {
                lastSelectedGrid = gridFeetSelection;
                lastSelectedBoxView = bvFeetSelection;
                btnSelection.Text = IncidentManagementManager.Instance.Feet;
            }
            else if (sender == gridBackBody)
            {
                lastSelectedGrid = gridBackBodySelection;
                lastSelectedBoxView = bvBackBodySelection;
                btnSelection.Text = IncidentManagementManager.Instance.BackBody;
            }

            lastSelectedGrid.IsVisible = true;
            // The pulse starts as a fade-out from 0.5. With the flag false, eased time t is turned
            // into 1 - t, so t=0 gives opacity 0.5 and t=1 gives 0.1.
            selectionAnimationIsFadingIn = false;
            lastSelectedBoxView.Opacity = selectionAnimationMaxOpacity;

            // The item is never disabled again on this page once a region has been chosen.
            BottomBar.EnableItem(nextItemIndex);

            // Runs at a 16 ms frame rate for 1000 ms with SinInOut easing; because the repeat
            // callback returns true, the pulse repeats until it is aborted.
            lastSelectedBoxView.Animate(animationHandle, (time) =>
            {
                OnSelectionAnimation(time);
            }, 16, selectionAnimationLength * 1000, Easing.SinInOut, OnSelectionAnimationFinished, OnSelectionAnimationRepeat);
        }

        public void OnSelection(object sender, EventArgs eventArgs)
        {
            // Builds the five region names from the manager so the list matches the labels that
            // OnBodyPartGridTapped writes to btnSelection.
            List<string> bodyParts = new List<string>
            {
                IncidentManagementManager.Instance.FrontBody,
                IncidentManagementManager.Instance.Head,
                IncidentManagementManager.Instance.Hands,
                IncidentManagementManager.Instance.Feet,
                IncidentManagementManager.Instance.BackBody
            };
            // Sorts with the default string comparer, so the list order follows the names
            // themselves, not the layout.
            bodyParts.Sort();
            listSelectionOverlay.InitializeAndShow(viewModel.SelectBodyPart, bodyParts, OnListSelection);
        }

        private void OnListSelection(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Null, blank and Cancel entries leave the current selection unchanged.
            if (eventArgs.SelectedItem is string bodyPart && !string.IsNullOrWhiteSpace(bodyPart) && !bodyPart.Equals(viewModel.Cancel))
            {
                Grid bodyPartGrid = null;
                // Matching uses the same manager strings as the list; a name that matches none of
                // them leaves bodyPartGrid null, and nothing happens.
                if (bodyPart.Equals(IncidentManagementManager.Instance.FrontBody))
                {
                    bodyPartGrid = gridFrontBody;
                }
                else if (bodyPart.Equals(IncidentManagementManager.Instance.Head))
                {
                    bodyPartGrid = gridHead;
                }
                else if (bodyPart.Equals(IncidentManagementManager.Instance.Hands))
                {
                    bodyPartGrid = gridHands;
                }
                else if (bodyPart.Equals(IncidentManagementManager.Instance.Feet))
                {
                    bodyPartGrid = gridFeet;
                }
                else if (bodyPart.Equals(IncidentManagementManager.Instance.BackBody))
                {
                    bodyPartGrid = gridBackBody;
                }

                if (bodyPartGrid != null)
                {
                    // Reuses the tap path with the grid as sender; null event args are fine
                    // because the handler never reads them.
                    OnBodyPartGridTapped(bodyPartGrid, null);
                }
            }
        }

        /// <summary>
        /// Maps the visible selection grid to its next page; the head region opens
        /// IncidentManagementFrontHeadSelectionPage.
        /// </summary>
        public async Task OnNext()
        {
            ContentPage page = null;
            if (lastSelectedGrid == gridFrontBodySelection)
            {
                page = new IncidentManagementFrontBodySelectionPage();
            }
            else if (lastSelectedGrid == gridBackBodySelection)
            {
                page = new IncidentManagementBackBodySelectionPage();
            }
            else if (lastSelectedGrid == gridHeadSelection)
            {
                page = new IncidentManagementFrontHeadSelectionPage();
            }
            else if (lastSelectedGrid == gridHandsSelection)
            {
                page = new IncidentManagementHandSelectionPage();
            }
            else if (lastSelectedGrid == gridFeetSelection)
            {
                page = new IncidentManagementFootSelectionPage();
            }

            // With no selection, page stays null and no navigation occurs.
            if (page != null)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(page);
            }
        }

        private void OnSelectionAnimation(double time)
        {
            // Example at eased time 0.25: when fading in, opacity is 0.1 + 0.4 × 0.25 = 0.2; when
            // fading out, time becomes 0.75 and opacity is 0.4.
            if (!selectionAnimationIsFadingIn)
            {
                time = 1 - time;
            }
            lastSelectedBoxView.Opacity = selectionAnimationMinOpacity + (selectionAnimationMaxOpacity - selectionAnimationMinOpacity) * time;
        }

        /// <summary>
        /// Snaps opacity to a bound chosen from the direction flag: 0.1 while the flag marks fading
        /// in and 0.5 otherwise, which are the start values of a fade-in and a fade-out cycle.
        /// </summary>
        private void OnSelectionAnimationFinished(double d, bool b)
        {
            if (selectionAnimationIsFadingIn)
            {
                lastSelectedBoxView.Opacity = selectionAnimationMinOpacity;
            }
            else
            {
                lastSelectedBoxView.Opacity = selectionAnimationMaxOpacity;
            }
        }

        private bool OnSelectionAnimationRepeat()
        {
            // Flipping the flag on every repeat makes cycles alternate 0.5→0.1, then 0.1→0.5, and
            // so on; returning true keeps Animate looping until the next tap aborts it.
            selectionAnimationIsFadingIn = !selectionAnimationIsFadingIn;
            return true;
        }
    }
}
