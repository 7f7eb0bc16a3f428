/*
 * Chooses how each dashboard card on the module page is drawn, returning one of nine Xamarin.Forms
 * templates. The constructor builds every template once, and OnSelectTemplate only hands back
 * those stored instances. The choice rests on two values of the item: its numeric Type picks
 * module or date sorting, and the string Type of its rDashboard picks one of four card kinds. Any
 * item it cannot read or does not recognise gets the no-data template, so a card is always
 * rendered.
 */
using System;
using quaveTix.UI;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// DataTemplatesSelector for the dashboard cards in the modules section of the module page
    /// </summary>
    public class ModulePageTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each field holds one template built once in the constructor, so every call to
        /// OnSelectTemplate reuses the same instances instead of making a new template per cell.
        /// </summary>
        readonly DataTemplate dashboardNoDataAvailableTemplate;
        readonly DataTemplate dashboardDateSortTypeTrainingTemplate;
        readonly DataTemplate dashboardDateSortTypeInspectionTemplate;
        readonly DataTemplate dashboardDateSortTypeMeasureTemplate;
        readonly DataTemplate dashboardDateSortTypeSurveyTemplate;

        readonly DataTemplate dashboardModuleSortTypeTrainingTemplate;
        readonly DataTemplate dashboardModuleSortTypeInspectionTemplate;
        readonly DataTemplate dashboardModuleSortTypeMeasureTemplate;
        readonly DataTemplate dashboardModuleSortTypeSurveyTemplate;

        /// <summary>
        /// Initializes a selector which chooses one of the corresponding templates
        /// </summary>
        public ModulePageTemplateSelector()
        {
            // Default Template
            dashboardNoDataAvailableTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardNoDataAvailableTemplate));

            // The date-sorted card kinds, used when the item's Type is 1.
            dashboardDateSortTypeTrainingTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardDateSortTypeTrainingTemplate));
            dashboardDateSortTypeInspectionTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardDateSortTypeInspectionTemplate));
            dashboardDateSortTypeMeasureTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardDateSortTypeMeasureTemplate));
            dashboardDateSortTypeSurveyTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardDateSortTypeSurveyTemplate));


            // The module-sorted card kinds, used when the item's Type is 0.
            dashboardModuleSortTypeTrainingTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardModuleSortTypeTrainingTemplate));
            dashboardModuleSortTypeInspectionTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardModuleSortTypeInspectionTemplate));
            dashboardModuleSortTypeMeasureTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardModuleSortTypeMeasureTemplate));
            dashboardModuleSortTypeSurveyTemplate = new DataTemplate(typeof(Views.dashboard.Templates.DashboardModuleSortTypeSurveyTemplate));
        }

        /// <summary>
        /// Selects a template for a cell inside the module page.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item is cast with as, so an item of any other type becomes null here instead of
            // throwing.
            DashboardViewModel.DashboardItem dashboardItem = item as DashboardViewModel.DashboardItem; // Fetching entity.
            // The checks run in this order so that rDashboard is only read once the item is known
            // to be non-null, and IsValid is only read once rDashboard is non-null.
            if (dashboardItem == null || dashboardItem.rDashboard == null || !dashboardItem.rDashboard.IsValid) // If cannot fetch or the entity is invalid.
            {
                return dashboardNoDataAvailableTemplate; // Display the NoDataAvailable template
            }

            // Reading rDashboard.Type below can still raise a Realm exception, which the catch
            // turns into the no-data template.
            try
            {
                // Only 0 and 1 are handled; any other number falls through to the no-data
                // template.
                switch (dashboardItem.Type)
                {
                    case 0: //Module Sort Type
                        // The match is exact and case-sensitive, so for example "Training" reaches
                        // the default branch.
                        switch (dashboardItem.rDashboard.Type)
                        {
                            case "training":
                                return dashboardModuleSortTypeTrainingTemplate;
                            case "inspection":
                                return dashboardModuleSortTypeInspectionTemplate;
                            case "measure":
                                return dashboardModuleSortTypeMeasureTemplate;
                            case "survey":
                                return dashboardModuleSortTypeSurveyTemplate;
                            default:
                                return dashboardNoDataAvailableTemplate;

                        }
                    // For example, a Type of 1 with an rDashboard Type of "survey" returns the
                    // date-sorted survey template.
                    case 1: //Date Sort Type
                        switch (dashboardItem.rDashboard.Type)
                        {
                            case "training":
                                return dashboardDateSortTypeTrainingTemplate;
                            case "inspection":
                                return dashboardDateSortTypeInspectionTemplate;
                            case "measure":
                                return dashboardDateSortTypeMeasureTemplate;
                            case "survey":
                                return dashboardDateSortTypeSurveyTemplate;
                            default:
                                return dashboardNoDataAvailableTemplate;

                        }
                    // An unknown sort type is shown as having no data rather than raising an
                    // error.
                    default:
                        return dashboardNoDataAvailableTemplate;
                }
            }catch (Realms.Exceptions.RealmException e) {
                // The message is logged with an empty string as a fallback for null, and the cell
                // still gets the no-data template so the list keeps rendering.
                Helper.Logger.WriteLine(e.Message ?? "");
                return dashboardNoDataAvailableTemplate;
            }


        }
    }
}
