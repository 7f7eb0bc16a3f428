/*
 * Downloads files from the server and uploads files to it over POST, turning each outcome into a
 * SamResponse that starts with Success false. Both methods build the request from the parameter
 * list, apply the shared Timeout, add headers for apiIdent, and then branch on
 * response.IsSuccessful; transport or status failures are handed to HandleNonCompletedResponse. A
 * download writes the returned bytes to disk or extracts the server's error message, while an
 * upload parses a JSON result and waits for its response strategy's callback. Caught exceptions
 * are logged to Sentry, tagged with apiIdent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;
using static quaveTix.Core.UserManager;

namespace quaveTix.Manager.Api.Request
{
    /// <summary>
    /// Uses CreateRestRequest, Timeout, RestClient and HandleNonCompletedResponse from its base
    /// class SamRequest.
    /// </summary>
    public class FileRequest : SamRequest
    {
        /// <summary>
        /// FilePath is set only on success; on failure Message carries the reason and Success stays
        /// false.
        /// </summary>
        public override async Task<SamResponse> HandleFileDownload(string apiIdent, string filePath,
            List<KeyValuePair<string, string>> parameter)
        {
            var request = CreateRestRequest(parameter);
            // The same Timeout value bounds both the whole request and each read or write on the
            // stream.
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            // No custom URL here: file transfers always use the stored server address.
            request = RequestSettings.SetupRequestHeaders(request, apiIdent);
            var responseHandling = new SamResponse
            {
                Success = false
            };

            // ConfigureAwait(false) lets the rest of the method run off the caller's context, so
            // nothing after this line may touch UI state.
            var response = await RestClient.ExecutePostAsync(request).ConfigureAwait(false);
            Logger.WriteLine($"FileDownload: responseSuccess:{response.IsSuccessful} " +
                             $"responseContent {response.Content}");

            if (response.IsSuccessful)
            {
                // Only a body with bytes and a positive Content-Length counts as a file; anything
                // else is read as a JSON error message from the server.
                if (response.RawBytes.Length > 0 && response.ContentLength > 0)
                {
                    try
                    {
                        // An existing file at filePath is kept and still reported as success, so a
                        // repeated download never overwrites it.
                        if (!File.Exists(filePath))
                        {
                            await File.WriteAllBytesAsync(filePath, response.RawBytes);
                        }

                        // Success is reported whether the bytes were just written or the file
                        // already existed, so FilePath names the requested path, not necessarily
                        // fresh content.
                        responseHandling.Success = true;
                        responseHandling.FilePath = filePath;
                    }
                    catch (IOException ex)
                    {
                        // All four catch blocks do the same thing: copy the message and log.
                        // Success stays false and FilePath unset, and any other exception type
                        // escapes to the caller.
                        responseHandling.Message = ex.Message;
                        SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        responseHandling.Message = ex.Message;
                        SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent);
                    }
                    catch (NotSupportedException ex)
                    {
                        responseHandling.Message = ex.Message;
                        SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent);
                    }
                    catch (SecurityException ex)
                    {
                        responseHandling.Message = ex.Message;
                        SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent);
                    }
                }
                else
                {
                    // The error handler and the null check below can both supply a result, so the
                    // fallback uses TrySetResult to avoid a second set.
                    var tcs = new TaskCompletionSource<string>();
                    // A body such as {"Message":"..."} yields that message. If parsing fails, the
                    // handler marks the error as handled, so DeserializeObject does not throw
                    // here.
                    var samResponse = JsonConvert.DeserializeObject<SamResponse>(response.Content,
                        new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                SentryService.Log(new Exception("no file received"), Sentry.SentryLevel.Error,
                                    apiIdent);
                                args.ErrorContext.Handled = true;
                                // The handler may run more than once, so only the first call sets the result.
                                tcs.TrySetResult("No file received");
                            }
                        });
                    if (samResponse != null)
                    {
                        // If the error handler already ran, this call is ignored and "No file
                        // received" wins, even when a partial object was returned.
                        tcs.TrySetResult(samResponse.Message);
                    }
                    else
                    {
                        tcs.TrySetResult("No file received");
                    }

                    // One of the TrySetResult calls above has always run by this point, so this
                    // await completes at once.
                    responseHandling.Message = await tcs.Task;
                }
            }
            else
            {
                // Covers both transport errors and non-success HTTP status codes.
                responseHandling.Message = HandleNonCompletedResponse(response, request, true);
            }

            return responseHandling;
        }

        /// <summary>
        /// Sends data as a multipart file. On success, responseHandling is replaced wholesale by
        /// the object the server's response strategy delivers.
        /// </summary>
        public override async Task<SamResponse> HandleFileUpload(string apiIdent, byte[] data, string fileName,
            List<KeyValuePair<string, string>> parameter)
        {
            var request = CreateRestRequest(parameter);
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            request = RequestSettings.SetupRequestHeaders(request, apiIdent);
            // The server expects the file under the form field "gaFile", sent as a gzip payload.
            request.AddFileBytes("gaFile", data, fileName, "application/x-gzip");
            var responseHandling = new SamResponse
            {
                Success = false
            };
            var response = await RestClient.ExecutePostAsync(request).ConfigureAwait(false);
            Logger.WriteLine($"FileUpload: responseSuccess:{response.IsSuccessful} " +
                             $"responseContent {response.Content}");
            if (response.IsSuccessful)
            {
                try
                {
                    // An empty body is turned into an exception so the general catch reports "no
                    // response content".
                    if (response.Content.Length == 0)
                    {
                        throw new Exception("no response content");
                    }

                    string innerException = null;
                    var tcs = new TaskCompletionSource<SamResponse>();
                    var responseContent = response.Content;
                    // The null-conditionals make obj null when the body parses to null or has no
                    // ResponseStrategy. The error handler records the message but does not mark
                    // the error as handled, so a parse failure still throws into the catch below.
                    var obj = await (JsonConvert
                        .DeserializeObject<BaseUploadResponse<FileUploadResponse>>(responseContent, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                innerException = args.ErrorContext.Error.InnerException?.Message ?? args.ErrorContext.Error.Message;
                                SentryService.Log(new Exception(innerException), Sentry.SentryLevel.Error, apiIdent);
                            }
                        })?.ResponseStrategy?.ProceedWithResponseHandling<FileUploadResponse>(result =>
                        {
                            // A missing message is replaced by an empty string so callers can use
                            // Message without a null check.
                            result.Message ??= string.Empty;
                            tcs.SetResult(result);
                        }));
                    if (obj == null)
                    {
                        // Prefers the recorded parse error text over the generic message.
                        throw new Exception(innerException ?? "Response handling error");
                    }
                    else
                    {
                        // Awaits the strategy's own task, during which the callback is expected to
                        // complete tcs.
                        await obj;
                    }

                    // This await finishes only once the callback has called SetResult, and the
                    // result then supplies Success and Message.
                    responseHandling = await tcs.Task;
                }
                catch (ArgumentNullException na)
                {
                    // Handled like the general case below; it must precede that catch because it
                    // is the more specific type.
                    responseHandling.Message = na.Message;
                    responseHandling.Success = false;
                    SentryService.Log(na, Sentry.SentryLevel.Error, apiIdent);
                }
                catch (Exception ex)
                {
                    // Also receives the exceptions thrown deliberately above, so their texts reach
                    // the caller through Message.
                    responseHandling.Message = ex.Message;
                    responseHandling.Success = false;
                    SentryService.Log(ex, Sentry.SentryLevel.Error, apiIdent);
                }
            }
            else
            {
                // As in the download, the error text comes from the base class's handling of the
                // failed response.
                responseHandling.Message = HandleNonCompletedResponse(response, request, true);
            }

            return responseHandling;
        }
    }
}
