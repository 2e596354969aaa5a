/*
 * Holds what one HTTP call needs (url, method, form fields, refresh flag) and declares the two
 * handlers that receive its outcome, a 200 body or an error.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using JetBrains.Annotations;
using LastHero.Network.Data;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace LastHero.Network
{
    public abstract class BaseRequest
    {
        public string url;
        public Uri uri => new Uri(url);
        public HTTPMethods method;
        public Dictionary<string, string> parameters;
        public bool isRefreshRequest;

        public abstract void OnSuccess(int code, string data);
        public abstract void OnError(int code, string text);
    }
}
