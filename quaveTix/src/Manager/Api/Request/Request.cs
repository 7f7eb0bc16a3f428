/*
 * Sends POST calls to the Sam server and turns each reply into a SamResponse, whose Success and
 * Message the callers read. Download<T> and Upload<T> follow one path. Each builds the request,
 * adds headers through RequestSettings.SetupRequestHeaders and posts it. It then parses the body
 * into a response wrapper and hands the parsed data to a strategy object, which reports its
 * outcome through a callback. The inherited flags and object IDs are copied onto the wrapper
 * before the strategy runs, so they must be set before the call. Failures inside the parsing and
 * handling step are logged to Sentry and become an unsuccessful result instead of an exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Testpages;
using Xamarin.Essentials;
using Xamarin.Forms;
using static quaveTix.Core.UserManager;

namespace quaveTix.Manager.Api.Request
{
    /// <summary>
    /// Concrete SamRequest whose overrides use RestClient, Timeout, CustomUrl, the test flags and
    /// the write settings from the base type.
    /// </summary>
    public class Request : SamRequest
    {
        /// <summary>
        /// Method that does api call to Download one apiEntity from the Sam-server and writes it to Realm
        /// </summary>
        /// <param name="apiIdent"></param>
        /// <param name="parameter"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override async Task<SamResponse> Download<T>(string apiIdent,
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameter)
        {
            // Both timeouts get the same inherited value. The headers are added afterwards, and
            // SetupRequestHeaders leaves these timeouts as they are.
            var request = CreateRestRequest(parameter);
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            request = RequestSettings.SetupRequestHeaders(request, apiIdent, CustomUrl);

            // The strategy reports its result only through the callback given to it, so this
            // source carries that result back. Awaiting its Task later waits until the callback
            // has run.
            var tcs = new TaskCompletionSource<SamResponse>();
            // Starts as a failure, so any path that never reaches the strategy still returns
            // Success false.
            var responseHandling = new SamResponse
            {
                Success = false
            };

            // ConfigureAwait(false) lets the rest of the method continue off the calling context,
            // so the code after this point must not rely on the UI thread.
            var response = await RestClient.ExecutePostAsync(request).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                try
                {
                    var responseContent = response.Content;

                    // In test mode the server body is replaced by a canned test string for every
                    // test type except DataOK, and the empty-body check is skipped. Outside test
                    // mode an empty body becomes an exception that the catch below turns into a
                    // failure.
                    if (IsTestCase)
                    {
                        if (CurrentTestType != ApiTestPage.TestTypes.DataOK)
                        {
                            responseContent = GetTestCaseString();
                        }
                    }
                    else
                    {
                        if (response.Content.Length == 0)
                        {
                            throw new Exception("no response content");
                        }
                    }


                    // Filled by the serializer's error handler, so the thrown message can name the
                    // parse problem instead of the generic text.
                    string innerException = null;
                    var samResponse = responseContent;
                    // JSON nulls are ignored or kept according to ShouldIgnoreJsonParseNullValues.
                    // Each setter in the chain copies one inherited setting onto the wrapper
                    // before RealmHandleStrategy writes the data. The whole expression is awaited
                    // once, and its result is awaited again below as obj.
                    var obj = await (JsonConvert
                        .DeserializeObject<BaseResponse<T>>(samResponse, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                // Marking the error handled makes the serializer skip the bad
                                // member and carry on, so a partly broken body still produces an
                                // object.
                                args.ErrorContext.Handled = true;

                                // Keeps the innermost message when an inner exception exists; a
                                // later error overwrites an earlier one.
                                innerException = args.ErrorContext.Error.InnerException?.Message ??
                                                 args.ErrorContext.Error.Message;

                                SentryService.Log(new Exception(innerException), Sentry.SentryLevel.Error, apiIdent,
                                    "Download");
                            },
                            NullValueHandling = ShouldIgnoreJsonParseNullValues
                                ? NullValueHandling.Ignore
                                : NullValueHandling.Include
                        })?.SetShouldRemoveEntriesBeforeWrite(ShouldRemoveDataBeforeWrite)
                        ?.SetShouldRemoveSingleObjectBeforeWrite(ObjectIdToRemoveFromRealm)
                        ?.SetShouldSaveSamIds(ShouldSaveSamIds)
                        ?.SetShouldOverrideEntries(ShouldOverrideEntries)
                        ?.RealmHandleStrategy?.Proceed<T>(result => { tcs.SetResult(result); }));
                    
                    // A null result means the strategy gave nothing to wait on. In that case the
                    // captured parse message is preferred over the fallback text. If the
                    // null-conditional chain itself yields null, awaiting it throws, and the
                    // generic catch records that message instead.
                    if (obj == null)
                    {
                        throw new Exception(innerException ?? "Response handling error");
                    }
                    else
                    {
                        await obj;
                    }

                    // Takes the SamResponse the strategy passed to the callback, replacing the
                    // default failure object.
                    responseHandling = await tcs.Task;

                    // For a successful DataOK test the raw server body is returned as Message.
                    if (responseHandling.Success && IsTestCase)
                    {
                        if (CurrentTestType == ApiTestPage.TestTypes.DataOK)
                        {
                            responseHandling.Message = response.Content;
                        }
                    }
                }
                catch (ArgumentNullException na)
                {
                    // Both catch blocks treat the error alike: each leaves Success false with the
                    // exception's message as Message.
                    Logger.WriteLine($"Download {apiIdent} request {na}");
                    SentryService.Log(na, Sentry.SentryLevel.Error, apiIdent, "Download");
                    responseHandling.Message = na.Message;
                    responseHandling.Success = false;
                }
                catch (Exception ex)
                {
                    Logger.WriteLine($"Download {apiIdent} request {ex}");
                    SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent, "Download");
                    responseHandling.Message = ex.Message;
                    responseHandling.Success = false;
                }
            }
            else
            {
                // Non-successful HTTP results skip parsing entirely, and their message comes from
                // HandleNonCompletedResponse.
                responseHandling.Message = HandleNonCompletedResponse(response, request, true);
            }

            // The logged flag is true only when both the HTTP call and the strategy succeeded.
            Logger.WriteLine($"Download {apiIdent} Success: {responseHandling.Success && response.IsSuccessful}");
            return responseHandling;
        }

        /// <summary>
        /// Uploads without a specific response type parse the reply as DefaultUploadResponse.
        /// </summary>
        public override async Task<SamResponse> Upload(string apiIdent,
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameter)
        {
            return await Upload<DefaultUploadResponse>(apiIdent, parameter);
        }

        /// <summary>
        /// Method that does api call to Upload input (e.g. coordinates) from the User to Sam.
        /// </summary>
        /// <param name="apiIdent"></param>
        /// <param name="parameter"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override async Task<SamResponse> Upload<T>(string apiIdent,
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameter)
        {
            // Same setup as Download: timeouts, headers and a POST. Unlike Download, there is no
            // test-mode body substitution here.
            var request = CreateRestRequest(parameter);
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            request = RequestSettings.SetupRequestHeaders(request, apiIdent, CustomUrl);

            var tcs = new TaskCompletionSource<SamResponse>();
            var responseHandling = new SamResponse
            {
                Success = false
            };

            var response = await RestClient.ExecutePostAsync(request).ConfigureAwait(false);
            if (response.IsSuccessful)
            {
                // Ping calls are left out of the log. Other uploads expect an "action" key in a
                // non-null parameter list, and a null list skips the lookup. If the key is
                // missing, First throws, and because this runs before the try, that exception
                // reaches the caller.
                if (apiIdent != "Ping")
                {
                    Logger.WriteLine($"Upload {apiIdent} {parameter?.First(kvp => kvp.Key == "action").Value} Success");
                    Logger.WriteLine("Upload Response Content " + response.Content);
                }

                try
                {
                    // An empty body fails before parsing, and the catch turns that into Success
                    // false with this message.
                    if (response.Content.Length == 0)
                    {
                        throw new Exception("no response content");
                    }


                    string innerException = null;
                    var responseContent = response.Content;
                    // Parses into BaseUploadResponse<T> and passes on the ID of the calling
                    // object. ResponseStrategy then handles the reply, and its callback completes
                    // tcs as in Download.
                    var obj = await (JsonConvert
                        .DeserializeObject<BaseUploadResponse<T>>(responseContent, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                args.ErrorContext.Handled = true;

                                innerException = args.ErrorContext.Error.InnerException?.Message ??
                                                 args.ErrorContext.Error.Message;
                                SentryService.Log(new Exception(innerException), Sentry.SentryLevel.Error, apiIdent,
                                    "Upload");
                            },
                            NullValueHandling = ShouldIgnoreJsonParseNullValues
                                ? NullValueHandling.Ignore
                                : NullValueHandling.Include
                        })?.SetShouldRemoveEntriesBeforeWrite(ShouldRemoveDataBeforeWrite)
                        ?.SetShouldRemoveSingleObjectBeforeWrite(ObjectIdToRemoveFromRealm)
                        ?.SetObjectIdFromCallingObject((ObjectIdFromCallingObject))
                        ?.ResponseStrategy?.ProceedWithResponseHandling<T>(result =>
                        {
                            tcs.SetResult(result);
                        }));
                    if (obj == null)
                    {
                        throw new Exception(innerException ?? "Response handling error");
                    }
                    else
                    {
                        await obj;
                    }

                    // Waits for the callback's result. Upload writes no final success log line,
                    // unlike Download.
                    responseHandling = await tcs.Task;
                }
                catch (ArgumentNullException na)
                {
                    SentryService.Log(na, Sentry.SentryLevel.Error, apiIdent, "Upload");
                    responseHandling.Message = na.Message;
                    responseHandling.Success = false;
                }
                catch (Exception ex)
                {
                    responseHandling.Success = false;
                    responseHandling.Message = ex.Message;
                    SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent, "Upload");
                }
            }
            else
            {
                // As in Download, a failed HTTP call returns the message from
                // HandleNonCompletedResponse with Success still false.
                responseHandling.Message = HandleNonCompletedResponse(response, request, true);
            }

            return responseHandling;
        }
    }
}
