using System;
using System.Linq;
using RestSharp;
using Sentry;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api
{
    /// <summary>
    /// Error reporting of the app. Every entry is written to the log and handed to Sentry with
    /// its level and tags. Sentry sends only after the SDK was initialised (SentrySdk.Init); this
    /// code base does not initialise it, so there the Sentry part does nothing. A failure of the
    /// reporting itself is logged and never reaches the caller.
    /// </summary>
    public static class SentryService
    {
        private const string TAG_KEY = "tag";
        private const string METHOD_KEY = "method";
        private const string MODULE_KEY = "module";
        private const string MODULE_HEADER = "MODULE";

        /// <summary>
        /// Reports an exception. tag names the part of the app (a class name or an API
        /// identifier), method the operation.
        /// </summary>
        public static void Log(Exception exception, SentryLevel level = SentryLevel.Error, string tag = null,
            string method = null)
        {
            if (exception == null)
            {
                return;
            }

            Logger.WriteLine($"[{level}] {Describe(tag, method)}{exception}");

            try
            {
                SentrySdk.CaptureException(exception, scope =>
                {
                    scope.Level = level;
                    SetTag(scope, TAG_KEY, tag);
                    SetTag(scope, METHOD_KEY, method);
                });
            }
            catch (Exception e)
            {
                Logger.WriteLine("SentryService.Log: " + e.Message);
            }
        }

        /// <summary>
        /// Reports a message that comes without an exception.
        /// </summary>
        public static void LogInfo(string message, SentryLevel level = SentryLevel.Info)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            Logger.WriteLine($"[{level}] {message}");
            CaptureMessage(message, level, null);
        }

        /// <summary>
        /// Reports a request that did not complete (transport error, timeout, abort). The report
        /// holds the MODULE header, the response status, the HTTP status and the error message;
        /// no other header and no form value, so tokens and passwords stay out of it.
        /// </summary>
        public static void LogApiResponseNotCompletedError(IRestResponse restResponse, IRestRequest request,
            SentryLevel level)
        {
            var module = request?.Parameters?
                .FirstOrDefault(p => p.Type == ParameterType.HttpHeader && p.Name == MODULE_HEADER)?
                .Value?.ToString();

            var message = restResponse == null
                ? $"API request {module} got no response"
                : $"API request {module} not completed: status {restResponse.ResponseStatus}, " +
                  $"HTTP {(int)restResponse.StatusCode}, {restResponse.ErrorMessage}";

            Logger.WriteLine($"[{level}] {message}");
            CaptureMessage(message, level, module);
        }

        /// <summary>
        /// Records that the user switched the app to forced offline mode.
        /// </summary>
        public static void LogOfflineMode()
        {
            const string message = "User switched to forced offline mode";
            Logger.WriteLine(message);

            try
            {
                SentrySdk.AddBreadcrumb(message, "offline");
            }
            catch (Exception e)
            {
                Logger.WriteLine("SentryService.LogOfflineMode: " + e.Message);
            }

            CaptureMessage(message, SentryLevel.Info, null);
        }

        private static void CaptureMessage(string message, SentryLevel level, string module)
        {
            try
            {
                SentrySdk.CaptureMessage(message, scope =>
                {
                    scope.Level = level;
                    SetTag(scope, MODULE_KEY, module);
                }, level);
            }
            catch (Exception e)
            {
                Logger.WriteLine("SentryService: " + e.Message);
            }
        }

        private static void SetTag(Scope scope, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                scope.SetTag(key, value);
            }
        }

        private static string Describe(string tag, string method)
        {
            if (string.IsNullOrWhiteSpace(tag) && string.IsNullOrWhiteSpace(method))
            {
                return string.Empty;
            }

            return string.IsNullOrWhiteSpace(method) ? $"{tag}: " : $"{tag}.{method}: ";
        }
    }
}
