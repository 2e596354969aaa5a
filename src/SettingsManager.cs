/*
 * Persists client settings in PlayerPrefs. Flags are stored as 1 or 0. Unset keys fall back to
 * defaults: music and sounds on, language -1, push ids -1, anonymous login off. Only
 * UniqueDeviceId and TutEventSent write during a read. UniqueDeviceId saves at once so the id
 * survives a restart, while other setters leave saving to PlayerPrefs' usual flush.
 */
using Managers;
using UnityEngine;

public static class SettingsManager
{
	private static string UUID_KEY = "UUID";
	private static string GAMECENTER = "GCID";
	private static string GPID = "GPID";
	private static string LAST_LOGIN_ANON = "ANON";
	private const string MUSIC = "music";
	private const string SOUNDS = "sounds";
	private const string LANGUAGE = "lang";
	private const string PUSH = "push_";

	public static bool Music
	{
		get
		{
			return PlayerPrefs.GetInt(MUSIC, 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(MUSIC, value ? 1 : 0);
		}
	}

	public static bool Sounds
	{
		get
		{
			return PlayerPrefs.GetInt(SOUNDS, 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(SOUNDS, value ? 1 : 0);
		}
	}

	public static int LanguageId
	{
		get
		{
			return PlayerPrefs.GetInt(LANGUAGE, -1);
		}
		set
		{
			PlayerPrefs.SetInt(LANGUAGE, value);
		}
	}

	/// <summary>
	/// The key is the PUSH prefix plus the enum value's name, giving each PushType its own slot.
	/// </summary>
	public static int GetLastPushId(PushType type)
	{
		return PlayerPrefs.GetInt(PUSH + type, -1);
	}

	public static void SetLastPushId(PushType type, int value)
	{
		PlayerPrefs.SetInt(PUSH + type, value);
	}

	public static string UniqueDeviceId
	{
		get
		{
			var uuid = PlayerPrefs.GetString(UUID_KEY, null);
			if (!string.IsNullOrEmpty(uuid))
			{
				return uuid;
			}

			uuid = SystemInfo.deviceUniqueIdentifier;
			// On WebGL, or when the platform gives no id, a random GUID is used instead. It is
			// stored, so later reads return the same value.
			if (Application.platform == RuntimePlatform.WebGLPlayer || string.IsNullOrEmpty(uuid))
			{
				uuid = System.Guid.NewGuid().ToString();
			}

			PlayerPrefs.SetString(UUID_KEY, uuid);
			PlayerPrefs.Save();
			return uuid;
		}
	}

	public static string GameCenterId
	{
		get
		{
			return PlayerPrefs.GetString(GAMECENTER, null);
		}
		set
		{
			PlayerPrefs.SetString(GAMECENTER, value);
		}
	}

	public static string GooglePlayId
	{
		get
		{
			return PlayerPrefs.GetString(GPID, null);
		}
		set
		{
			PlayerPrefs.SetString(GPID, value);
		}
	}

	public static bool LastLoginWasAnon
	{
		get
		{
			return PlayerPrefs.GetInt(LAST_LOGIN_ANON, 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(LAST_LOGIN_ANON, value ? 1 : 0);
		}
	}

	/// <summary>
	/// Returns whether the flag was already set and sets it on the first call. The first call
	/// returns false and later calls return true, so a caller can act once per key.
	/// </summary>
	public static bool TutEventSent(string key)
	{
		var value = PlayerPrefs.GetInt(key, 0) == 1;
		if (!value)
		{
			PlayerPrefs.SetInt(key, 1);
		}
		return value;
	}
}
