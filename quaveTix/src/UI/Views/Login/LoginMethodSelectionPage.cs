/*
 * Builds the login page in code, binding labels, switches and entries by path to the
 * BindingContext, with a settings overlay spanning all rows.
 */
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Login
{
    public partial class LoginMethodSelectionPage : ContentPage
    {
        /// <summary>
        /// Set in InitializeComponent, which registers each by name and fills an unset StyleId.
        /// </summary>
        private Grid gridRoot;
        private Grid gridSammy;
        private Switch swFixedUrl;
        private Entry entryFixedUrl;
        private Entry entryTimeout;
        private StackLayout slTerminalMode;
        private Entry entryPin;

        void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            var boolToDoubleConverter = new BoolToDoubleConverter();
            var accentColor = (Color)Application.Current.Resources["AccentColor"];

            Resources = new ResourceDictionary();
            Resources.Add("inverseBoolConverter", inverseBoolConverter);
            Resources.Add("boolToDoubleConverter", boolToDoubleConverter);
            AutomationId = "LoginMethodSelectionPageRoot";

            gridRoot = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
            };
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Star) });
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Star) });
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            // Header image
            gridSammy = new Grid();
            gridSammy.Children.Add(new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Source = "sammy_top",
            });
            gridRoot.Children.Add(gridSammy);

            // Login method selection
            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 20, 0),
            };
            Grid.SetRow(scrollView, 1);
            scrollView.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");

            var gridMain = new Grid { VerticalOptions = LayoutOptions.Center };
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var lblLoginMethod = new Label
            {
                AutomationId = "TestLabelWelcomePage",
                Margin = new Thickness(10),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumnSpan(lblLoginMethod, 2);
            lblLoginMethod.SetBinding(Label.TextProperty, "LabelSelectLoginMethod");
            lblLoginMethod.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");
            gridMain.Children.Add(lblLoginMethod);

            var loginFrame = new Frame
            {
                AutomationId = "uiTestLoginFrameManualLogin",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Color.Black,
                CornerRadius = 10,
                HasShadow = true,
                Margin = new Thickness(5, 5, 5, 0),
                Padding = new Thickness(0),
            };
            Grid.SetRow(loginFrame, 1);
            var loginTap = new TapGestureRecognizer();
            loginTap.Tapped += OnLoginTapped;
            loginFrame.GestureRecognizers.Add(loginTap);

            var gridLoginMethodDescription = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                InputTransparent = true,
            };
            gridLoginMethodDescription.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLoginMethodDescription.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLoginMethodDescription.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                HeightRequest = 80,
                Source = "login",
            });
            var lblLoginMethodDescription = new AutoFontSizeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(lblLoginMethodDescription, 1);
            lblLoginMethodDescription.SetBinding(Label.TextProperty, "LabelManually");
            gridLoginMethodDescription.Children.Add(lblLoginMethodDescription);
            loginFrame.Content = gridLoginMethodDescription;
            gridMain.Children.Add(loginFrame);

            var loginScanFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Color.Black,
                CornerRadius = 10,
                HasShadow = true,
                Margin = new Thickness(5, 5, 5, 0),
                Padding = new Thickness(0),
            };
            Grid.SetRow(loginScanFrame, 1);
            Grid.SetColumn(loginScanFrame, 1);
            var qrCodeTap = new TapGestureRecognizer();
            qrCodeTap.Tapped += OnQrCodeTapped;
            loginScanFrame.GestureRecognizers.Add(qrCodeTap);

            var gridQrCode = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                Padding = new Thickness(20),
            };
            gridQrCode.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQrCode.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQrCode.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                HeightRequest = 80,
                Source = "qr_code",
            });
            var lblLoginScanMethodDescription = new AutoFontSizeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(lblLoginScanMethodDescription, 1);
            lblLoginScanMethodDescription.SetBinding(Label.TextProperty, "LabelQRCode");
            gridQrCode.Children.Add(lblLoginScanMethodDescription);
            loginScanFrame.Content = gridQrCode;
            gridMain.Children.Add(loginScanFrame);

            var gridButtons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 20, 10, 0),
            };
            Grid.SetRow(gridButtons, 2);
            Grid.SetColumnSpan(gridButtons, 2);
            gridButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("UrlValidator.IsBusy", converter: inverseBoolConverter));
            var btnPrivacy = new ButtonContentView();
            btnPrivacy.Tapped += OnPrivacyButtonTapped;
            btnPrivacy.SetValue(ButtonContentView.IsHorizontallyExpandedProperty, "true");
            btnPrivacy.SetBinding(ButtonContentView.TextProperty, "LabelPrivacy");
            btnPrivacy.SetBinding(VisualElement.IsVisibleProperty, "IsPrivacyButtonVisible");
            gridButtons.Children.Add(btnPrivacy);
            gridMain.Children.Add(gridButtons);

            var gridContactUs = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 20),
            };
            Grid.SetRow(gridContactUs, 3);
            Grid.SetColumnSpan(gridContactUs, 2);
            var btnNotACustomer = new ButtonContentView();
            btnNotACustomer.Tapped += OnContactTapped;
            btnNotACustomer.SetValue(ButtonContentView.IsHorizontallyExpandedProperty, "true");
            btnNotACustomer.SetBinding(ButtonContentView.TextProperty, "LabelNotACustomerYet");
            btnNotACustomer.SetValue(ButtonContentView.ColorProperty, "Positive");
            gridContactUs.Children.Add(btnNotACustomer);
            gridMain.Children.Add(gridContactUs);

            var progress = new ActivityIndicator
            {
                Margin = new Thickness(10, 20, 10, 20),
                Color = accentColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(progress, 2);
            Grid.SetColumnSpan(progress, 2);
            progress.SetValue(VisualElement.WidthRequestProperty, MARGIN_IPHONEX);
            progress.SetValue(VisualElement.HeightRequestProperty, MARGIN_IPHONEX);
            progress.SetBinding(VisualElement.IsVisibleProperty, "UrlValidator.IsBusy");
            progress.SetBinding(ActivityIndicator.IsRunningProperty, "UrlValidator.IsBusy");
            gridMain.Children.Add(progress);

            scrollView.Content = gridMain;
            gridRoot.Children.Add(scrollView);

            // Busy indicator
            var isBusy = new ActivityIndicator
            {
                Color = accentColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(isBusy, 1);
            isBusy.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            isBusy.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            gridRoot.Children.Add(isBusy);

            // Footer with build number and settings button
            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = accentColor,
                Padding = new Thickness(20, 10, 20, 10),
            };
            Grid.SetRow(footer, 3);
            var lblBuildNumber = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White,
            };
            lblBuildNumber.SetBinding(Label.TextProperty, "AppBuildNumber");
            footer.Children.Add(lblBuildNumber);
            var imgSettings = new ColorImageView
            {
                WidthRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            imgSettings.SetValue(ColorImageView.ForegroundProperty, Color.White);
            imgSettings.SetValue(ColorImageView.SourceProperty, "settings");
            var settingsTap = new TapGestureRecognizer();
            settingsTap.Tapped += OnSettingsTapped;
            imgSettings.GestureRecognizers.Add(settingsTap);
            footer.Children.Add(imgSettings);
            gridRoot.Children.Add(footer);

            // Settings overlay
            var settingsOverlay = new ContentView();
            settingsOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsSettingsOverlayVisible");
            Grid.SetRow(settingsOverlay, 0);
            Grid.SetRowSpan(settingsOverlay, 4);

            var popupInnerArea = new Grid { BackgroundColor = Color.Transparent };
            popupInnerArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            popupInnerArea.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            var overlayBackground = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Opacity = 0.5,
            };
            Grid.SetRow(overlayBackground, 0);
            popupInnerArea.Children.Add(overlayBackground);

            var settingsFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                HasShadow = true,
                Margin = new Thickness(20),
                CornerRadius = 10,
            };
            Grid.SetRow(settingsFrame, 0);

            var settingsGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            var settingsStack = new StackLayout { Orientation = StackOrientation.Vertical };

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
            };
            var btnCloseSettings = new ContentView { WidthRequest = 40, HeightRequest = 40 };
            var closeSettingsTap = new TapGestureRecognizer();
            closeSettingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseSettingsCommand");
            btnCloseSettings.GestureRecognizers.Add(closeSettingsTap);
            var imgCloseSettings = new ColorImageView
            {
                Margin = new Thickness(2, 2, 2, 2),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Scale = 1,
            };
            imgCloseSettings.SetValue(ColorImageView.SourceProperty, "ic_Fenster_schliessen");
            imgCloseSettings.SetValue(ColorImageView.ForegroundProperty, Colors.ButtonNegativeBackgroundColor);
            btnCloseSettings.Content = imgCloseSettings;
            headerStack.Children.Add(btnCloseSettings);

            var lblSettings = new AutoFontSizeLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5, 0, 5, 0),
                FontAttributes = FontAttributes.Bold,
            };
            lblSettings.SetBinding(Label.TextProperty, "LabelSettings");
            headerStack.Children.Add(lblSettings);

            var btnStoreSettings = new ContentView { WidthRequest = 40, HeightRequest = 40 };
            var storeSettingsTap = new TapGestureRecognizer();
            storeSettingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "StoreSettingsCommand");
            btnStoreSettings.GestureRecognizers.Add(storeSettingsTap);
            btnStoreSettings.Content = new Image
            {
                Margin = new Thickness(2, 2, 2, 2),
                Source = "ic_done",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Scale = 1,
            };
            headerStack.Children.Add(btnStoreSettings);
            settingsStack.Children.Add(headerStack);

            settingsStack.Children.Add(new BoxView
            {
                BackgroundColor = Color.Black,
                HeightRequest = 1,
                Margin = new Thickness(0, 5, 0, 20),
            });

            var urlValidatorIndicator = new ActivityIndicator
            {
                Color = accentColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            urlValidatorIndicator.SetBinding(VisualElement.IsVisibleProperty, "UrlValidator.IsBusy");
            urlValidatorIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "UrlValidator.IsBusy");
            settingsStack.Children.Add(urlValidatorIndicator);

            var settingsContent = new StackLayout();
            settingsContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("UrlValidator.IsBusy", converter: inverseBoolConverter));

            // Fixed url
            var fixedUrlSection = new StackLayout { Orientation = StackOrientation.Vertical };
            var fixedUrlRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            fixedUrlRow.Children.Add(CreateSettingsIcon("ic_ort_grau"));
            fixedUrlRow.Children.Add(CreateSettingsLabel("LabelFixedUrlOn"));
            swFixedUrl = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            swFixedUrl.SetBinding(Switch.IsToggledProperty, "IsFixedUrlEnabled");
            swFixedUrl.Toggled += OnIsFixedUrlEnabledToggled;
            fixedUrlRow.Children.Add(swFixedUrl);
            fixedUrlSection.Children.Add(fixedUrlRow);

            var fixedUrlEntryRow = new StackLayout { Orientation = StackOrientation.Vertical };
            fixedUrlEntryRow.SetBinding(VisualElement.IsVisibleProperty, "IsFixedUrlEnabled");
            entryFixedUrl = CreateSettingsEntry("LabelUrlPlaceholder", "FixedUrl", Keyboard.Url);
            fixedUrlEntryRow.Children.Add(CreateEntryFrame(entryFixedUrl));
            fixedUrlSection.Children.Add(fixedUrlEntryRow);
            settingsContent.Children.Add(fixedUrlSection);

            settingsContent.Children.Add(CreateSeparator());

            // Login timeout
            var timeoutRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            timeoutRow.Children.Add(CreateSettingsIcon("ic_vorwarnzeit_grau"));
            timeoutRow.Children.Add(CreateSettingsLabel("LabelLoginTimeoutOn"));
            var swTimeout = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            swTimeout.SetBinding(Switch.IsToggledProperty, "IsTimeoutEnabled");
            swTimeout.Toggled += OnIsTimeoutEnabledToggled;
            timeoutRow.Children.Add(swTimeout);
            settingsContent.Children.Add(timeoutRow);

            var lblAutoLogoutAlert = new Label
            {
                TextColor = Colors.ButtonNegativeBackgroundColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };
            lblAutoLogoutAlert.SetBinding(VisualElement.IsVisibleProperty, "IsTimeoutEnabled");
            lblAutoLogoutAlert.SetBinding(Label.TextProperty, "MessageAutoLogoutAlert");
            settingsContent.Children.Add(lblAutoLogoutAlert);

            var timeoutEntryRow = new StackLayout { Orientation = StackOrientation.Vertical };
            timeoutEntryRow.SetBinding(VisualElement.IsVisibleProperty, "IsTimeoutEnabled");
            entryTimeout = CreateSettingsEntry("LabelTimeoutPlaceholder", "Timeout", Keyboard.Numeric);
            timeoutEntryRow.Children.Add(CreateEntryFrame(entryTimeout));
            settingsContent.Children.Add(timeoutEntryRow);

            // Terminal mode
            slTerminalMode = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
            };
            slTerminalMode.Children.Add(CreateSeparator());
            var terminalModeWrapper = new StackLayout { Orientation = StackOrientation.Vertical };
            var terminalModeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            terminalModeRow.Children.Add(CreateSettingsIcon("ic_beschreibung_grau"));
            terminalModeRow.Children.Add(CreateSettingsLabel("LabelTerminalModeOn"));
            var swTerminalMode = new Switch
            {
                StyleId = "swTerminalMode",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            swTerminalMode.SetBinding(Switch.IsToggledProperty, "IsTerminalModeEnabled");
            terminalModeRow.Children.Add(swTerminalMode);
            terminalModeWrapper.Children.Add(terminalModeRow);
            slTerminalMode.Children.Add(terminalModeWrapper);
            settingsContent.Children.Add(slTerminalMode);

            settingsContent.Children.Add(CreateSeparator());

            // Pin lock
            var pinRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            pinRow.Children.Add(CreateSettingsIcon("password"));
            pinRow.Children.Add(CreateSettingsLabel("LabelLockSettingsOn"));
            var swPin = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            swPin.SetBinding(Switch.IsToggledProperty, "IsPinEnabled");
            swPin.Toggled += OnIsPinEnabledToggled;
            pinRow.Children.Add(swPin);
            settingsContent.Children.Add(pinRow);

            var pinEntrySection = new StackLayout { Orientation = StackOrientation.Vertical };
            pinEntrySection.SetBinding(VisualElement.IsVisibleProperty, "IsPinEnabled");
            var pinEntryRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };
            entryPin = CreateSettingsEntry("LabelPinPlaceholder", "Pin", null);
            entryPin.SetBinding(Entry.IsPasswordProperty, new Binding("IsPinVisible", converter: inverseBoolConverter));
            pinEntryRow.Children.Add(CreateEntryFrame(entryPin));

            var btnShowHidePin = new StackLayout
            {
                WidthRequest = 45,
                HeightRequest = 45,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            var showHidePinTap = new TapGestureRecognizer();
            showHidePinTap.Tapped += OnShowHidePin;
            btnShowHidePin.GestureRecognizers.Add(showHidePinTap);
            var imgShowHidePin = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            imgShowHidePin.SetBinding(Image.SourceProperty, "ShowHidePinImageSource");
            btnShowHidePin.Children.Add(imgShowHidePin);
            pinEntryRow.Children.Add(btnShowHidePin);
            pinEntrySection.Children.Add(pinEntryRow);
            settingsContent.Children.Add(pinEntrySection);

            settingsContent.Children.Add(CreateSeparator());

            // Connection test
            var connectionTestRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            connectionTestRow.SetBinding(VisualElement.IsVisibleProperty, "IsConnectionTestOptionVisible");
            connectionTestRow.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "outline_speaker_phone_black_24",
            });
            connectionTestRow.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Start Connection Test",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            });
            var btnStartConnectionTest = new ButtonContentView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            btnStartConnectionTest.SetValue(ButtonContentView.TextProperty, "Start");
            btnStartConnectionTest.SetValue(ButtonContentView.IsHorizontallyExpandedProperty, "true");
            btnStartConnectionTest.Tapped += Handle_ConnectionTestTapped;
            connectionTestRow.Children.Add(btnStartConnectionTest);
            settingsContent.Children.Add(connectionTestRow);

            // Api test
            var apiTestRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            apiTestRow.SetBinding(VisualElement.IsVisibleProperty, "IsConnectionTestOptionVisible");
            apiTestRow.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "outline_speaker_phone_black_24",
            });
            apiTestRow.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Start Api Test",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            });
            var btnStartApiTest = new ButtonContentView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            btnStartApiTest.SetValue(ButtonContentView.TextProperty, "Start");
            btnStartApiTest.SetValue(ButtonContentView.IsHorizontallyExpandedProperty, "true");
            btnStartApiTest.Tapped += Handle_ApiTestTapped;
            apiTestRow.Children.Add(btnStartApiTest);
            settingsContent.Children.Add(apiTestRow);

            settingsStack.Children.Add(settingsContent);
            settingsGrid.Children.Add(settingsStack);
            settingsFrame.Content = settingsGrid;
            popupInnerArea.Children.Add(settingsFrame);
            var popupScrollArea = new ScrollView { Content = popupInnerArea };
            settingsOverlay.Content = popupScrollArea;
            gridRoot.Children.Add(settingsOverlay);

            Content = gridRoot;

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            RegisterNamedElement(nameScope, "gridRoot", gridRoot);
            RegisterNamedElement(nameScope, "gridSammy", gridSammy);
            RegisterNamedElement(nameScope, "swFixedUrl", swFixedUrl);
            RegisterNamedElement(nameScope, "entryFixedUrl", entryFixedUrl);
            RegisterNamedElement(nameScope, "entryTimeout", entryTimeout);
            RegisterNamedElement(nameScope, "slTerminalMode", slTerminalMode);
            RegisterNamedElement(nameScope, "entryPin", entryPin);

            void RegisterNamedElement(Xamarin.Forms.Internals.INameScope scope, string name, Element element)
            {
                scope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            Image CreateSettingsIcon(string source)
            {
                return new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = source,
                };
            }

            Label CreateSettingsLabel(string textPath)
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                label.SetBinding(Label.TextProperty, textPath);
                return label;
            }

            Entry CreateSettingsEntry(string placeholderPath, string textPath, Keyboard keyboard)
            {
                var entry = new Entry
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    BackgroundColor = Color.Transparent,
                    PlaceholderColor = accentColor,
                };
                entry.SetBinding(Entry.PlaceholderProperty, placeholderPath);
                entry.SetBinding(Entry.TextProperty, textPath);
                if (keyboard != null)
                    entry.Keyboard = keyboard;
                return entry;
            }

            Frame CreateEntryFrame(View content)
            {
                return new Frame
                {
                    BorderColor = Color.Black,
                    CornerRadius = 10,
                    Padding = new Thickness(2),
                    Margin = new Thickness(0),
                    HeightRequest = 43,
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = content,
                };
            }

            BoxView CreateSeparator()
            {
                return new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 1,
                    Margin = new Thickness(0, 10, 0, 10),
                };
            }
        }
    }
}
