/*
 * Base asset with a resource id, translation keys, an icon and a prefab, written to and read from
 * JSON through IdentifiableConverter.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonConverter(typeof(IdentifiableConverter))]
public class IdentifiableScriptable : ScriptableObject
{
    public string ResourceId;
    public string TranslationKey;
    public string TranslationKeyDesc;
    public Sprite Icon;
    public GameObject Prefab;
}
