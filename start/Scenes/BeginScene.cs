/*
 * Builds the Begin scene's root objects in a fixed order: the GameManager with its managers, a
 * DBManager object, the shutter canvas, then the shared windows. GameManager creates each manager
 * as a child of one root object and passes most of them to the GameManager component by field name
 * through Set. ItemDatabase fills every public instance field of UniformItemDatabase with the
 * content asset of the same name. Shutter puts ShutterInterstitial on the canvas object itself and
 * gives it an image child.
 */
using IAP;
using LastHero.Network;
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LastHero.Start
{
    // Scene "Begin" as the host builds it: GameManager with its managers (kept across scene loads),
    // DBManager, the shutter, and the scene's own windows.
    public static class BeginScene
    {
        public static void Build()
        {
            GameManager();
            Kit.Obj("DBManager", null, typeof(DBManager));
            Shutter();
            CommonWindows.Build();
        }

        static void GameManager()
        {
            // The GameManager type is qualified with global:: because this method is also named
            // GameManager.
            var root = Kit.Obj("GameManager", null, typeof(global::GameManager)).transform;
            var manager = root.GetComponent<global::GameManager>();
            manager.Set("_networkConfigManager", Kit.Add<NetworkConfigManager>(root, "NetworkConfigManager"));
            manager.Set("_networkManager", Kit.Add<NetworkManager>(root, "NetworkManager"));
            manager.Set("_myIapManager", Kit.Add<MyIAPManager>(root, "MyIAPManager"));
            manager.Set("_myAccountManager", Kit.Add<AccountManager>(root, "AccountManager"));
            // The value stored in _sharedAudio is whatever Fill returns, not the result of Kit.Add
            // directly.
            manager.Set("_sharedAudio", Kit.Add<SharedAudio>(root, "SharedAudio").Fill());
            manager.Set("_itemDatabase", ItemDatabase(root));
            manager.Set("_questsManager", Kit.Add<QuestsManager>(root, "QuestsManager"));
            manager.Set("_dbSyncManager", Kit.Add<DatabaseSyncManager>(root, "DatabaseSyncManager"));
            manager.Set("_adsManager", Kit.Add<ADSManager>(root, "ADSManager"));
            // These three are created under the root but are not stored in any GameManager field.
            Kit.Add<PushManager>(root, "PushManager");
            Kit.Add<AudioMixerManager>(root, "AudioMixerManager").Fill();
            Kit.Add<EventSystem>(root, "EventSystem");
        }

        // Its fields hold the content assets of their own names.
        static UniformItemDatabase ItemDatabase(Transform parent)
        {
            var database = Kit.Add<UniformItemDatabase>(parent, "UniformItemDatabase");
            // GetFields with no arguments returns public fields only, static ones included, which
            // is why the next check drops the static fields.
            foreach (var field in typeof(UniformItemDatabase).GetFields())
            {
                if (!field.IsStatic)
                {
                    // A field named X receives the ScriptableObject that Content holds under the
                    // name X.
                    database.Set(field.Name, Content.Get<ScriptableObject>(field.Name));
                }
            }
            return database;
        }

        // Shown while the game boots; ShutterInterstitial keeps itself across scene loads.
        static void Shutter()
        {
            var canvas = Kit.Canvas("Shutter");
            var shutter = canvas.gameObject.AddComponent<ShutterInterstitial>();
            // The image is a child of the canvas, and the ShutterInterstitial on the canvas object
            // holds it as _shutter.
            shutter.Set("_shutter", Kit.Add<Image>(canvas, "ShutterImage"));
        }
    }
}
