/*
 * Provides a test screen that runs one of three API calls against a user-entered URL and shows the
 * reply. The user picks an API from an action sheet, which stores a delegate in selectedTest, and
 * a test case, which is stored on the view model. OnRunTest then sets SamRequest's static test
 * flags from those choices, awaits the delegate and clears the busy state afterwards. Each test
 * method passes its response to HandleResult. HandleResult writes the success flag and the message
 * text into the bound view model, pretty-printing successful replies through FormatJson.
 */
using System;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.UI.Views.CustomViews;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApiTestPage : ContentPage
{
    /// <summary>
    /// The test cases the request layer asks for; DataOK passes the server's real reply on.
    /// </summary>
    public static class TestTypes
    {
        public const SamRequest.TestType DataOK = SamRequest.TestType.Standard;
    }

    readonly ApiTestViewModel viewModel;
    public static string UserToken;
    /// <summary>
    /// Null until the API chooser sets it, and OnRunTest does nothing while it is null.
    /// </summary>
    private Func<Task> selectedTest;

    public ApiTestPage()
    {
        InitializeComponent();
        viewModel = new ApiTestViewModel();
        BindingContext = viewModel;
    }

    void UserTokenEntry_OnCompleted(object sender, EventArgs e)
    {
        // Blank or whitespace text is ignored, so the view model keeps its previous token.
        var entry = sender as Entry;
        if (entry != null && !string.IsNullOrWhiteSpace(entry.Text))
        {
            viewModel.UserToken = entry.Text;
        }
    }

    void UrlEntry_OnCompleted(object sender, EventArgs e)
    {
        var entry = sender as Entry;
        if (entry != null && !string.IsNullOrWhiteSpace(entry.Text))
        {
            viewModel.Url = entry.Text;
        }
    }

    void OnApiTestChooserClicked(object sender, EventArgs e)
    {
        DependencyService.Get<IMessageHelper>().DisplayActionSheet("ApiTest", "Cancel", null, new[] { "UrlValidation", "Places", "Dashboard" }, selection =>
        {
            // Cancel or any unlisted selection matches no case and leaves the current test
            // unchanged.
            switch (selection)
            {
                case "UrlValidation":
                    viewModel.SelectedApiLabel = "UrlValidation";
                    selectedTest = TestUrlValidation;
                    break;
                case "Places":
                    viewModel.SelectedApiLabel = "Places (DL)";
                    selectedTest = TestPlaces;
                    break;
                case "Dashboard":
                    viewModel.SelectedApiLabel = "Dashboard (DL)";
                    selectedTest = TestDashboard;
                    break;
            }
        }, null);
    }

    void OnApiTestCaseSelectorClicked(object sender, EventArgs args)
    {
        DependencyService.Get<IMessageHelper>().DisplayActionSheet("TestCase", "Cancel", null, new[] { "Standard", "NullResponse", "EmptyResponse", "InvalidJson" }, selection =>
        {
            // Only the label and the test type change here, and they are read when the next run
            // starts.
            switch (selection)
            {
                case "Standard":
                    viewModel.ActiveTestCaseLabel = "Standard";
                    viewModel.ActiveTestCase = SamRequest.TestType.Standard;
                    break;
                case "NullResponse":
                    viewModel.ActiveTestCaseLabel = "NullResponse";
                    viewModel.ActiveTestCase = SamRequest.TestType.NullResponse;
                    break;
                case "EmptyResponse":
                    viewModel.ActiveTestCaseLabel = "EmptyResponse";
                    viewModel.ActiveTestCase = SamRequest.TestType.EmptyResponse;
                    break;
                case "InvalidJson":
                    viewModel.ActiveTestCaseLabel = "InvalidJson";
                    viewModel.ActiveTestCase = SamRequest.TestType.InvalidJsonResponse;
                    break;
            }
        }, null);
    }

    async void OnRunTest(object sender, EventArgs args)
    {
        if (selectedTest != null)
        {
            // The static flags are set before the awaited call so they are already in place when
            // the request runs.
            SamRequest.IsTestCase = true;
            SamRequest.CurrentTestType = viewModel.ActiveTestCase;
            viewModel.IsBusy = true;
            viewModel.TestDidRun = false;
            // Clears the earlier output so a failed run does not leave an old result on screen.
            viewModel.ResponseResult = string.Empty;
            // The flags and busy state are restored even if this call throws.
            try
            {
                await selectedTest();
            }
            catch (Exception e)
            {
                // The exception text is shown where the formatted response would have been.
                viewModel.ResponseResult = e.Message;
            }
            finally
            {
                viewModel.TestDidRun = true;
                viewModel.IsBusy = false;
                SamRequest.IsTestCase = false;
            }
        }
    }

    /// <summary>
    /// Returns null for null or whitespace input, which HandleResult replaces with "empty response
    /// msg". Unparsable text yields an error string instead of an exception. For example, {"a":1}
    /// is parsed and rewritten across several indented lines.
    /// </summary>
    string FormatJson(string json)
    {
        string ns = null;
        try
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                ns = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(json), Formatting.Indented);
            }
        }
        catch (Exception e)
        {
            ns = $"Error in ApiTestPage json formatting {e.Message}";
        }
        return ns;
    }

    void HandleResult(Manager.Api.Response.SamResponse response)
    {
        viewModel.ResponseSuccess = response.Success ? "true" : "false";
        if (response.Success)
        {
            viewModel.ResponseResult = FormatJson(response.Message) ?? "empty response msg";
        }
        else
        {
            // Failure messages are shown as they are, without JSON formatting.
            viewModel.ResponseResult = response.Message ?? "empty response msg";
        }
    }

    async Task TestUrlValidation()
    {
        // The callback passed here is an empty async action.
        var response = await RequestFactory.Create(RequestType.Authenticate).HandleUrlValidation(async () => { return; }, viewModel.Url);
        HandleResult(response);
    }

    async Task TestPlaces()
    {
        var response = await PlaceManager.InitTestDownload(viewModel.Url);
        HandleResult(response);
    }

    async Task TestDashboard()
    {
        var response = await Manager.DashboardManager.Instance.InitTestDownload(viewModel.Url);
        HandleResult(response);
    }
}
