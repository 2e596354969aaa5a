/*
 * Shows rewarded video ads and, when one is watched to the end, asks the game server to grant the
 * matching reward. Each Show method resets the reward flag, stores static success and fail
 * callbacks, and calls ShowVideo. The ad result handler only records the outcome, and Update
 * dispatches it on the next frame through OnSuccess or OnFail, which clear both callbacks. Server
 * replies refresh the cached ADSData that the CanShow checks read, and sound is paused while an ad
 * plays.
 */
using System;
using LastHero.Network;
using LastHero.Network.Data;
using Network.Data;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Managers
{
	public  class ADSManager : MonoBehaviour
	{
		/// <summary>
		/// Instance field guarding Init, so data and the ad SDK are set up only on the first call
		/// for this component.
		/// </summary>
		private bool _init = false;
		
		private const string unityId = "YOUR_UNITY_ADS_GAME_ID";
		private const string unityPlacementId = "rewardedVideo";

		private static System.Action _success;
		private static System.Action _failed;

		private static ADSData _data;
		
		public static ADSData Data => _data;
		
		public void Init(ADSData data)
		{
			if (_init)
				return;
			_data = data;
			_init = true;
			Advertisement.Initialize (unityId);
		}

		private static bool _rewarded;
		private static bool _pauseSound = false;
		private static bool _videoClosed;

		/// <summary>
		/// Applies the pause flag set by ShowVideo and HandleShowResult to the global listener each
		/// frame.
		/// </summary>
		private void Update()
		{
			if (AudioListener.pause != _pauseSound)
			{
				AudioListener.pause = _pauseSound;
			}

			// The flag is consumed here, so each closed video triggers exactly one of the two
			// callbacks.
			if (_videoClosed)
			{
				_videoClosed = false;
				if (_rewarded)
				{
					OnSuccess();
				}
				else
				{
					OnFail();
				}
			}
		}

		public static void TestShow(System.Action success, System.Action failed = null)
		{
			_rewarded = false;
			_success = success;
			_failed = failed;
			
			ShowVideo();
		}

		public static bool IsVideoLoaded()
		{
			return Advertisement.IsReady(unityPlacementId);
		}

		private static void ShowVideo()
		{
			// If no ad is ready, the fail callback runs immediately, before ShowVideo returns.
			if (Advertisement.IsReady(unityPlacementId)) {
				_pauseSound = true;
				ShowOptions options = new ShowOptions();
				options.resultCallback = HandleShowResult;
				Advertisement.Show(unityPlacementId, options);
			}
			else OnFail();
		}

		public static bool CanShowMarket()
		{
			// Allowed when views remain or the cooldown time is earlier than server time; false
			// until Init has supplied data.
			return _data != null && IsVideoLoaded() && (_data.marketAvail > 0 || _data.marketCooldown < NetworkManager.ServerTime);
		}
		
		public static bool CanSpeedupMission()
		{
			return _data != null && IsVideoLoaded() && (_data.missionsAvail > 0 || _data.missionsCooldown < NetworkManager.ServerTime);
		}

		
		public static void SpeedupMission(MissionGroupItem quest, System.Action completeCallback)
		{
			// Every path ends in completeCallback, including a server error after a watched ad.
			_rewarded = false;
			_failed = () =>
			{
				completeCallback();
			};
			
			_success = () =>
			{
				NetworkManager.Api.SpeedupMissionByAds(quest.ResourceId, data =>
				{
					_data = data.ads;
					completeCallback();
				}, 
				(code, msg) =>
				{
					completeCallback();
				});
			};
			
			ShowVideo();
		}
		
		public static void ShowRewardedMarketVideo(System.Action<CurrencyAmount> completeCallback)
		{
			_rewarded = false;
			
			_failed = () =>
			{
				completeCallback(CurrencyAmount.Empty);
			};
			
			_success = () =>
			{
				NetworkManager.Api.ConsumeMarketVideo(data =>
				{
					_data = data.ads;
					completeCallback(data.reward);
				}, 
				(code, msg) =>
				{
					completeCallback(CurrencyAmount.Empty);
				});
			};
			
			ShowVideo();
		}

		public static void ShowRewardedChestVideo(string missionId, ChestItem chest, Action<ChestRewardData> successCallback, Action failCallback)
		{
			_rewarded = false;
			
			// The fail callback runs both when the ad is not fully watched and when the server
			// rejects the claim.
			_failed = failCallback;
			
			_success = () =>
			{
				NetworkManager.Api.ConsumeMissionChestVideo(missionId, chest, data =>
				{
					successCallback(data.chestReward);
				}, 
				(code, msg) =>
				{
					
					failCallback();
				});
			};
			
			ShowVideo();
		}

		public static long GetCrystalsForVideo()
		{
			return Data == null ? 0 : Data.marketReward.amount;
		}
		
		private static void OnSuccess()
		{
			if (_success != null)
			{
				_success();
			}

			_failed = null;
			_success = null;
		}
		
		private static void OnFail()
		{
			if (_failed != null)
			{
				_failed();
			}

			_failed = null;
			_success = null;
		}

		private static void HandleShowResult (ShowResult result) {
			// Only a finished view earns the reward; skipped and failed results leave it false.
			if (result == ShowResult.Finished) {
				_rewarded = true;
			} else if (result == ShowResult.Skipped) {
				_rewarded = false;
			} else if (result == ShowResult.Failed) {
				_rewarded = false;
			}

			_videoClosed = true;
			
			_pauseSound = false;
		}

	}
}
