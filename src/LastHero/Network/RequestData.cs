/*
 * Binds typed callbacks to a request: OnSuccess parses the JSON body into T for success, while
 * OnError turns the body into an ErrorMessage and chooses between the caller's fail callback and
 * global error events, logging either way. Both paths end in OnComplete, which runs the complete
 * callback at most once.
 */
using System;
using BestHTTP;
using JetBrains.Annotations;
using LastHero.Network.Data;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace LastHero.Network
{
    public class RequestData<T> : BaseRequest
    {
        /// <summary>
        /// All three callbacks are optional.
        /// </summary>
        public Action<int, T> success;
        public Action<int, ErrorMessage> fail;
        public Action complete;

        /// <summary>
        /// Without a success callback the body is not parsed at all; a null body hands success the
        /// default of T.
        /// </summary>
        public override void OnSuccess(int httpCode, string response)
        {
            if (success == null)
            {
                OnComplete();
                return;
            }
            if (response == null)
            {
                success.Invoke(httpCode, default(T));
                OnComplete();
                return;
            }
            T parsed;
            try
            {
                parsed = JsonConvert.DeserializeObject<T>(response);
            }
            catch (Exception e)
            {
                // A parse failure goes to fail with errorCode -1 and also raises a global
                // RequestError.
                var msg = $"Cannot parse {typeof(T)} message from server";
                ExEvent.NetworkManagerEvents.RequestError.CallAsync(httpCode, 0, msg);
                UnityEngine.Debug.LogError(msg + ": " + e.Message);
                fail?.Invoke(httpCode, new ErrorMessage {errorCode = -1, description = msg});
                OnComplete();
                return;
            }

            success?.Invoke(httpCode, parsed);
            OnComplete();
        }

        public override void OnError(int httpCode, [CanBeNull] string response)
        {
            var parsed = GetErrorMessage(httpCode, response);
            
            // Only a code from 1 to 499 with fail set is left to the caller; no connection, 5xx or
            // no fail callback raise global events, and fail is still called if set. Example: a
            // 404 with fail set only warns; a 503 raises RequestError, then calls fail.
            if (fail != null && httpCode != 0 && httpCode < 500)
            {
                UnityEngine.Debug.LogWarning("Handled error (" + httpCode + ", url: " + url + " error: " + parsed.errorCode + " message: " + parsed.description);
                fail.Invoke(httpCode, parsed);
                OnComplete();
            }
            else
            {
                if (httpCode == 0 || response == null)
                {
                    ExEvent.NetworkManagerEvents.ConnectionError.CallAsync(0, "No connection, request: " + uri.AbsolutePath);
                    UnityEngine.Debug.LogError("Response == null, no server connection");
                }
                else if (httpCode >= 500)
                {
                    ExEvent.NetworkManagerEvents.RequestError.CallAsync(httpCode, parsed.errorCode, parsed.description);
                    UnityEngine.Debug.LogError("Service error (" + httpCode + ", url: " + url + " error: " + parsed.errorCode + " message: " + parsed.description);
                }
                else
                {
                    ExEvent.NetworkManagerEvents.RequestError.CallAsync(httpCode, parsed.errorCode, parsed.description);
                    UnityEngine.Debug.LogWarning("Unhandled error (" + httpCode + "), url: " + url + " error: " + parsed.errorCode + " message: " + parsed.description);
                }

                fail?.Invoke(httpCode, parsed);
                OnComplete();
            }
        }

        /// <summary>
        /// The body is parsed as ErrorMessage only for codes below 500 with text; code 0, null text
        /// and 5xx bodies get a generic message with errorCode -1.
        /// </summary>
        private ErrorMessage GetErrorMessage(int code, string text)
        {
            if (text == null || code == 0)
            {
                return new ErrorMessage
                {
                    errorCode = -1,
                    description = "Service error: " + code
                };
            }

            if (code < 500 && !string.IsNullOrEmpty(text))
            {
                try
                {
                    return JsonConvert.DeserializeObject<ErrorMessage>(text);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Cannot parse error message from server: " + e.Message);
                    return new ErrorMessage {errorCode = -1, description = "Service error: " + code + " , parse error"};
                }
            }

            return new ErrorMessage {errorCode = -1, description = "Service error: " + code};
        }

        /// <summary>
        /// Clearing the reference keeps complete from running twice if both handlers are called.
        /// </summary>
        private void OnComplete()
        {
            if (complete != null)
            {
                complete();
                complete = null;
            }
        }
    }
}
