using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Серверная версия базы данных скриптабел-объектов
/// </summary>
/// <typeparam name="T"></typeparam>
[System.Serializable]
public class ResourceDatabase<T> {
    /// <summary>
    /// Количество записей
    /// </summary>
    public int count;

    /// <summary>
    /// Guid скрипта, для которого собрана База данных
    /// </summary>
    public string guid;

    /// <summary>
    /// Хэш строки
    /// </summary>
    public string hash;

    /// <summary>
    /// База данных скриптабел-обхектов
    /// </summary>
    [SerializeField]
    public List<T> database;

    /// <summary>
    /// Used by Newtonsoft when reading. Count and hash are taken as stored, not recomputed from
    /// database.
    /// </summary>
    [JsonConstructor]
    public ResourceDatabase(int count, string guid, string hash, List<T> database) {
        this.count = count;
        this.guid = guid;
        this.hash = hash;
        this.database = database;
    }

    public ResourceDatabase(string scriptGuid, List<T> list) {
        guid = scriptGuid;
        // Hashes the JSON of the list, so any change to an item's serialized fields or to the
        // order changes the hash.
        hash = md5(JsonConvert.SerializeObject(list));
        count = list.Count;
        database = list;
    }

    public static string md5(string theString) {
        using (var md5Hash = MD5.Create()) {
            // BitConverter gives "AB-CD-..."; without the dashes this is 32 uppercase hex
            // characters.
            return System.BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(theString)))
                .Replace("-", string.Empty);
        }
    }
}
