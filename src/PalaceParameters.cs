/*
 * Keeps string parameters in a local map that reads serve from. Refresh replaces the whole map
 * without contacting the server. Set and DeleteWithPrefix change the map first and then send the
 * same change through NetworkManager.Api.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;

public class PalaceParameters
{
	private static readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

	public static void Refresh(Dictionary<string, string> newDict)
	{
		_parameters.Clear();
		foreach (KeyValuePair<string, string> kv in newDict)
		{
			_parameters[kv.Key] = kv.Value;
		}
	}

	public static bool IsDefined(string key)
	{
		return _parameters.ContainsKey(key);
	}

	public static string Get(string key, string def = null)
	{
		return _parameters.GetOrDefault(key, def);
	}

	public static void Set(string key, string value)
	{
		_parameters[key] = value;
		NetworkManager.Api.SetParameter(key, value);
	}

	public static void DeleteWithPrefix(string prefix)
	{
		// ToList takes the keys before any removal, since changing the dictionary while
		// enumerating Keys would throw.
		var keys = _parameters.Keys.Where(k => k.StartsWith(prefix)).ToList();
		keys.ForEach(key => _parameters.Remove(key));
		NetworkManager.Api.DeleteParameters(keys);
	}
}
