/*
 * Base page for choosing an injured body part, either by tapping box views laid over an image or
 * by picking from a list overlay. A subclass passes its layout elements to InitializeComponents,
 * which builds the overlays, view model, bottom-bar check item and header, and then calls the
 * subclass's SetupBoxViewDictionary to register the tappable boxes. Both selection paths end in
 * OnBodyPartGridTapped, which stores the part in the view model, labels the selection button,
 * enables the check item and animates the matching box. The check item opens the injury type
 * selection, whose confirmation pops the body-part pages off the modal stack; size changes rescale
 * the image to fit its frame.
 */
namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
  #region Usings

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using Manager;
  using quaveTix.Models.IncidentManagement;
  using ViewModel.IncidentManagement.BodyPartSelection;
  using Xamarin.Forms;
  using DeviceInfoManager = Core.DeviceInfoManager;

  #endregion


  /// <summary>
  /// Subclasses supply the box-to-description mapping through SetupBoxViewDictionary; everything
  /// else about selection and navigation lives here.
  /// </summary>
  public abstract class IncidentManagementBodyPartSelectionPage : SEContentPage
  {
    #region Constructors

    protected IncidentManagementBodyPartSelectionPage()
      : base(false,
             true)
    {
    }


    #endregion


    #region Methods

    /// <summary>
    /// Must run before the page is shown, because the size and tap handlers use the stored elements
    /// and dictionaries; Content must already be a Grid or the cast below fails.
    /// </summary>
    protected void InitializeComponents(Grid gridImageSelection,
                                        CustomViews.ButtonContentView btnSelection,
                                        Image imgImage,
                                        Frame frmImage,
                                        Frame frmImageSelection)
    {
      this.gridImageSelection = gridImageSelection;
      this.btnSelection       = btnSelection;
      this.imgImage           = imgImage;
      this.frmImage           = frmImage;
      this.frmImageSelection  = frmImageSelection;

      // Shared host for the injury type view and list overlay, spanning rows 1 and 2 so they cover
      // the image area below the header.
      Grid gridInformation = new Grid
      {
        VerticalOptions   = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        InputTransparent  = true
      };
      gridInformation.SetValue(Grid.RowProperty,
                               1);
      gridInformation.SetValue(Grid.RowSpanProperty,
                               2);

      (Content as Grid).Children.Add(gridInformation);

      // Taps on the image selection grid are routed to OnBodyPartGridTapped, the same handler the
      // list overlay uses.
      animationManager = new IncidentManagementAnimationManager(this.gridImageSelection,
                                                                OnBodyPartGridTapped);

      typeSelectionContentView = new IncidentManagementInjuryTypeSelectionContentView(gridInformation);
      listSelectionOverlay     = new CustomViews.ListSelectionOverlayContentView(gridInformation);

      boxViews       = new SortedDictionary<string, BoxView>();
      viewModel      = new IncidentManagementBodyPartSelectionViewModel();
      BindingContext = viewModel;

      this.btnSelection.Tapped += OnSelection;

      // The index returned here is kept so OnBodyPartGridTapped can enable the item later; it
      // stays disabled until a body part has been chosen.
      BottomBar.SetRowIndex(2);
      nextItemIndex = BottomBar.AddAsyncItem("ic_check_white_24dp",
                                             OnNext);
      BottomBar.DisableItem(nextItemIndex);

      // The dictionary is created above, so AddSelectionBoxView calls made from the subclass hook
      // have somewhere to store their boxes.
      SetupBoxViewDictionary();
      SetupHeaderBar();
    }


    private void SetupHeaderBar()
    {
      StackLayout slHeader = new StackLayout
      {
        BackgroundColor   = quaveTix.Helper.Colors.SAM_CDC,
        VerticalOptions   = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Orientation       = StackOrientation.Horizontal,
        Padding           = topPaddingDefault
      };

      // iPhone X gets a 40-unit top padding instead of 10 to clear the notch area.
      if (DeviceInfoManager.IsIphoneX())
      {
        slHeader.Padding = topPaddingIphoneX;
      }

      Image imgBack = new Image
      {
        Source            = "ic_navigate_before_white",
        WidthRequest      = 50,
        HorizontalOptions = LayoutOptions.StartAndExpand,
        VerticalOptions   = LayoutOptions.CenterAndExpand,
        Margin            = new Thickness(5,
                                          0,
                                          0,
                                          0)
      };
      TapGestureRecognizer backRecognizer = new TapGestureRecognizer();
      backRecognizer.Tapped += async (sender,
                                      eventArgs) => await OnBack();
      imgBack.GestureRecognizers.Add(backRecognizer);

      Label labelTitle = new Label
            {
              Text              = viewModel.Title,
              TextColor         = Color.White,
              VerticalOptions   = LayoutOptions.CenterAndExpand,
              HorizontalOptions = LayoutOptions.CenterAndExpand,
              FontAttributes    = FontAttributes.Bold
            };

      Image imgCancel = new Image
                        {
                          Source            = "ic_Fenster_schliessen_white",
                          WidthRequest      = 50,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions   = LayoutOptions.CenterAndExpand,
                          Margin            = new Thickness(0,
                                                            0,
                                                            5,
                                                            0)
                        };
      TapGestureRecognizer cancelRecognizer = new TapGestureRecognizer();
      cancelRecognizer.Tapped += async (sender,
                                        eventArgs) => await OnCancel();
      imgCancel.GestureRecognizers.Add(cancelRecognizer);

      slHeader.Children.Add(imgBack);
      slHeader.Children.Add(labelTitle);
      slHeader.Children.Add(imgCancel);

      // The header goes in row 0, column 0, directly above the overlay grid that starts at row 1.
      if (Content is Grid layout)
      {
        layout.Children.Add(slHeader,
                            0,
                            0);
      }
    }

    /// <summary>
    /// Shows the injury type choice for the current body part; OnInjuryTypeSelectionOk runs on
    /// confirmation. The zero delay completes at once and only gives the async method something to
    /// await.
    /// </summary>
    public virtual async Task OnNext()
    {
      typeSelectionContentView.Show(viewModel.BodyPart,
                                    OnInjuryTypeSelectionOk,
                                    null);
      await Task.Delay(0);
    }

    protected override void OnSizeAllocated(double width,
                                            double height)
    {
      base.OnSizeAllocated(width,
                           height);
      SetupImageElements(height > width);
    }

    /// <summary>
    /// Scales the image along its longer requested side to fill the frame and keeps the aspect
    /// ratio, e.g. a 200x400 request in a frame 600 high becomes 300x600; a 400x200 request in a
    /// frame 300 wide becomes 300x150.
    /// </summary>
    private void SetupImageElements(bool portraitMode)
    {
      sizeAllocated = true;
      if (imgImage.HeightRequest > imgImage.WidthRequest)
      {
        double tempWidth = imgImage.HeightRequest;
        imgImage.HeightRequest = frmImage.Height;
        imgImage.WidthRequest  = frmImage.Height / tempWidth * imgImage.WidthRequest;
      }
      else
      {
        double tempHeight = imgImage.WidthRequest;
        imgImage.WidthRequest  = frmImage.Width;
        imgImage.HeightRequest = frmImage.Width / tempHeight * imgImage.HeightRequest;
      }
      // The selection frame is sized to match the image, so boxes placed in it line up with the
      // drawing.
      frmImageSelection.WidthRequest  = imgImage.WidthRequest;
      frmImageSelection.HeightRequest = imgImage.HeightRequest;
    }


    /// <summary>
    /// A null page is ignored; otherwise it is pushed as an animated modal.
    /// </summary>
    protected async Task PushPage(Page page)
    {
      if (page != null)
      {
        await Application.Current.MainPage.Navigation.PushModalAsync(page,
                                                                     true);
      }
    }


    protected async Task OnBack()
    {
      await Application.Current.MainPage.Navigation.PopModalAsync();
    }

    protected async Task OnCancel()
    {
      // The stack is copied first so popping does not change the collection being enumerated. Each
      // matching page causes one pop of the top modal, so the number of pops equals the number of
      // matches, not their positions. The BaseType check matches only direct subclasses of this
      // class.
      foreach (Page page in Application.Current.MainPage.Navigation.ModalStack.ToArray())
      {
        if (page is IncidentManagementInitialBodyPartSelectionPage ||
            page.GetType().BaseType == typeof(IncidentManagementBodyPartSelectionPage))
        {
          await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
      }
    }

    protected void OnInjuryTypeSelectionOk()
    {
      // The confirmation callback may arrive off the UI thread, so the modal pops are marshalled
      // onto the main thread.
      Device.BeginInvokeOnMainThread(async () =>
                                     {
                                       await OnCancel();
                                     });
    }


    private void OnBodyPartGridTapped(object      sender,
                                      EventArgs eventArgs)
    {
      KeyValuePair<string, BoxView> kvp;
      // List overlay selections arrive as SelectedItemChangedEventArgs carrying a body part; box
      // taps arrive with the tapped BoxView as sender. Placeholder parts built in OnSelection have
      // no id, so the lookup falls back to labelDefault, which is also a dictionary key.
      if (eventArgs is SelectedItemChangedEventArgs selectedItemChangedEventArgs)
      {
        RIncidentManagementBodyPart bodyPart =
          selectedItemChangedEventArgs.SelectedItem as RIncidentManagementBodyPart;

        if (!string.IsNullOrWhiteSpace(bodyPart.id))
        {
          kvp = boxViews.FirstOrDefault(x => x.Key.Equals(bodyPart.id));
        }
        else
        {
          kvp = boxViews.FirstOrDefault(x => x.Key.Equals(bodyPart.labelDefault));
        }
      }
      else
      {
        kvp = boxViews.FirstOrDefault(x => x.Value == sender);
      }

      // When the manager has no body part for the key, the button shows the raw description key
      // instead.
      viewModel.BodyPart = IncidentManagementManager.Instance.GetBodyPart(kvp.Key);
      if (viewModel.BodyPart != null)
      {
        btnSelection.Text = viewModel.BodyPart.ToString();
      }
      else
      {
        btnSelection.Text = kvp.Key;
      }

      BottomBar.EnableItem(nextItemIndex);
      animationManager.Animate(kvp.Value);
    }


    private void OnSelection(object      sender,
                             EventArgs eventArgs)
    {
      // Every registered box key gets an entry; keys unknown to the manager become placeholders
      // holding only labelDefault so they can still be chosen.
      List<RIncidentManagementBodyPart> bodyParts = new List<RIncidentManagementBodyPart>();
      foreach (string labelDefault in boxViews.Keys)
      {
        RIncidentManagementBodyPart rIncidentManagementBodyParts =
          IncidentManagementManager.Instance.GetBodyPart(labelDefault);

        if (rIncidentManagementBodyParts != null)
        {
          bodyParts.Add(rIncidentManagementBodyParts);
        }
        else
        {
          rIncidentManagementBodyParts = new RIncidentManagementBodyPart
                                         {
                                           labelDefault = labelDefault
                                         };
          bodyParts.Add(rIncidentManagementBodyParts);
        }
      }

      // Entries are listed in display-text order, and a selection goes back through
      // OnBodyPartGridTapped like a box tap.
      listSelectionOverlay.InitializeAndShow(viewModel.SelectBodyPart,
                                             bodyParts.OrderBy(p => p.ToString()),
                                             OnBodyPartGridTapped,
                                             false,
                                             null,
                                             null);
    }

    /// <summary>
    /// Registers a named BoxView under a description; unknown names are skipped and the first
    /// registration for a description wins.
    /// </summary>
    public void AddSelectionBoxView(string boxViewName,
                                    string description)
    {
      BoxView findByName = this.FindByName<BoxView>(boxViewName);
      if (findByName != null && !boxViews.ContainsKey(description))
      {
        boxViews[description] = findByName;
      }
    }

    #endregion


    #region Fields

    protected IncidentManagementBodyPartSelectionViewModel viewModel;
    protected IncidentManagementAnimationManager            animationManager;
    protected IncidentManagementInjuryTypeSelectionContentView      typeSelectionContentView;
    protected CustomViews.ListSelectionOverlayContentView listSelectionOverlay;

    /// <summary>
    /// Keyed by description, which doubles as the body part lookup key for
    /// IncidentManagementManager.
    /// </summary>
    protected SortedDictionary<string, BoxView> boxViews;
    /// <summary>
    /// Set once SetupImageElements has run and never cleared, so subclasses can tell whether the
    /// image has been sized.
    /// </summary>
    protected bool                              sizeAllocated;

    private Grid gridImageSelection;
    private CustomViews.ButtonContentView btnSelection;
    private Image imgImage;
    private Frame frmImage;
    private Frame frmImageSelection;

    /// <summary>
    /// Header padding for ordinary devices: 10 units top and bottom.
    /// </summary>
    private readonly Thickness topPaddingDefault = new Thickness(0,
                                                                 10,
                                                                 0,
                                                                 10);

    private readonly Thickness topPaddingIphoneX = new Thickness(0,
                                                                 40,
                                                                 0,
                                                                 10);

    /// <summary>
    /// Bottom-bar index of the check item, returned by AddAsyncItem.
    /// </summary>
    private int nextItemIndex;

    #endregion


    #region Abstracts

    /// <summary>
    /// Called at the end of InitializeComponents setup, after boxViews exists; implementations
    /// register their boxes here via AddSelectionBoxView.
    /// </summary>
    protected abstract void SetupBoxViewDictionary();

    #endregion
  }
}
