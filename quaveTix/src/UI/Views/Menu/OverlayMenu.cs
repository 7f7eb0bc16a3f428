/*
 * Builds a full-screen menu over the dashboard. The constructor turns the licence pairs, user
 * rights and manager checks into a list of modules, then lays them out once. The layout is a
 * dimmed background, a close button and a scrolling stack of coloured blocks, each a header plus
 * one tappable row per entry. Taps on the background or the close button call the close callback.
 * A tap on an entry awaits the selection callback with the entry's displayed text. FadeIn and
 * FadeOut animate the opacity and set a flag that makes the tap handlers ignore input while an
 * animation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Manager.data.Gatekeeper;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Menu
{
    /// <summary>
    /// Module menu laid over the dashboard list: one block per licensed module with the entries the
    /// user may open; a tapped entry is reported with the text the dashboard compares.
    /// </summary>
    public class OverlayMenu : ContentView
    {
        /// <summary>
        /// Length in milliseconds of each fade animation.
        /// </summary>
        private const uint FADE_DURATION = 250;
        private const double MODULE_ICON_SIZE = 30;
        /// <summary>
        /// Equals the header's 10 padding + 30 icon column + 10 column spacing, so entry text
        /// starts directly under the module title.
        /// </summary>
        private const double SUB_MODULE_INDENT = 50;

        /// <summary>
        /// Never null, because the constructor substitutes an empty list, so IsLicensed needs no
        /// null check.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _licenses;
        private readonly Func<string, Task> _menuItemSelected;
        private readonly Action _closeMenuClicked;
        /// <summary>
        /// True while an animated fade runs. Both tap handlers return early while it is set.
        /// </summary>
        private bool _isFading;

        /// <summary>
        /// Raised at the end of FadeOut, on both the immediate and the animated path.
        /// </summary>
        public event EventHandler FadeOutAnimationFinished;

        /// <summary>
        /// Key becomes the row's AutomationId. Text is shown in the row and is what the selection
        /// callback receives.
        /// </summary>
        private class ModuleEntry
        {
            public string Key { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Color fills the header and the rounded frame behind the block, while SubModuleColor
        /// fills each entry row.
        /// </summary>
        private class Module
        {
            public string Title { get; set; }
            public string Icon { get; set; }
            public Color Color { get; set; }
            public Color SubModuleColor { get; set; }
            public List<ModuleEntry> Entries { get; } = new List<ModuleEntry>();

            public void AddEntry(string key, string text)
            {
                Entries.Add(new ModuleEntry { Key = key, Text = text });
            }
        }

        /// <summary>
        /// The licences are the key/value pairs of ModulePage.CheckLicences; a module counts as
        /// licensed only when its value is "true".
        /// </summary>
        public OverlayMenu(List<KeyValuePair<string, string>> licenses, Func<string, Task> menuItemSelected, Action closeMenuClicked)
        {
            _licenses = licenses ?? new List<KeyValuePair<string, string>>();
            // May be null, and OnEntryTapped then ignores every entry tap.
            _menuItemSelected = menuItemSelected;
            // May be null, and close taps then do nothing.
            _closeMenuClicked = closeMenuClicked;

            AutomationId = "OverlayMenu";
            // Starts fully transparent, so the menu cannot be seen until FadeIn animates it to 1.
            Opacity = 0;
            // Modules are evaluated only here. Later changes to licences or rights appear only in
            // a new OverlayMenu.
            Content = CreateContent(CreateModules());
        }

        public bool IsFading()
        {
            return _isFading;
        }

        /// <summary>
        /// Resets the opacity to 0 before showing the menu, so a menu left partly faded always
        /// animates from fully transparent.
        /// </summary>
        public async Task FadeIn()
        {
            _isFading = true;
            Opacity = 0;
            IsVisible = true;

            await this.FadeTo(1, FADE_DURATION, Easing.CubicOut);

            // Cleared only after the animation completes, so taps during the whole fade-in are
            // ignored.
            _isFading = false;
        }

        /// <summary>
        /// With immediately the menu disappears without animation, as when a page is opened.
        /// </summary>
        public async Task FadeOut(bool immediately = false)
        {
            // The immediate path cancels any running fade on this view and sets the opacity to 0
            // at once. It never sets the flag, but both paths clear it afterwards.
            if (immediately)
            {
                ViewExtensions.CancelAnimations(this);
                Opacity = 0;
            }
            else
            {
                _isFading = true;
                await this.FadeTo(0, FADE_DURATION, Easing.CubicIn);
            }

            _isFading = false;
            FadeOutAnimationFinished?.Invoke(this, EventArgs.Empty);
        }

        private bool IsLicensed(string licenseKey)
        {
            // The key must match exactly and the value must be exactly the lower-case string
            // "true". A missing key, "True" or "false" counts as unlicensed. With duplicate keys,
            // any one pair with "true" is enough.
            return _licenses.Any(kvp => kvp.Key == licenseKey && kvp.Value == "true");
        }

        private static bool IsBeaconScanAvailable()
        {
            // Same rule as the beacon search of the quick start: iOS, or Android below API level 31.
            int.TryParse(DependencyService.Get<IDeviceInformation>()?.GetApiLevel(), out int apiLevel);

            // A missing IDeviceInformation service or an unparsable level leaves apiLevel at 0. On
            // Android that counts as below 31, so the scan is offered.
            return Device.RuntimePlatform == Device.iOS || (Device.RuntimePlatform == Device.Android && apiLevel < 31);
        }

        /// <summary>
        /// Module order here is the display order. A module is created when its licence and any
        /// extra right or manager check pass, and some entries inside a module have checks of their
        /// own. The final filter drops every module that ended with no entries.
        /// </summary>
        private List<Module> CreateModules()
        {
            var modules = new List<Module>();

            if (IsLicensed(SettingManager.LICENSE_COCKPIT))
            {
                // Safety pass and clipboard need only the cockpit licence. The checkup entry also
                // needs the medical licence, and my documents needs a user right.
                var cockpit = CreateModule(Localize.GetString("ModuleCockpit"), "overlay_menu_module_cockpit", Colors.ModuleCockpit);
                cockpit.AddEntry("ModuleCockpitSub_SafetyPass", Localize.GetString("ModuleCockpitSub_SafetyPass"));
                if (IsLicensed(SettingManager.LICENSE_MEDICAL))
                {
                    cockpit.AddEntry("ModuleCockpitSub_Checkup", Localize.GetString("ModuleCockpitSub_Checkup"));
                }
                cockpit.AddEntry("ModuleAttachementsClipboard", Localize.GetString("ModuleAttachementsClipboard"));
                if (UserRightManager.HasRight(UserRightManager.UR_MY_DOCUMENTS, false))
                {
                    cockpit.AddEntry("common_label_my_documents", Localize.GetString("common_label_my_documents"));
                }
                modules.Add(cockpit);
            }

            // Measures have no licence of their own; the overview is offered to every user.
            var measures = CreateModule(Localize.GetString("dashboard_headline_measure"), "overlay_menu_module_action", Colors.ModuleMeasures);
            measures.AddEntry("measure_overview", Localize.GetString("measure_overview"));
            modules.Add(measures);

            // Training uses its predefined sub-module colour instead of the 80 % derived one.
            if (IsLicensed(SettingManager.LICENSE_TRAINING))
            {
                var training = CreateModule(Localize.GetString("dashboard_headline_training"), "ic_sam_menue", Colors.ModuleTraining, Colors.ModuleTrainingSubModule);
                training.AddEntry("ModuleTrainingSub_overview", Localize.GetString("ModuleTrainingSub_overview"));
                training.AddEntry("dlgTitleTopicOptional", LabelManager.Instance.GetLabel<REditorLabels>("dlgTitleTopicOptional"));
                modules.Add(training);
            }

            if (IsLicensed(SettingManager.LICENSE_SURVEY))
            {
                var survey = CreateModule(Localize.GetString("ModuleSurvey"), "overlay_menu_module_umfragen", Colors.ModuleSurvey);
                survey.AddEntry("ModuleSurveySub_overview", Localize.GetString("ModuleSurveySub_overview"));
                survey.AddEntry("userSurveyAdhocExecution", LabelManager.Instance.GetLabel<RSurveyLabels>("userSurveyAdhocExecution"));
                modules.Add(survey);
            }

            // For incident, inspection, suggestion and gatekeeper, failing the second check hides
            // the whole module, not just one entry.
            if (IsLicensed(SettingManager.LICENSE_ACCIDENT) && IncidentManagementManager.Instance.IsQuickEntryAllowed())
            {
                var incident = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserAccident"), "overlay_menu_module_vorfaller", Colors.ModuleIncident);
                incident.AddEntry("accFastEntryWindowTitle", LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle"));
                modules.Add(incident);
            }

            if (IsLicensed(SettingManager.LICENSE_INSPECTION) && UserRightManager.HasRight(UserRightManager.UR_INSPECTION_SHOW, false))
            {
                var inspection = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserInspection"), "overlay_menu_module_pruefbuch", Colors.ModuleInspection, Colors.ModuleInspectionSubModule);
                inspection.AddEntry("inspection_submodule_inspection", Localize.GetString("inspection_submodule_inspection"));
                inspection.AddEntry("inspection_submodule_objects", Localize.GetString("inspection_submodule_objects"));
                inspection.AddEntry("inspection_maintenance_log", Localize.GetString("inspection_maintenance_log"));
                // Locating an object relies on beacon scanning, so it follows the same platform
                // rule as the iBeacons entry of the system module.
                if (IsBeaconScanAvailable())
                {
                    inspection.AddEntry("inspection_submodule_locate_object", Localize.GetString("inspection_submodule_locate_object"));
                }
                modules.Add(inspection);
            }

            if (IsLicensed(SettingManager.LICENSE_SUGGESTION) && SuggestionManager.Instance.IsSuggestionAccessEnabled())
            {
                var suggestion = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserKvp"), "overlay_menu_module_ideenm", Colors.ModuleKVP);
                suggestion.AddEntry("UserCenterQSNewSuggestion", LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion"));
                suggestion.AddEntry("suggestion_submodule_my_suggestions", Localize.GetString("suggestion_submodule_my_suggestions"));
                modules.Add(suggestion);
            }

            // This module is added whenever it is licensed, even if both entry checks below fail.
            // The filter at the end then removes it.
            if (IsLicensed(SettingManager.LICENSE_GBU))
            {
                var riskAssessment = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserGbu"), "overlay_menu_module_gbu", Colors.ModuleGBU);
                if (UserRightManager.HasRight(UserRightManager.UR_GBU_USE, false))
                {
                    riskAssessment.AddEntry("risk_assessment_edit_risk_assessment", LabelManager.Instance.GetLocalizedLabel("risk_assessment_edit_risk_assessment"));
                }
                if (RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess() && RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds().Any())
                {
                    riskAssessment.AddEntry("risk_assessment_view_per_workplace", Localize.GetString("risk_assessment_view_per_workplace"));
                }
                modules.Add(riskAssessment);
            }

            if (IsLicensed(SettingManager.LICENSE_GATEKEEPER) && GatekeeperManager.Instance.IsGatekeeperAllowed())
            {
                var gatekeeper = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserGatekeeper"), "overlay_menu_module_gatekeeper", Colors.ModuleGatekeeper);
                gatekeeper.AddEntry("gatekeeper_attendees", Localize.GetString("gatekeeper_attendees"));
                modules.Add(gatekeeper);
            }

            // Voting is checked through SettingManager rather than the licence list, and it reuses
            // the survey icon and colour.
            if (SettingManager.HasVoteLicense())
            {
                var voting = CreateModule(Localize.GetString("voting_page_title"), "overlay_menu_module_umfragen", Colors.ModuleSurvey);
                voting.AddEntry("quickstart_enter_voting", Localize.GetString("quickstart_enter_voting"));
                modules.Add(voting);
            }

            // The system licence stands for the right to configure QR codes and beacons.
            if (IsLicensed(SettingManager.LICENSE_SYS))
            {
                var system = CreateModule(LabelManager.Instance.GetLabel<RCommonLabels>("UserAdministration"), "ic_settings_white_24dp", Colors.ModuleSystem, Colors.ModuleSystemSubModule);
                system.AddEntry("ModuleSystemSubQR-Codes", Localize.GetString("ModuleSystemSubQR-Codes"));
                if (IsBeaconScanAvailable())
                {
                    system.AddEntry("ModuleSystemSubIBeacons", Localize.GetString("ModuleSystemSubIBeacons"));
                }
                modules.Add(system);
            }

            // Removes modules left empty by their entry checks, so no header is shown without rows
            // beneath it.
            return modules.Where(m => m.Entries.Any()).ToList();
        }

        private static Module CreateModule(string title, string icon, Color color)
        {
            // Sub-modules use the module colour at 80 % opacity, as the predefined sub-module colours do.
            return CreateModule(title, icon, color, color.MultiplyAlpha(0.8));
        }

        /// <summary>
        /// Called directly for training, inspection and system, which pass a predefined sub-module
        /// colour.
        /// </summary>
        private static Module CreateModule(string title, string icon, Color color, Color subModuleColor)
        {
            return new Module
            {
                Title = title,
                Icon = icon,
                Color = color,
                SubModuleColor = subModuleColor,
            };
        }

        /// <summary>
        /// Two rows: an auto-sized top row for the close button and a star row for the scrolling
        /// list. The background spans both rows and is added first, so the button and the list draw
        /// above it and take their own taps.
        /// </summary>
        private View CreateContent(List<Module> modules)
        {
            var gridRoot = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var background = new BoxView
            {
                AutomationId = "OverlayMenuBackground",
                BackgroundColor = Color.Black,
                Opacity = 0.6,
            };
            var backgroundTap = new TapGestureRecognizer();
            backgroundTap.Tapped += (sender, eventArgs) => OnCloseTapped();
            background.GestureRecognizers.Add(backgroundTap);
            gridRoot.Children.Add(background, 0, 0);
            // Spanning both rows lets a tap anywhere outside the module blocks close the menu.
            Grid.SetRowSpan(background, 2);

            var closeButton = new ContentView
            {
                AutomationId = "OverlayMenuClose",
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0, 5, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Content = new Image
                {
                    Source = "ic_Fenster_schliessen_white",
                    InputTransparent = true,
                },
            };
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += (sender, eventArgs) => OnCloseTapped();
            closeButton.GestureRecognizers.Add(closeTap);
            // Shares row 0 with the background but is added after it, so the button is on top and
            // its tap reaches closeTap.
            gridRoot.Children.Add(closeButton, 0, 0);

            var stackModules = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(Units.OverlayMenuListHorizontal, 0, Units.OverlayMenuListHorizontal, Units.OverlayMenuListVertical),
            };

            // When no module remains, a centred licence error label takes the place of the blocks.
            if (modules.Any())
            {
                foreach (var module in modules)
                {
                    stackModules.Children.Add(CreateModuleView(module));
                }
            }
            else
            {
                stackModules.Children.Add(new Label
                {
                    Text = Localize.GetString("login_error_licence"),
                    TextColor = Color.White,
                    FontSize = Units.ModulePageNoLicences,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 0),
                });
            }

            // Only the module list scrolls, and the close button stays in the fixed top row.
            var scrollView = new ScrollView { Content = stackModules };
            gridRoot.Children.Add(scrollView, 0, 1);

            return gridRoot;
        }

        private View CreateModuleView(Module module)
        {
            // One colour, chosen by Colors.GetReadableTextColor from the module colour, is used
            // for the title, the entry texts and the separator lines.
            var textColor = Colors.GetReadableTextColor(module.Color);

            var stackModule = new StackLayout { Spacing = 0 };

            var gridHeader = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 10,
                BackgroundColor = module.Color,
            };
            // A fixed 30-unit icon column beside a star column, so a long title is truncated at
            // its tail instead of pushing the icon aside.
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(MODULE_ICON_SIZE) });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridHeader.Children.Add(new Image
            {
                Source = module.Icon,
                WidthRequest = MODULE_ICON_SIZE,
                HeightRequest = MODULE_ICON_SIZE,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 0);
            gridHeader.Children.Add(new Label
            {
                Text = module.Title,
                TextColor = textColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = Units.ModulePageModuleHeadline,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            }, 1, 0);
            stackModule.Children.Add(gridHeader);

            foreach (var entry in module.Entries)
            {
                // A 1-unit separator at 30 % opacity precedes every entry, including the first,
                // which divides it from the header.
                stackModule.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = textColor,
                    Opacity = 0.3,
                });

                // The entry key is set as AutomationId so each row can be located. Only the
                // display text is passed on when the row is tapped.
                var entryView = new ContentView
                {
                    AutomationId = entry.Key,
                    BackgroundColor = module.SubModuleColor,
                    Padding = new Thickness(SUB_MODULE_INDENT, 12, 10, 12),
                    Content = new Label
                    {
                        Text = entry.Text,
                        TextColor = textColor,
                        FontSize = Units.ModulePageSubModule,
                        VerticalOptions = LayoutOptions.Center,
                    },
                };
                var entryTap = new TapGestureRecognizer();
                // The lambda captures the foreach variable, which C# creates anew for each
                // iteration, so every row reports its own text.
                entryTap.Tapped += async (sender, eventArgs) => await OnEntryTapped(entry.Text);
                entryView.GestureRecognizers.Add(entryTap);
                stackModule.Children.Add(entryView);
            }

            // Clips the header and rows to 10-unit rounded corners. Its background matches the
            // header colour.
            return new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 10,
                HasShadow = false,
                IsClippedToBounds = true,
                BackgroundColor = module.Color,
                Content = stackModule,
            };
        }

        /// <summary>
        /// Ignored while _isFading is true, so a tap during FadeIn or an animated FadeOut does not
        /// call the close callback.
        /// </summary>
        private void OnCloseTapped()
        {
            if (_isFading)
            {
                return;
            }

            _closeMenuClicked?.Invoke();
        }

        /// <summary>
        /// Dropped during a fade or when no callback was given. Any exception from the awaited
        /// callback is logged with the entry text instead of leaving the async tap handler.
        /// </summary>
        private async Task OnEntryTapped(string text)
        {
            if (_isFading || _menuItemSelected == null)
            {
                return;
            }

            try
            {
                await _menuItemSelected(text);
            }
            catch (Exception e)
            {
                Logger.WriteLine($"OverlayMenu {text}: {e}");
            }
        }
    }
}
