/*
 * Settings window showing version, account id and a language-specific logo, plus debug actions
 * sent through the network API. Show hides the developer switches unless this is a developer node
 * and always resets to the production layout; DeveloperLayout flips between the two.
 */
using System.Collections.Generic;
using LastHero.Network;
using LastHero.Network.Data;
using TMPro;
using UI.Windows;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : BaseWindow
{
	public static SettingsWindow Instance;

	[SerializeField]
	private TextMeshProUGUI _accountText;

	[SerializeField]
	private TextMeshProUGUI _versionText;

	[SerializeField]
	private GameObject _developerSwitches;

	[SerializeField]
	private GameObject _developerLayout;

	[SerializeField]
	private GameObject _productionLayout;

	[SerializeField]
	private Image _logoImage;

	[SerializeField]
	private Sprite _logoRU;

	[SerializeField]
	private Sprite _logoEN;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	public void Close()
	{
		CloseWindow();
	}

	public void CleanAccountPressed()
	{
		NetworkManager.Api.DebugAccountDelete(delegate(bool data)
		{
			// Runs after the server reply: local preferences are wiped and a reset event raised
			// before closing.
			PlayerPrefs.DeleteAll();
			ExEvent.DebugEvents.OnReset.Call();
			Debug.Log("Account cleaned");
			Close();
		});
	}

	public void CompleteBlocker()
	{
		NetworkManager.Api.DebugCompleteBlocker(delegate
		{
			Close();
		});
	}

	public void SetLevel20Pressed()
	{
		NetworkManager.Api.DebugSetLevel(20, delegate
		{
			Close();
		});
	}

	public void AddExp1000Pressed()
	{
		NetworkManager.Api.DebugAddExp(1000L, delegate
		{
		});
	}

	public void AddExp10000Pressed()
	{
		NetworkManager.Api.DebugAddExp(10000L, delegate
		{
		});
	}

	public void AddCry100Pressed()
	{
		List<CurrencyAmount> donate = new List<CurrencyAmount>
		{
			new CurrencyAmount(Currency.CRYSTAL, 100L)
		};
		NetworkManager.Api.DebugDonate(donate);
	}

	public void AddGold1000Pressed()
	{
		List<CurrencyAmount> donate = new List<CurrencyAmount>
		{
			new CurrencyAmount(Currency.GOLD, 1000L)
		};
		NetworkManager.Api.DebugDonate(donate);
	}

	public void RewindTime1HourPressed()
	{
		// After the server shifts time, workbenches and missions are re-requested and the quests
		// timer reset so local timers follow.
		NetworkManager.Api.DebugDonateTime(3600, delegate
		{
			NetworkManager.Api.GetWorkbenches();
			NetworkManager.Api.RefreshMissions(null);
			GameManager.QuestsManager.ResetTimer();
		});
	}

	public void ShowAds()
	{
		Managers.ADSManager.TestShow(delegate
		{
		});
	}

	public void DeveloperLayout(bool dev)
	{
		_developerLayout.SetActive(dev);
		_productionLayout.SetActive(!dev);
	}

	public void Show()
	{
		// Layouts reset on every open, so the developer layout never carries over.
		_developerSwitches.SetActive(NetworkManager.Instance.IsDeveloperNode);
		_developerLayout.SetActive(value: false);
		_productionLayout.SetActive(value: true);
		// Russian gets its own logo; every other language uses the English one.
		_logoImage.sprite = ((TranslationManager.CurrentLanguage() == SystemLanguage.Russian) ? _logoRU : _logoEN);
		ShowWindow();
		_versionText.text = "Version: " + ApplicationVersion.version + "/" + ApplicationVersion.build;
		_accountText.text = NetworkManager.Instance.AccountId;
	}
}
