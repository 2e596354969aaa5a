// Replacement for BestHTTP handing on to System.Net.Http: a request sent on a worker thread, finished on the main thread, and an IEnumerator until then.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Forms;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest : IEnumerator
    {
        private static readonly HttpClient Client = new HttpClient();

        private static int _inFlight;

        // Host side (not BestHTTP's): requests sent whose answer is not yet handed to the player loop.
        public static int InFlight => Volatile.Read(ref _inFlight);

        private readonly Uri _uri;
        private readonly HTTPMethods _method;
        private readonly OnRequestFinishedDelegate _callback;
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private bool _finished;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _method = methodType;
            _callback = callback;
        }

        // Fields are always sent url-encoded in the body.
        public HTTPFormUsage FormUsage { get; set; }

        public HTTPResponse Response { get; private set; }

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            var message = new HttpRequestMessage(_method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, _uri);
            foreach (var header in _headers)
            {
                // Headers that .NET counts as content headers, such as Content-Type, are refused
                // by TryAddWithoutValidation on the request's own headers and are not sent,
                // whereas BestHTTP sends every header given to AddHeader.
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (_fields.Count > 0)
            {
                message.Content = new FormUrlEncodedContent(_fields);
            }

            Interlocked.Increment(ref _inFlight);
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using (message)
                    using (var answer = await Client.SendAsync(message))
                    {
                        response = new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync());
                    }
                }
                catch (Exception)
                {
                    response = null;
                }

                PlayerLoop.Post(() => Finish(response));
                Interlocked.Decrement(ref _inFlight);
            });
            return this;
        }

        private void Finish(HTTPResponse response)
        {
            Response = response;
            try
            {
                if (_callback != null)
                {
                    _callback(this, response);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _finished = true;
            }
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !_finished;
        }

        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }
    }
}
