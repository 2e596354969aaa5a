// Stand-in for Unity Ads: a rewarded video is always ready and, once shown, finishes on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId)
        {
        }

        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            PlayerLoop.Post(() => showOptions.resultCallback(ShowResult.Finished));
        }
    }
}
