/*
 * Runs a password change screen: on first appearance it loads password policies, then tracks
 * whether the old, new and confirm entries are valid, updates the policy counters and a strength
 * meter overlay as the new password changes, and uploads the change through PasswordManager. Each
 * text change sets a validity flag and then calls CheckEnableBottomBar, so the submit button is
 * enabled only when all three flags are true. The bottom bar stays disabled and the view model
 * busy until the policies have loaded. The outcome is kept in a static flag that outlives the
 * page.
 */
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Password;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static quaveTix.Manager.Api.Response.SamResponse;

namespace quaveTix.UI.Views.Password {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PasswordChangePage : SEContentPage {
    /// <summary>
    /// Left and right margin, in device-independent units, given to the scroll view on an iPhone X
    /// in landscape.
    /// </summary>
    private const double MARGIN_IPHONEX = 40;

    private PasswordChangeViewModel viewModel;
    /// <summary>
    /// Makes the policy load run only on the first OnAppearing, not when the page reappears after
    /// another page is popped.
    /// </summary>
    private bool pageAlreadyAppeared = false;

    /// <summary>
    /// Static, so it can be read after this page is popped; each new page resets it to false and a
    /// submit sets it from the upload result.
    /// </summary>
    public static bool WasPasswordChangeSuccessful { get; set; }

    public PasswordChangePage() : base(hideLogoutButton: true, hideConnectivity: true) {
      WasPasswordChangeSuccessful = false;

      this.InitializeComponent();

      this.HideConnectivityStatusToolbarItem();

      this.viewModel = new PasswordChangeViewModel();

      this.BindingContext = this.viewModel;
      // Busy state and the disabled bar below are cleared only once OnAppearing has loaded the
      // policies.
      this.viewModel.IsBusy = true;

      this.Title = this.viewModel.LabelChangePassword;

      // The meter overlay width is a fraction of this layout's width, so a resize recomputes the
      // meter and policies.
      this.slPasswordMeter.SizeChanged += this.OnPasswordMeterSizeChanged;

      this.SetupBottomBar();
      this.BottomBar.Enable(false);
    }

    private void SetupBottomBar() {
      this.BottomBar.AddAsyncItem("ic_check_white_24dp", this.OnChangePassword);
    }

    protected override void OnSizeAllocated(double width, double height) {
      base.OnSizeAllocated(width, height);

      // In landscape (width greater than height) the scroll view is inset by MARGIN_IPHONEX on
      // both sides; in portrait the inset is removed.
      if (DeviceInfoManager.IsIphoneX()) {
        if (width > height) {
          this.scrollView.Margin = new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0);
        } else {
          this.scrollView.Margin = new Thickness(0);
        }
      }
    }

    protected override void OnAppearing() {
      base.OnAppearing();

      if (!this.pageAlreadyAppeared) {
        // If loading fails, an alert is shown and its callback pops the page, so the bar is never
        // enabled.
        Device.BeginInvokeOnMainThread(async () => {
          bool loadPolicies = await this.viewModel.LoadPasswordSettings();
          if (!loadPolicies) {
            DependencyService.Get<IMessageHelper>().DisplayAlert(this.viewModel.LabelError, this.viewModel.MessagePasswordPoliciesError, this.viewModel.LabelOk, null, async (confirmed) => {
              await this.Navigation.PopAsync();
            });
          } else {
            this.UpdatePolicies(true);

            this.viewModel.IsBusy = false;
            this.BottomBar.Enable(true);
          }
        });
      }

      // Set right after queuing the load, so a quick second appearance does not queue another load
      // while the first is still pending.
      pageAlreadyAppeared = true;
    }

    private async Task OnChangePassword() {
      // Needed because OnConfirmPasswordCompleted calls this directly, even when the bottom bar is
      // disabled.
      if (!this.viewModel.IsOldPasswordValid || !this.viewModel.IsNewPasswordValid || !this.viewModel.IsConfirmPasswordValid) {
        return;
      }

      this.BottomBar.Enable(false);
      this.viewModel.IsBusy = true;

      // we never want the loading animation to be so brief that it can't be shown to the user
      // otherwise it can appear to the user that nothing is happening
      await Task.Delay(100);

      SamResponse updateResponse = await PasswordManager.Instance.Upload(this.viewModel.OldPassword, this.viewModel.NewPassword, this.viewModel.ConfirmPassword);

      WasPasswordChangeSuccessful = updateResponse.Success;

      // Passes the negation of Success, so true is passed when the upload failed.
      this.viewModel.UpdateUser(!updateResponse.Success);

      // The alert is not awaited: the bar is re-enabled straight away, and only the callback pops
      // the page, and only on success.
      DependencyService.Get<IMessageHelper>().DisplayAlert(
        updateResponse.Success ? this.viewModel.LabelInfo : this.viewModel.LabelError,
        updateResponse.Message,
        this.viewModel.LabelOk, null, async (confirmed) => {
          if (updateResponse.Success) {
            await this.Navigation.PopAsync();
          }
        });

      this.BottomBar.Enable(true);
      this.viewModel.IsBusy = false;
    }

    private void UpdatePasswordMeter() {
      double calculatedStrength = PasswordManager.Instance.CalculateStrength(this.viewModel.NewPassword);
      // minimum of 1 so the overlay is full width when password length is 0
      double calculatedRatio = calculatedStrength > 0 ? 1 - calculatedStrength : 1;

      double previousWidth = this.bvPasswordMeterOverlay.WidthRequest;
      double newWidth = this.slPasswordMeter.Width * calculatedRatio;
      // While the overlay has no positive width yet, the width is set directly; after that,
      // changes are animated over 100 ms.
      if (previousWidth > 0) {
        this.bvPasswordMeterOverlay.Animate(this.bvPasswordMeterOverlay.Id.ToString(), (time) => {
          this.OnPasswordMeterAnimation(time, previousWidth, newWidth);
        }, length: 100, easing: Easing.SinInOut, finished: (d, b) => {
          this.OnPasswordMeterAnimationFinished(newWidth);
        });
      } else {
        this.bvPasswordMeterOverlay.WidthRequest = newWidth;
      }
    }

    private void OnPasswordMeterAnimation(double time, double previousWidth, double newWidth) {
      double widthDiff = newWidth - previousWidth;

      // Linear step between the two widths: from 100 to 40 at time 0.5, the width is 100 + (-60 ×
      // 0.5) = 70.
      this.bvPasswordMeterOverlay.WidthRequest = previousWidth + (widthDiff * time);
    }

    private void UpdatePolicies(bool initialize = false) {
      // Without requirements, the new password is valid if it is not blank; on initialization
      // CheckPolicies still runs so the minimums get filled in.
      if (!initialize && !this.viewModel.AreRequirementsPresent) {
        this.viewModel.IsNewPasswordValid = !string.IsNullOrWhiteSpace(this.viewModel.NewPassword);
        return;
      }

      PasswordManager.PolicyResult result = PasswordManager.Instance.CheckPolicies(this.viewModel.NewPassword);

      if (initialize) {
        this.viewModel.MinLength = result.LengthCondition;
        // Requirements are keyed by regex pattern; a pattern missing from the result means a
        // minimum of 0.
        this.viewModel.MinNumUpperCase = result.VariationConditions.TryGetValue("[A-Z]", out int uppercase) ? uppercase : 0;
        this.viewModel.MinNumLowerCase = result.VariationConditions.TryGetValue("[a-z]", out int lowercase) ? lowercase : 0;
        this.viewModel.MinNumNumbers = result.VariationConditions.TryGetValue("\\d", out int numbers) ? numbers : 0;
        this.viewModel.MinNumSpecialCharacters = result.VariationConditions.TryGetValue("\\W", out int nonWord) ? nonWord : 0;
      }

      // Current counts for the typed password, read with the same pattern keys as the minimums and
      // defaulting to 0.
      this.viewModel.Length = result.LengthResult;
      this.viewModel.NumUpperCase = result.VariationResults.TryGetValue("[A-Z]", out int upper) ? upper : 0;
      this.viewModel.NumLowerCase = result.VariationResults.TryGetValue("[a-z]", out int lower) ? lower : 0;
      this.viewModel.NumNumbers = result.VariationResults.TryGetValue("\\d", out int number) ? number : 0;
      this.viewModel.NumSpecialCharacters = result.VariationResults.TryGetValue("\\W", out int non) ? non : 0;

      this.viewModel.IsNewPasswordValid = !string.IsNullOrWhiteSpace(this.viewModel.NewPassword) && result.IsValid;
    }

    private void OnPasswordMeterAnimationFinished(double newWidth) {
      // Sets the exact target width once the animation ends.
      this.bvPasswordMeterOverlay.WidthRequest = newWidth;
    }

    private void OnOldPasswordCompleted(object sender, EventArgs eventArgs) {
      this.entryNewPassword.Focus();
    }

    private void OnNewPasswordCompleted(object sender, EventArgs eventArgs) {
      this.entryConfirmPassword.Focus();
    }

    void OnConfirmPasswordCompleted(object sender, EventArgs eventArgs) {
      // Pressing completion on the confirm entry submits the form; the validity guard in
      // OnChangePassword still applies.
      Device.BeginInvokeOnMainThread(async () => {
        await this.OnChangePassword();
      });
    }

    private void OnShowHideOldPassword(object sender, EventArgs eventArgs) {
      this.viewModel.IsOldPasswordVisible = !this.viewModel.IsOldPasswordVisible;
    }

    private void OnShowHideNewPassword(object sender, EventArgs eventArgs) {
      this.viewModel.IsNewPasswordVisible = !this.viewModel.IsNewPasswordVisible;
    }

    private void OnShowHideConfirmPassword(object sender, EventArgs eventArgs) {
      this.viewModel.IsConfirmPasswordVisible = !this.viewModel.IsConfirmPasswordVisible;
    }

    private void OnOldPasswordChanged(object sender, TextChangedEventArgs eventArgs) {
      this.viewModel.IsOldPasswordValid = !string.IsNullOrWhiteSpace(this.viewModel.OldPassword);

      this.CheckEnableBottomBar();
    }

    private void OnNewPasswordChanged(object sender, TextChangedEventArgs eventArgs) {
      this.UpdatePasswordMeter();
      this.UpdatePolicies();
      // Confirm validity depends on IsNewPasswordValid, so it is re-evaluated whenever the new
      // password changes.
      this.OnConfirmPasswordChanged(sender, eventArgs);
    }

    private void OnConfirmPasswordChanged(object sender, TextChangedEventArgs eventArgs) {
      // A matching confirmation only counts if the new password itself is valid.
      this.viewModel.IsConfirmPasswordValid = this.viewModel.IsNewPasswordValid && this.viewModel.NewPassword == this.viewModel.ConfirmPassword;

      this.CheckEnableBottomBar();
    }

    private void OnPasswordMeterSizeChanged(object sender, EventArgs eventArgs) {
      // Replays a new-password change with the current text as both old and new value, so the
      // meter and policies use the new layout width.
      this.OnNewPasswordChanged(this, new TextChangedEventArgs(this.viewModel.NewPassword, this.viewModel.NewPassword));
    }

    private void CheckEnableBottomBar() {
      // All three flags must be true; any false flag disables submitting.
      bool enableBottomBar = this.viewModel.IsOldPasswordValid && this.viewModel.IsNewPasswordValid && this.viewModel.IsConfirmPasswordValid;

      this.BottomBar.Enable(enableBottomBar);
    }
  }
}
