/*
 * Sends commands to the game server as HTTP calls through Unity's WWW and hands back typed
 * replies. A Send overload serializes the request with FullSerializer and starts the SendRequest
 * coroutine. That coroutine builds the URL, waits, shows a popup on transport errors, and parses
 * the text as a BaseResponse envelope or as the bare reply type before calling back.
 * UpdateServerAdress must run before requests go out, and OnEnable must find a
 * CheckInternetConnection. The _working flag, set in OnEnable and cleared in OnDisable, cancels
 * replies still in flight.
 */
using Assets.Scripts.Network.Protocol;
using FullSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Network
{
    [AddComponentMenu("TorbeTro/WebRequestManager"), DisallowMultipleComponent]
    public class WebRequestManager : MonoBehaviour
    {
        /// <summary>
        /// While a handler is attached, each request reports progress from 0 to 1 once per frame,
        /// then 1 on completion. Requests running together all report to the same handlers.
        /// </summary>
        public event Action<float> DownloadProgress;

        private readonly fsSerializer _serializer = new fsSerializer();
        /// <summary>
        /// Rebuilt in OnEnable to hold only the JSON content type, and sent with POST requests
        /// only.
        /// </summary>
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private string _serverAdress;
        /// <summary>
        /// Disabling a MonoBehaviour does not stop its coroutines. SendRequest checks this flag
        /// after waiting and drops the reply and disposes the WWW once the component is disabled.
        /// </summary>
        private bool _working;

        /// <summary>
        /// Send calls Check on this without a null test, so a CheckInternetConnection must exist in
        /// the scene when this component is enabled.
        /// </summary>
        private CheckInternetConnection _checkInternetConnection;

        private static WebRequestManager _instance;
        /// <summary>
        /// Once OnApplicationQuit sets this, Instance returns null for the rest of the run, even if
        /// _instance still holds a manager.
        /// </summary>
        private static bool _quit;

        public static WebRequestManager Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed manager as null, which triggers a
                // fresh scene search.
                if (_instance == null)
                {
                    if (_quit)
                    {
                        return null;
                    }
                    _instance = FindObjectOfType<WebRequestManager>();
                }

                return _quit ? null : _instance;
            }
        }

        /// <summary>
        /// The first manager to wake survives; extra copies from reloaded scenes, or woken after it
        /// in the same scene, are destroyed. Until _instance is set, this one becomes it.
        /// </summary>
        private void Awake()
        {
            var instances = FindObjectsOfType<WebRequestManager>();
            if (instances.Length > 1 && _instance != null)
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    if (instances[i] != _instance)
                    {
                        Destroy(instances[i].gameObject);
                    }
                }
            }
            else
            {
                _instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
        }

        void OnApplicationQuit()
        {
            _quit = true;
        }

        private void OnEnable()
        {
            _headers.Clear();
            _headers.Add("Content-Type", "application/json");
            _checkInternetConnection = FindObjectOfType<CheckInternetConnection>();
            _working = true;
        }

        private void OnDisable()
        {
            _working = false;
        }

        /// <summary>
        /// Until this holds a non-empty address, SendRequest drops every request without calling
        /// back.
        /// </summary>
        public void UpdateServerAdress(string url)
        {
            _serverAdress = url;
        }

        public void Send<TRequest, TResponse>(Commands cmd, TRequest request, Action<TResponse> responeCallback)
        {
            // When Check returns false, the request is dropped here with no callback and no log.
            if (!_checkInternetConnection.Check("8.8.8.8")) return;

            string jsonData = string.Empty;
            // A null request leaves jsonData empty, which makes SendRequest use GET instead of
            // POST. A serialization failure is logged and the request dropped.
            if (request != null)
            {
                try
                {
                    jsonData = Serialize(typeof(TRequest), request);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return;
                }
            }

            StartCoroutine(SendRequest(cmd.ToString(), jsonData, responeCallback));
        }

        public void Send<TResponse>(Commands cmd, Action<TResponse> responeCallback)
        {
            if (!_checkInternetConnection.Check("8.8.8.8")) return;

            StartCoroutine(SendRequest(cmd.ToString(), string.Empty, responeCallback));
        }

        public void Send<TRequest>(Commands cmd, TRequest request)
        {
            if (!_checkInternetConnection.Check("8.8.8.8")) return;

            string jsonData = string.Empty;
            if (request != null)
            {
                try
                {
                    jsonData = Serialize(typeof(TRequest), request);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return;
                }
            }

            // Fire-and-forget: the int type argument only fills the generic slot. With a null
            // callback the reply is never parsed, though a transport error still shows the popup.
            StartCoroutine(SendRequest<int>(cmd.ToString(), jsonData, null));
        }

        private IEnumerator SendRequest<TResponse>(string cmd, string jsonData, Action<TResponse> callback)
        {
            if (string.IsNullOrEmpty(_serverAdress)) yield break;

            bool isPost = !string.IsNullOrEmpty(jsonData);
            WWW webRequest;

            if (isPost)
            {
                var postData = Encoding.UTF8.GetBytes(jsonData);
                // The URL is the address, a slash and the Commands member name. For address A and
                // member X it is A/X, so an address ending in a slash yields A//X.
                webRequest = new WWW(_serverAdress + "/" + cmd, postData, _headers);
            }
            else
            {
                webRequest = new WWW(_serverAdress + "/" + cmd);
            }

            // With a progress handler, the loop polls at the end of each frame and can stop early
            // once _working is false. Without one, yielding the WWW waits for completion in a
            // single step.
            if (DownloadProgress != null)
            {
                while (!webRequest.isDone)
                {
                    if (!_working)
                    {
                        webRequest.Dispose();
                        yield break;
                    }

                    DownloadProgress(webRequest.progress);
                    yield return new WaitForEndOfFrame();
                }

                DownloadProgress(1f);
            }
            else
            {
                yield return webRequest;
            }

            if (!_working)
            {
                webRequest.Dispose();
                yield break;
            }

            // A transport error ends the request: it is logged, the popup is shown and the
            // callback is never called.
            if (!string.IsNullOrEmpty(webRequest.error))
            {
                Debug.LogError("[WebRequestManager] " + cmd + " Recive error: " + webRequest.error);

                Assets.Scripts.UI.Popup.PopupManager.Instance.ShowPoorInternetPopup();

                webRequest.Dispose();

                yield break;
            }

            string txt = webRequest.text;
            webRequest.Dispose();

            // An exception thrown by Deserialize escapes the coroutine and ends it, so a reply
            // that fails to parse never reaches the callback.
            if (callback != null)
            {
                // Unknown fields are let through here, since a bare reply has none of the envelope's.
                var response = Deserialize<BaseResponse<TResponse>>(txt, true);

                if (response == null)
                {
                    Debug.LogException(new Exception("Deserialize response from " + cmd + " ex! Response:\n" + txt));
                    yield break;
                }

                // A null status means the reply had no status key. Such a reply is not an
                // envelope, so the text is parsed again, strictly, as TResponse itself. For
                // example, a top level holding only balance and experience fills
                // BalanceAndExpResponse this way. A reply with status and content keys takes the
                // other branch, which hands over content.
                if (response.status == null)
                {
                    var content = Deserialize<TResponse>(txt);
                    InvokeResponseCallback(callback, cmd, content);
                }
                else
                {
                    // A nonzero error code is logged with the command and message, and the
                    // callback is skipped.
                    if (response.status.error != 0)
                    {
                        Debug.LogException(new Exception(DateTime.Now.ToShortTimeString() + " Server error:\n" +
                                         cmd + "\nError Code: " + response.status.error + "\nMessage: " +
                                         response.status.message));
                        yield break;
                    }

                    InvokeResponseCallback(callback, cmd, response.content);
                }
            }
        }

        private void InvokeResponseCallback<TResponse>(Action<TResponse> callback, string cmd, TResponse content)
        {
            if (callback == null) return;

            if (!_working) return;

            // Exceptions from the callback are caught and logged rather than escaping into the
            // coroutine.
            try
            {
                callback(content);
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "[WebRequestManager] Exception on Invoke callback for " + cmd + ": " + e.Message + "\n" +
                    e.StackTrace);
            }
        }

        private string Serialize(Type type, object value)
        {
            fsData data;
            // AssertSuccessWithoutWarnings throws on failure or on any warning, and Send catches
            // that, logs it and drops the request. CompressedJson prints without whitespace.
            _serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();
            return fsJsonPrinter.CompressedJson(data);
        }

        private T Deserialize<T>(string serializedState, bool unknownFieldsAllowed = false)
        {
            fsData data = fsJsonParser.Parse(serializedState);
            object deserialized = null;
            // Throws on failure, and on any warning, including for unknown fields in the reply,
            // unless they are allowed.
            var result = _serializer.TryDeserialize(data, typeof(T), ref deserialized);
            // A failed result always throws. A successful result with warnings throws only when
            // unknownFieldsAllowed is false, so the flag lets every kind of warning through, not
            // only unknown fields.
            if (result.Failed || !unknownFieldsAllowed) result.AssertSuccessWithoutWarnings();

            return (T)deserialized;
        }
    }
}
