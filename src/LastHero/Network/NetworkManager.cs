/*
 * Signs the player in through the account manager, logs in to the identity service, then loads the
 * starting game data and keeps client time in step with the server. Init picks service paths,
 * builds the RestApi and calls AuthAndStart; a successful social login starts the queue worker and
 * then LoadAll. Queued requests share one linked list that QueuePostWorker drains one at a time,
 * while SendWithHeaders routes responses to each request's OnSuccess or OnError. A 401 puts the
 * request back at the front behind a token refresh, and a failed refresh calls Stop, which clears
 * the queue, token and loaded flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using BestHTTP;
using BestHTTP.Forms;
using JetBrains.Annotations;
using ExEvent;
using Managers;
using LastHero.Network.Data;
using Network.Data;
using Newtonsoft.Json;
using UnityEngine;
using Firebase;
using Firebase.Analytics;
using Object = UnityEngine.Object;

namespace LastHero.Network
{
    public class NetworkManager : EventBehaviour
    {
        /// <summary>
        /// Default service roots; Init overwrites all three from the "global" cluster when the
        /// config manager returns a non-empty cluster map.
        /// </summary>
        private string identityPath = "http://game.example/identity/user/1.0/";
        private string walletPath = "http://game.example/wallet/user/1.0/";
        private string heroPath = "http://game.example/lasthero/user/1.0/";

        //local urls - root is computer on which we are running server IP and PORT need to be correct
        private string localIdentityPath = "http://127.0.0.1:9000/identity/user/1.0/";
        /// <summary>
        /// Used instead of the remote hero and wallet paths only in the editor with _isLocalServer
        /// set.
        /// </summary>
        private string localHeroPath = "http://127.0.0.1:9003/lasthero/user/1.0/";
        private string localWalletPath = "http://127.0.0.1:9003/wallet/user/1.0/";

        private string application_name = "LastHero";

        /// <summary>
        /// _isLocalIdentity switches only the identity path and _isLocalServer switches the hero
        /// and wallet paths; both are ignored outside the editor.
        /// </summary>
        [SerializeField] private bool _isLocalIdentity;
        [SerializeField] private bool _isLocalServer;

        /// <summary>
        /// Pending requests in send order: QueueGet and QueuePost append, the 401 handler pushes to
        /// the front, and Stop empties it.
        /// </summary>
        private readonly LinkedList<BaseRequest> requestQueue = new LinkedList<BaseRequest>();
        private RestApi _api;
        private bool _isStarterDataLoaded;

        /// <summary>
        /// Time.realtimeSinceStartup at the last login or token refresh; LoadAll refreshes first
        /// when more than 600 seconds have passed.
        /// </summary>
        private float lastTokenTime;
        /// <summary>
        /// Seconds to add to local UTC to get server time; a server reply of 12:00:30 read at local
        /// 12:00:00 makes this 30.
        /// </summary>
        private double clientServerTimeDiff;

        /// <summary>
        /// timeCoroutine and queueCoroutine are checked for null before starting, so only one time
        /// loop and one queue worker run; Stop nulls all three handles.
        /// </summary>
        private Coroutine timeCoroutine;
        private Coroutine loadCoroutine;
        private Coroutine queueCoroutine;
        /// <summary>
        /// Set whenever Loaded fires; ManualUpdate then fires LoadedLate once on its next call and
        /// clears the flag.
        /// </summary>
        private bool _fireLoadedLate;

        private AccountManager _accountManager;
        private ADSManager _ads;
        private Action _onGameDataLoaded;

        public static NetworkManager Instance => GameManager.NetworkManager;

        public static RestApi Api => Instance._api;

        public static bool IsLoaded => Instance._isStarterDataLoaded;

        public global::Network.Data.NodeConfig NodeConfig { get; private set; }

        /// <summary>
        /// Comes from LoadAll's config request, or from the default NodeConfig Init creates if that
        /// request did not return 200.
        /// </summary>
        public bool IsDeveloperNode => NodeConfig.developerNode;

        public string Token { get; private set; }
        public string AccountId { get; private set; }

        /// <summary>
        /// True once a login or refresh has stored a token; Stop clears it.
        /// </summary>
        public static bool IsAuthorized
        {
            get { return !string.IsNullOrEmpty(Instance.Token); }
        }

        public string IdentityPath
        {
            get { return _isLocalIdentity && Application.isEditor ? localIdentityPath : identityPath; }
        }

        public string HeroPath
        {
            get { return _isLocalServer && Application.isEditor ? localHeroPath : heroPath; }
        }

        public string WalletPath
        {
            get { return _isLocalServer && Application.isEditor ? localWalletPath : walletPath; }
        }

        public static DateTime ServerTime
        {
            get { return Instance.GetServerTime(); }
        }

        /// <summary>
        /// Api is null and no request goes out until this runs; authentication starts at its end,
        /// so all fields are assigned first.
        /// </summary>
        public void Init(NetworkConfigManager networkConfigManager, AccountManager accountManager,
            QuestsManager questsManager, ADSManager ads, Action onGameDataLoaded)
        {
            AccountId = "<none>";
            NodeConfig = new global::Network.Data.NodeConfig();

            var clusters = networkConfigManager.GetClusters();
            if (clusters != null && clusters.Count > 0)
            {
                // Reads the identity, wallet and lasthero entries of the "global" cluster.
                identityPath = clusters["global"]["identity"];
                walletPath = clusters["global"]["wallet"];
                heroPath = clusters["global"]["lasthero"];
            }

            _api = new RestApi(this, questsManager);
            _ads = ads;
            _accountManager = accountManager;
            _onGameDataLoaded = onGameDataLoaded;
            AuthAndStart();
        }

        #region public

        /// <summary>
        /// Fires LoadedLate at most once per Loaded, on the first call after Loaded fired.
        /// </summary>
        public void ManualUpdate()
        {
            if (_fireLoadedLate)
            {
                _fireLoadedLate = false;
                NetworkManagerEvents.LoadedLate.Call();
            }
        }

        public DateTime GetServerTime()
        {
            // Before the first time reply arrives the offset is 0, so this returns plain UtcNow.
            return DateTime.UtcNow.AddSeconds(clientServerTimeDiff);
        }

        #endregion

        #region lifecycle

        /// <summary>
        /// On social success a sign-up event is logged and the credentials go to identity; a social
        /// failure is only logged, so nothing further starts.
        /// </summary>
        private void AuthAndStart()
        {
            _accountManager.AuthenticateDefault
            (
                (network, userId, socialToken) =>
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSignUp,
                        FirebaseAnalytics.ParameterSignUpMethod, network.ToString());
                    // This callback runs only on the login's success path, so a failed login never
                    // starts LoadAll.
                    LoginSocial(network, userId, socialToken,
                        _ => { loadCoroutine = StartCoroutine(LoadAll()); }
                    );
                },
                (network, msg) => { Debug.LogError("Failed auth through social network " + network); }
            );
        }

        /// <summary>
        /// Runs in order: optional token refresh, time sync, node config, then start data,
        /// reporting progress 0.3, 0.8, 0.95 and 1. Yielding on a started HTTPRequest waits for it
        /// to finish before the next step.
        /// </summary>
        private IEnumerator LoadAll()
        {
            // Already loaded, as after a second login: no requests, the Loaded signals are just
            // replayed after the frame ends.
            if (IsLoaded)
            {
                yield return new WaitForEndOfFrame();
                NetworkManagerEvents.Loaded.Call();
                _fireLoadedLate = true;
                yield break;
            }

            // Example: a token granted at 100 s with LoadAll reaching here at 750 s gives 650 >
            // 600, so a refresh is sent and awaited first.
            if (Time.realtimeSinceStartup - lastTokenTime > 600)
            {
                Debug.LogWarning("Refreshing token before LoadAll, for sure");
                var tokenReq = SendWithHeaders(CreateRefreshRequestData());
                yield return StartCoroutine(tokenReq);
            }

            // Not awaited; the offset updates whenever the reply arrives, possibly after the later
            // steps.
            GetTimeFromServer();
            GameEvents.LoadingProgress.Call(.3f);

            var configReq = SendWithHeaders(new RequestData<global::Network.Data.NodeConfig>
            {
                method = HTTPMethods.Get,
                url = HeroPath + "config"
            });

            yield return StartCoroutine(configReq);

            // A failed config request keeps Init's default NodeConfig and loading goes on.
            if (configReq.Response != null && configReq.Response.StatusCode == 200)
                NodeConfig = JsonConvert.DeserializeObject<global::Network.Data.NodeConfig>(configReq.Response.DataAsText);
            GameEvents.LoadingProgress.Call(.8f);

            var complexReq = SendWithHeaders(new RequestData<ComplexStartData>
            {
                method = HTTPMethods.Get,
                url = HeroPath + "start"
            });

            yield return StartCoroutine(complexReq);

            // Without start data loading ends here: no store is refreshed, Loaded never fires and
            // the time loop is not started.
            if (complexReq.Response == null || complexReq.Response.StatusCode != 200)
                yield break;

            // TypeNameHandling.None makes Newtonsoft ignore type names in the payload, so only the
            // declared types of ComplexStartData are built.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };

            var complexData = JsonConvert.DeserializeObject<ComplexStartData>(complexReq.Response.DataAsText, settings);
            // Runs on the parsed data before any store below receives it.
            complexData.FillInternalProperties();
            GameEvents.LoadingProgress.Call(.95f);

            PalaceParameters.Refresh(complexData.parameters);
            Palace.Refresh(complexData.palace, complexData.rooms);
            DecorationsStorage.Refresh(complexData.decorations);
            Wallet.ResetCurrency(complexData.wallet);
            Wallet.ResetItems(complexData.walletItems);
            Missions.Refresh(complexData.missions);
            WorkbenchesStorage.Reset(complexData.workbenches);
            Heroes.Reset(complexData.heroes);
            Visitors.Refresh(complexData.visitors);
            Warcamp.Refresh(complexData.warcamp);

            GameEvents.LoadingProgress.Call(1f);

            _ads.Init(complexData.ads);

            // Set before the callbacks so _onGameDataLoaded and Loaded handlers already see
            // IsLoaded as true.
            _isStarterDataLoaded = true;
            _onGameDataLoaded?.Invoke();

            NetworkManagerEvents.Loaded.Call();
            _fireLoadedLate = true;

            // Only the first successful load starts the 60-second time sync; later loads reuse it
            // unless Stop has cleared the handle.
            if (timeCoroutine == null)
                timeCoroutine = StartCoroutine(TimeRoutine());

            loadCoroutine = null;
            
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
        }

        /// <summary>
        /// Clearing the flag makes the next LoadAll fetch everything again instead of just
        /// replaying Loaded; authentication also runs again.
        /// </summary>
        public void DebugReloadData()
        {
            _isStarterDataLoaded = false;
            AuthAndStart();
        }

        /// <summary>
        /// StopAllCoroutines halts the queue worker, time loop and any load in progress, so the
        /// handles are nulled to let the next login start them again.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();
            timeCoroutine = null;
            loadCoroutine = null;
            queueCoroutine = null;

            requestQueue.Clear();
            Token = null;
            _isStarterDataLoaded = false;
        }

        #endregion

        #region private

        /// <summary>
        /// Only appends; nothing is sent until QueuePostWorker, which starts after a successful
        /// login, reaches it. Callbacks run through RequestData once the response arrives.
        /// </summary>
        public void QueuePost<T>(string url,
            Dictionary<string, string> parameters,
            Action<int, T> success = null,
            Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            var requestData = new RequestData<T>
            {
                method = HTTPMethods.Post,
                parameters = parameters,
                url = url,
                success = success,
                fail = fail,
                complete = complete
            };
            requestQueue.AddLast(requestData);
        }

        /// <summary>
        /// Same as QueuePost but with GET; the parameters still go through AddField in
        /// SendWithHeaders.
        /// </summary>
        public void QueueGet<T>(string url,
            Dictionary<string, string> parameters,
            Action<int, T> success = null,
            Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            var requestData = new RequestData<T>
            {
                method = HTTPMethods.Get,
                parameters = parameters,
                url = url,
                success = success,
                fail = fail,
                complete = complete
            };
            requestQueue.AddLast(requestData);
        }

        /// <summary>
        /// Sends at once and returns the request so callers can yield on it. The response goes:
        /// none to OnError(0), 200 to OnSuccess, 401 on a normal request to a retry, a non-200
        /// refresh to Stop and AuthError, anything else to OnError.
        /// </summary>
        private HTTPRequest SendWithHeaders(BaseRequest requestData)
        {
            Debug.Log("Send: " + requestData.url);
            var req = new HTTPRequest(
                requestData.uri,
                requestData.method,
                (originalRequest, response) =>
                {
                    if (response == null)
                    {
                        requestData.OnError(0, "No connection");
                    }
                    else if (response.StatusCode == 200)
                    {
                        requestData.OnSuccess(response.StatusCode, response.DataAsText);
                    }
                    else if (!requestData.isRefreshRequest && response.StatusCode == 401)
                    {
                        // Two AddFirst calls put the refresh ahead of the original, so the worker
                        // gets a new token first and then resends the original with it. The
                        // original's callbacks do not run for this 401.
                        requestQueue.AddFirst(requestData);
                        requestQueue.AddFirst(CreateRefreshRequestData());
                    }
                    else if (requestData.isRefreshRequest)
                    {
                        Debug.LogError("Error while refreshing token, stopping NetworkManager");
                        Stop();
                        ExEvent.NetworkManagerEvents.AuthError.CallAsync(500, 0, "Error while refreshing token");
                    }
                    else
                    {
                        requestData.OnError(response.StatusCode, response.DataAsText);
                    }
                }
            )
            {
                // Parameters are sent as url-encoded form fields.
                FormUsage = HTTPFormUsage.UrlEncoded
            };

            if (requestData.parameters != null)
            {
                foreach (var parameter in requestData.parameters)
                {
                    req.AddField(parameter.Key, parameter.Value);
                }
            }

            // The token header is added only once a token exists, so the social login request goes
            // without it.
            if (!string.IsNullOrEmpty(Token))
                req.AddHeader("X-Access-Token", Token);

            req.AddHeader("X-Application-Name", application_name);

            req.Send();
            return req;
        }

        /// <summary>
        /// Posts the current token; success replaces Token and resets lastTokenTime, and
        /// isRefreshRequest keeps a 401 on it from queueing yet another refresh.
        /// </summary>
        private RequestData<AuthMessage> CreateRefreshRequestData()
        {
            var requestData = new RequestData<AuthMessage>
            {
                url = IdentityPath + "token/refresh",
                method = HTTPMethods.Post,
                parameters = new Dictionary<string, string>
                {
                    {"token", Token}
                },
                success = (code, lr) =>
                {
                    Token = lr.token;
                    lastTokenTime = Time.realtimeSinceStartup;
                },
                fail = (code, message) => { NetworkManagerEvents.TokenError.CallAsync(); },
                isRefreshRequest = true
            };

            return requestData;
        }

        /// <summary>
        /// Posts the social credentials with device details to identity; a 200 stores token and
        /// account id, reports progress 0.1 and starts the queue worker if it isn't running.
        /// </summary>
        private void LoginSocial(SocialNetwork socialNetwork, string socialUserId, string socialToken,
            [CanBeNull] Action<AuthMessage> callback = null)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("social_id", socialNetwork.ToString());
            parameters.Add("unique_id", socialUserId);
            parameters.Add("social_token", socialToken);
            parameters.Add("client_version", "1.0");
            parameters.Add("device_type", SystemInfo.deviceType.ToString());
            parameters.Add("display", Screen.height + "x" + Screen.width);
            parameters.Add("os", Application.platform.ToString());
            parameters.Add("osVersion", SystemInfo.operatingSystem);

            RequestData<AuthMessage> request = new RequestData<AuthMessage>
            {
                url = IdentityPath + "auth/social",
                method = HTTPMethods.Post,
                parameters = parameters,
                success = (code, lr) =>
                {
                    if (code == 200)
                    {
                        Token = lr.token;
                        AccountId = lr.accountId;
                        lastTokenTime = Time.realtimeSinceStartup;
                        GameEvents.LoadingProgress.Call(.1f);
                        NetworkManagerEvents.Authorized.Call();
                        if (queueCoroutine == null)
                            queueCoroutine = StartCoroutine(QueuePostWorker());
                    }
                    else
                    {
                        Debug.LogError("identity auth/social error, code: " + code + " error: " + lr.errorCode +
                                       " message: " + lr.description);
                        NetworkManagerEvents.AuthError.CallAsync(code, lr.errorCode, lr.description);
                    }

                    // The caller's callback gets the parsed reply here; the fail path below never
                    // calls it.
                    callback?.Invoke(lr);
                },
                fail = (code, message) =>
                {
                    Debug.LogError("identity auth/social error, http code: " + code + " error: " +
                                   message.errorCode + " message: " + message.description);
                    NetworkManagerEvents.AuthError.CallAsync(code, message.errorCode, message.description);
                }
            };

            SendWithHeaders(request);
        }

        /// <summary>
        /// Sends strictly one request at a time: each is removed before sending and awaited, so a
        /// 401 retry pushed during it goes next. An empty queue is checked again after each frame.
        /// </summary>
        private IEnumerator QueuePostWorker()
        {
            while (true)
            {
                while (requestQueue.Count > 0)
                {
                    var curRequest = requestQueue.First.Value;
                    requestQueue.RemoveFirst();

                    var selfReq = SendWithHeaders(curRequest);

                    yield return StartCoroutine(selfReq);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// The try covers only exceptions thrown while creating or sending the request, not failed
        /// responses.
        /// </summary>
        private IEnumerator TimeRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(60);
                try
                {
                    GetTimeFromServer();
                }
                catch (Exception e)
                {
                    Debug.LogError("Error getting server time");
                    Debug.LogException(e);
                }
            }
        }

        private void GetTimeFromServer()
        {
            SendWithHeaders(new RequestData<TimeData>
            {
                method = HTTPMethods.Get,
                url = HeroPath + "time",
                success = (code, time) =>
                {
                    if (code == (int) HttpStatusCode.OK)
                    {
                        // Offset is server time minus local UTC at receipt, ignoring travel time;
                        // a reply of 10:00:05 read at local 10:00:02 gives 3 seconds.
                        clientServerTimeDiff = (time.time.Subtract(DateTime.UtcNow)).TotalSeconds;
                    }
                }
            });
        }

        #endregion
    }
}
