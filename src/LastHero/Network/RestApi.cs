/*
 * Turns game actions into queued HTTP requests and, when the server answers, applies the returned
 * data to client-side state before handing it to the caller. Most public methods build a
 * string-to-string parameter map, with complex values JSON-encoded into single entries; the rest
 * send none. Each joins an endpoint onto HeroPath or WalletPath and passes it with the callbacks
 * to the private Get and Post helpers, which only forward to the NetworkManager queue. Each
 * success lambda first updates Wallet, Palace, Missions, Heroes, the storages, Visitors or quests
 * from the response, then invokes the caller's callback last, so callers see already-updated
 * state. The status code handed to each success lambda is never read here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using LastHero.Network.Data.Shop;
using Managers;
using Network.Data;
using Network.Data.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LastHero.Network
{
    /// <summary>
    /// Holds no request state of its own beyond the two managers given at construction; all queuing
    /// is delegated to the NetworkManager.
    /// </summary>
    public class RestApi
    {
        /// <summary>
        /// Supplies both base paths and the request queue; every public method goes through it, so
        /// it must be set before any of them is called.
        /// </summary>
        private NetworkManager _manager;
        /// <summary>
        /// Receives quest events (decoration bought, mission completed, hero trained, item sold,
        /// item crafted and collected) only inside success handlers, after the matching server call
        /// has answered.
        /// </summary>
        private QuestsManager _questsManager;

        private JsonSerializerSettings _settings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All
        };

        public RestApi(NetworkManager manager, QuestsManager questsManager)
        {
            // Both dependencies are stored exactly as given; nothing here checks them for null.
            _manager = manager;
            _questsManager = questsManager;
        }

        /// <summary>
        /// An expression-bodied property, so the manager is asked again on every request; a path
        /// changed in NetworkManager applies to the next request built here.
        /// </summary>
        private string HeroPath => _manager.HeroPath;
        /// <summary>
        /// Used only by GetWallet and DebugDonate; every other endpoint is built on HeroPath.
        /// </summary>
        private string WalletPath => _manager.WalletPath;

        private void Post<T>(string path, Dictionary<string, string> parameters, Action<int, T> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // fail and complete default to null and are forwarded as they are, so a public method
            // that omits them passes nulls to the queue.
            _manager.QueuePost(path, parameters, success, fail, complete);
        }

        private void Post<T>(string path, Action<int, T> success, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            // The parameterless Post sends a null map, the same value the debug methods pass
            // explicitly through the other overload.
            _manager.QueuePost(path, null, success, fail, complete);
        }

        private void Get<T>(string path, Dictionary<string, string> parameters, Action<int, T> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // Mirrors the Post overload but queues a GET; the map and callbacks are forwarded
            // unchanged.
            _manager.QueueGet(path, parameters, success, fail, complete);
        }

        private void Get<T>(string path, Action<int, T> success, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            // Parameterless GET: a null map reaches QueueGet, as with the short Post overload.
            _manager.QueueGet(path, null, success, fail, complete);
        }

        #region Debug

        /// <summary>
        /// Удалить аккаунт
        /// </summary>
        public void DebugAccountDelete(Action<bool> callback)
        {
            // The explicit null map reaches QueuePost the same way the short overload would send
            // it.
            Post<bool>(HeroPath + "debug/deleteaccount", null,
                (code, data) =>
                {
                    // Client data is reloaded before the caller hears back, so the callback runs
                    // after the local reload has been triggered; data is the server's bool passed
                    // through unchanged.
                    _manager.DebugReloadData();
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Выполнить задачу блокирующую выполнение основной игровой сюжетной задачи
        /// </summary>
        public void DebugCompleteBlocker(Action<MissionData> callback)
        {
            Post<MissionData>(HeroPath + "debug/completeblocker", null,
                (code, data) =>
                {
                    // The mission returned by the server replaces the local copy before the
                    // callback runs.
                    Missions.Update(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Установить уровень дворца
        /// </summary>
        public void DebugSetLevel(int level, Action<PalaceData> callback)
        {
            // Numbers are sent as their ToString text, e.g. level 5 becomes the entry level = "5".
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"level", level.ToString()}
            };
            Post<PalaceData>(HeroPath + "debug/setlevel", parameters,
                (code, data) =>
                {
                    // The palace is refreshed from the full PalaceData response, so local values
                    // come from the server's answer, not from the requested level.
                    Palace.Refresh(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Добавить опыт
        /// </summary>
        public void DebugAddExp(long amount, Action<PalaceData> callback)
        {
            // exp is a long, so amounts beyond int range go out intact, e.g. 3000000000 is sent as
            // "3000000000".
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"exp", amount.ToString()}
            };
            Post<PalaceData>(HeroPath + "debug/addexp", parameters,
                (code, data) =>
                {
                    Palace.Refresh(data);
                    callback?.Invoke(data);
                });
        }

        #endregion


        /// <summary>
        /// Запрос данных профиля
        /// </summary>
        public void ProfileGet(Action<ProfileData> callback)
        {
            Get<ProfileData>(HeroPath + "profile",
                (code, data) =>
                {
                    // Read-only: the profile is handed to the callback without touching any local
                    // store.
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Построить комнату
        /// </summary>
        public void BuyRoom(IVector2 position, PalaceConstructorData.NextRoomData nextRoom,
            Action<BuyRoomData> callback)
        {
            // The IVector2 is JSON-encoded into one string entry because the parameter map only
            // holds strings.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {
                    "position",
                    JsonConvert.SerializeObject(position)
                }
            };
            // uniqueId is optional: a null or empty id omits the key entirely instead of sending
            // an empty value.
            if (!string.IsNullOrEmpty(nextRoom.uniqueId))
                parameters.Add("uniqueId", nextRoom.uniqueId);
            Post<BuyRoomData>(HeroPath + "palace/room/place", parameters,
                (code, data) =>
                {
                    // Runs before any other use of data, so everything below reads the response
                    // after FillInternalProperties has processed it.
                    data.FillInternalProperties();
                    // Local effects in order: withdraw the price, patch decoration storage, add
                    // the new room, then refresh the palace from the server's snapshot after the
                    // room is in place.
                    Wallet.Withdraw(data.price);
                    DecorationsStorage.PatchStorage(data.storage.decorations);
                    Palace.AddSingleRoom(data.room);
                    Palace.Refresh(data.palace);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Переместить комнту на другую позицию
        /// </summary>
        public void MoveRoom(string roomId, IVector2 position, Action<RoomData, RoomData> callback)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"position", JsonConvert.SerializeObject(position)}
            };
            // roomId is concatenated into the path, e.g. room r7 posts to HeroPath +
            // "palace/room/r7/move".
            Post<MoveRoomData>(HeroPath + "palace/room/" + roomId + "/move", parameters,
                (code, data) =>
                {
                    // Looked up before Palace.MoveRoom runs, so the callback receives the room the
                    // palace held before the update together with the server's updated room.
                    var oldRoom = Palace.GetRoom(roomId);
                    Palace.MoveRoom(data.updatedRoom);
                    var newRoom = data.updatedRoom;

                    callback?.Invoke(oldRoom, newRoom);
                });
        }

        /// <summary>
        /// Купить декорацию
        /// </summary>
        public void BuyDecoration(string resourceId, CurrencyAmount price, Action<BuyDecorationData> callback,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"resourceId", resourceId}
            };

            // Unlike most calls here, fail and complete are accepted and forwarded so the caller
            // can react to a rejected purchase.
            Post<BuyDecorationData>(HeroPath + "palace/decoration/buy", parameters,
                (code, data) =>
                {
                    // The amount withdrawn is the price the caller passed in, not a value from the
                    // response, so the caller must supply the price that matches resourceId.
                    Wallet.Withdraw(price);
                    DecorationsStorage.PatchStorage(data.decoration);
                    Palace.Refresh(data.palace);
                    // Quest progress is reported only after the purchase has succeeded and the
                    // wallet, storage and palace have been updated.
                    _questsManager.DecorationBought(resourceId);

                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Сохранить изменения комнаты
        /// </summary>
        public void SaveRoom(EditRoomRequestData newLayout, Action<EditRoomData> callback)
        {
            // Serialized with an IsoDateTimeConverter, which writes any DateTime values in the
            // layout as ISO 8601 strings inside the editData entry.
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"editData", JsonConvert.SerializeObject(newLayout, new IsoDateTimeConverter())}
            };
            Post<EditRoomData>(HeroPath + "palace/room", parameters,
                (code, data) =>
                {
                    // Filled in before the room and both storages, decorations and workbenches,
                    // are patched from it.
                    data.FillInternalProperties();
                    Palace.UpdateRoomData(data.room);
                    DecorationsStorage.PatchStorage(data.storage.decorations);
                    WorkbenchesStorage.PatchStorage(data.storage.workbenches);

                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Запрос миссий
        /// </summary>
        public void RefreshMissions(Action<List<MissionData>> callback = null)
        {
            Get<List<MissionData>>(HeroPath + "missions",
                (code, data) =>
                {
                    // The whole list from the server is passed to Missions.Refresh; callback is
                    // optional, so this can be called purely to sync local missions.
                    Missions.Refresh(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Fetches all currency amounts from WalletPath and passes them to Wallet.ResetCurrency
        /// before the optional callback, rather than adding or withdrawing individual amounts.
        /// </summary>
        public void GetWallet(Action<List<CurrencyAmount>> callback = null)
        {
            Get<List<CurrencyAmount>>(WalletPath + "wallet",
                (code, data) =>
                {
                    Wallet.ResetCurrency(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Начать выполнение миссии
        /// </summary>
        public void StartMission(string missionId, Action<MissionStartData> callback)
        {
            // missionId goes into the path, e.g. m1 posts to HeroPath + "mission/m1/start"; no
            // form parameters are sent.
            Post<MissionStartData>(HeroPath + "mission/" + missionId + "/start",
                (code, data) =>
                {
                    // Four local effects in order: the mission's new state, the heroes it locks,
                    // the resources it consumes, then a rescheduling of mission push
                    // notifications.
                    Missions.Update(data.updatedMission);
                    Heroes.Update(data.heroesLocked);
                    Wallet.WithdrawResource(data.resourcesWithdrawn);
                    PushManager.RescheduleMissions();
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Ускорить миссию
        /// </summary>
        public void SpeedupMission(string missionId, Action<MissionSpeedupData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // Pays with currency: unlike the ad-based speedup below, this withdraws the currencies
            // the server reports.
            Post<MissionSpeedupData>(HeroPath + "mission/" + missionId + "/speedup",
                (code, data) =>
                {
                    Missions.Update(data.updatedMission);
                    Wallet.Withdraw(data.currenciesWithdrawn);
                    PushManager.RescheduleMissions();
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Ускорить миссию с помощью видеорекламы
        /// </summary>
        public void SpeedupMissionByAds(string missionId, Action<ADSMissionSpeedupData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"missionId", missionId}
            };
            // missionId travels as a form parameter here rather than in the path, and no wallet
            // change follows, only the mission update and push rescheduling.
            Post<ADSMissionSpeedupData>(HeroPath + "ads/mission", parameters,
                (code, data) =>
                {
                    Missions.Update(data.updatedMission);
                    PushManager.RescheduleMissions();
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Закрепить окончание просмотра видеорекламы для выдачи награды
        /// </summary>
        public void ConsumeMarketVideo(Action<ADSMarketData> success, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            // No parameters are sent; the server decides the reward, which is donated to the
            // wallet.
            Post<ADSMarketData>(HeroPath + "ads/rewardedvideo",
                (code, data) =>
                {
                    Wallet.Donate(data.reward);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Закрепить окончание просмотра видеорекламы для выдачи награды для миссии
        /// </summary>
        public void ConsumeMissionChestVideo(string missionId, ChestItem chest, Action<ADSMissionChestData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // chest must be non-null, because its ResourceId is read while building the map,
            // before anything is queued.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"missionId", missionId},
                {"chestId", chest.ResourceId}
            };
            Post<ADSMissionChestData>(HeroPath + "ads/missionchest", parameters,
                (code, data) =>
                {
                    Missions.Update(data.updatedMission);
                    // The currency and resource parts of the chest reward are donated in two
                    // separate calls.
                    Wallet.Donate(data.chestReward.currencyReward);
                    Wallet.Donate(data.chestReward.resourceReward);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Забрать награду миссии
        /// </summary>
        public void CollectMission(string missionId, Action<MissionRewardData> callback,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Post<MissionRewardData>(HeroPath + "mission/" + missionId + "/collect",
                (code, data) =>
                {
                    // Read before Missions.Update replaces the mission below, so groupId and
                    // variantId are the values held before collecting, used to find the defeated
                    // enemy.
                    var mission = Missions.GetByResourceId(missionId);
                    // A mission not known locally skips quest tracking but still gets the reward
                    // applied.
                    if (mission != null)
                    {
                        // Any exception while resolving the group, variant or enemy, or inside the
                        // quest notification, is caught and dropped, so quest tracking can fail
                        // without stopping the reward steps below.
                        try
                        {
                            var group = UniformItemDatabase.GetMission(mission.groupId);
                            var mg = group.GetVariant(mission.variantId);
                            var enemyResourceId = mg.Enemy.ResourceId;
                            _questsManager.MissionCompleted(enemyResourceId);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Mission, heroes, palace and both reward parts are applied in this order
                    // before the callback.
                    Missions.Update(data.updatedMission);
                    Heroes.Update(data.heroes);
                    Palace.Refresh(data.palace);
                    Wallet.Donate(data.chestReward.currencyReward);
                    Wallet.Donate(data.chestReward.resourceReward);
                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Начать производство
        /// </summary>
        public void StartProduction(string workbenchId, string resourceId,
            Action<WorkbenchEnqueueData> success = null, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            // resourceId names what to produce; the workbench is named in the path, e.g. wb1 posts
            // to HeroPath + "workbench/wb1/enqueue".
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"resourceId", resourceId}
            };
            Post<WorkbenchEnqueueData>(HeroPath + "workbench/" + workbenchId + "/enqueue", parameters,
                (code, data) =>
                {
                    // The withdrawn items are converted to an array before being removed from the
                    // wallet.
                    Wallet.WithdrawResource(data.withdrawnItems.ToArray());
                    WorkbenchesStorage.Update(data.workbench);
                    // Craft push notifications are rescheduled after each queue change: enqueue,
                    // delete and speedup all do it.
                    PushManager.RescheduleCraft();
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Отменить производство
        /// </summary>
        public void DeleteProduction(string workbenchId, int slot, Action<WorkbenchData> callback = null)
        {
            // slot is sent as text, e.g. slot 2 becomes slot = "2"; speedup builds the same map,
            // and only the endpoint tells them apart.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"slot", slot.ToString()}
            };
            Post<WorkbenchData>(HeroPath + "workbench/" + workbenchId + "/delete", parameters,
                (code, data) =>
                {
                    WorkbenchesStorage.Update(data);
                    PushManager.RescheduleCraft();
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Ускорить производство
        /// </summary>
        public void SpeedupProduction(string workbenchId, int slot, Action<WorkbenchData> callback = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"slot", slot.ToString()}
            };
            Post<WorkbenchData>(HeroPath + "workbench/" + workbenchId + "/speedup", parameters,
                (code, data) =>
                {
                    // The returned workbench replaces the local one, and craft notifications are
                    // rescheduled before the callback.
                    WorkbenchesStorage.Update(data);
                    PushManager.RescheduleCraft();
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Тренировать героя в лагере
        /// </summary>
        public void TrainHero(HeroItem hero, Action<TrainHeroData> callback = null,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // hero must be non-null; its ResourceId is read here, and its training cost is read
            // again in the success handler.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"resourceId", hero.ResourceId}
            };
            Post<TrainHeroData>(HeroPath + "warcamp/train", parameters,
                (code, data) =>
                {
                    // Hero and palace come from the response before the cost is withdrawn.
                    Heroes.Refresh(data.hero);
                    Palace.Refresh(data.palace);
                    // The cost is computed locally from hero.ResourcesToTrain, converting each
                    // entry with ToItemData, rather than taken from the response, so the local
                    // hero definition decides what leaves the wallet.
                    var withdrawnResources = hero.ResourcesToTrain.Select(h => h.ToItemData()).ToArray();
                    Wallet.WithdrawResource(withdrawnResources);
                    // The id reported to quests comes from the returned hero, not from the hero
                    // argument.
                    _questsManager.HeroTrained(data.hero.resourceId);
                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Запросить данные по всем верстакам
        /// </summary>
        public void GetWorkbenches(Action<List<WorkbenchData>> callback = null)
        {
            // Without parameters the endpoint is asked for every workbench; the overload below
            // adds an id filter to the same path.
            Get<List<WorkbenchData>>(HeroPath + "workbench/list",
                (code, data) =>
                {
                    WorkbenchesStorage.Update(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Запросить данные по конкретным верстакам
        /// </summary>
        public void GetWorkbenches(List<string> workbenchesIds, Action<List<WorkbenchData>> callback = null)
        {
            // The ids are sent as one JSON array string, e.g. ["a","b"], in a single
            // workbenchesIds entry.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"workbenchesIds", JsonConvert.SerializeObject(workbenchesIds)}
            };
            Get<List<WorkbenchData>>(HeroPath + "workbench/list", parameters,
                (code, data) =>
                {
                    WorkbenchesStorage.Update(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Запросить информацию по всем визитёрам
        /// </summary>
        public void GetVisitors(Action<List<VisitorData>> callback = null)
        {
            Get<List<VisitorData>>(HeroPath + "visitors",
                (code, data) =>
                {
                    // The full visitor list from the server is passed to Visitors.Refresh before
                    // the optional callback.
                    Visitors.Refresh(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Отменить покупку визитёра
        /// </summary>
        public void CancelVisitor(int visitorId, Action<bool> callback = null)
        {
            // The local cancel happens before the request is even queued, so the visitor changes
            // on the client at once, whatever the server later answers; no fail handler is passed.
            Visitors.CancelPurchase(visitorId);
            Post<bool>(HeroPath + "visitor/" + visitorId + "/cancel",
                (code, data) =>
                {
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Забрать валюту у визитёра
        /// </summary>
        public void CollectVisitor(int visitorId, Action<CollectVisitorData> callback = null)
        {
            // As with CancelVisitor, local state changes before queuing; on success the visitor is
            // refreshed from the server and the collected wallet is donated.
            Visitors.CancelWallet(visitorId);
            Post<CollectVisitorData>(HeroPath + "visitor/" + visitorId + "/collect",
                (code, data) =>
                {
                    Visitors.Refresh(data.visitor);
                    Wallet.Donate(data.walletCollected);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Продать предмет визитёру
        /// </summary>
        public void SellToVisitor(int visitorId, Action<SellToVisitorData> success = null,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Post<SellToVisitorData>(HeroPath + "visitor/" + visitorId + "/sell",
                (code, data) =>
                {
                    // The currencies are donated on every success; the item side applies only when
                    // itemSold is present, so a response without a sold item still credits
                    // currency and refreshes the visitor.
                    Wallet.Donate(data.currenciesDonated.ToArray());
                    if (data.itemSold != null)
                    {
                        Wallet.WithdrawResource(data.itemSold);
                        // Quests hear about the sale only when an item was actually sold.
                        _questsManager.ItemSoldToBuyer(data.itemSold.resourceId);
                    }

                    Visitors.Refresh(data.visitor);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Починить верстак
        /// </summary>
        public void RepairWorkbench(string workbenchId, CurrencyAmount price, Action<RepairWorkbenchData> callback = null)
        {
            Post<RepairWorkbenchData>(HeroPath + "workbench/" + workbenchId + "/repair",
                (code, data) =>
                {
                    // Withdraws the price the caller supplied, not a value from the response.
                    Wallet.Withdraw(price);
                    WorkbenchesStorage.Update(data.workbench);
                    Palace.Refresh(data.palace);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Визуализировать накопившуюся ценность
        /// </summary>
        public void VisualizeWorkbenchReward(string workbenchId, long amount, Action<WorkbenchData> callback)
        {
            // amount is sent as text; only the returned workbench is stored, with no wallet
            // change.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"amount", amount.ToString()}
            };
            Post<WorkbenchData>(HeroPath + "workbench/" + workbenchId + "/visualize", parameters,
                (code, data) =>
                {
                    WorkbenchesStorage.Update(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Собрать накопившуюся ценность в кошелек
        /// </summary>
        public void CollectWorkbenchReward(string workbenchId, Action<WorkbenchCollectData> callback,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Post<WorkbenchCollectData>(HeroPath + "workbench/" + workbenchId + "/collect",
                (code, data) =>
                {
                    // collect donates the reward money, while collectresources below donates items
                    // and reports them to quests.
                    WorkbenchesStorage.Update(data.workbench);
                    Wallet.Donate(data.collectedReward);
                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Собрать накопленные ценные и обычные ресурсы в хранилище
        /// </summary>
        public void CollectWorkbenchResources(string workbenchId, Action<WorkbenchCollectData> callback,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Post<WorkbenchCollectData>(HeroPath + "workbench/" + workbenchId + "/collectresources",
                (code, data) =>
                {
                    WorkbenchesStorage.Update(data.workbench);
                    Wallet.Donate(data.collectedItems);
                    // One quest event is sent per collected entry, so two entries with the same
                    // resourceId report twice.
                    foreach (var collected in data.collectedItems)
                        _questsManager.ItemCraftedAndCollected(collected.resourceId);

                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Купить часть лагеря и улучшить его
        /// </summary>
        public void BuyWarcampPart(WarcampPartItem part, Action<BuyWarcampPartData> callback,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // The part is identified by its ResourceId, so part must be non-null.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"partId", part.ResourceId}
            };
            Post<BuyWarcampPartData>(HeroPath + "warcamp/buypart", parameters,
                (code, data) =>
                {
                    // Currency and resources are withdrawn separately, both as reported by the
                    // server, and the palace is refreshed last before the callback.
                    Warcamp.Update(data.part);
                    Wallet.Withdraw(data.withdrawnCurrency);
                    Wallet.WithdrawResource(data.withdrawnResources);
                    Palace.Refresh(data.palace);
                    callback?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Обновление активного дворца
        /// </summary>
        public void RefreshPalaceData(Action<PalaceData> callback = null)
        {
            Get<PalaceData>(HeroPath + "palace",
                (code, data) =>
                {
                    // The full palace snapshot from the server is passed to Palace.Refresh before
                    // the optional callback.
                    Palace.Refresh(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Повысить уровень дворца
        /// </summary>
        public void LevelupPalace(Action<LevelupPalaceData> success, Action<int, ErrorMessage> fail = null)
        {
            // No complete callback is accepted here; only success and fail are forwarded.
            Post<LevelupPalaceData>(HeroPath + "palace/levelup",
                (code, data) =>
                {
                    // Levelling up refreshes the palace and donates the currency reward from the
                    // response.
                    Palace.Refresh(data.palace);
                    Wallet.Donate(data.currencyReward);
                    success?.Invoke(data);
                }, fail);
        }

        /// <summary>
        /// Получить текущих героев
        /// </summary>
        public void GetHeroes(Action<List<global::Network.Data.Warcamp.HeroData>> callback = null)
        {
            // global:: is needed because inside the LastHero.Network namespace, Network.Data would
            // otherwise resolve to LastHero.Network.Data.
            Get<List<global::Network.Data.Warcamp.HeroData>>(HeroPath + "warcamp/heroes",
                (code, data) =>
                {
                    // The hero list from the server goes to Heroes.Reset, unlike the per-hero
                    // Heroes.Update and Heroes.Refresh calls elsewhere.
                    Heroes.Reset(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Получить данные для постройки и улучшения комнат
        /// </summary>
        public void GetPalaceConstructor(Action<PalaceConstructorData> callback = null)
        {
            Get<PalaceConstructorData>(HeroPath + "palace/constructor",
                (code, data) =>
                {
                    // Stored through Palace.UpdateConstructor, the source of NextRoomData that
                    // BuyRoom later receives.
                    Palace.UpdateConstructor(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Докупить работника
        /// </summary>
        public void BuyWorker(Action<BuyWorkerData> success = null, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            // The locally known worker total is sent, e.g. a palace with 3 workers sends
            // workersTotal = "3"; Palace.GetPalace() must return a palace, or this line throws
            // before anything is queued.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"workersTotal", Palace.GetPalace().workers.ToString()}
            };
            Post<BuyWorkerData>(HeroPath + "palace/worker/buy", parameters,
                (code, data) =>
                {
                    Palace.Refresh(data.palace);
                    Wallet.Withdraw(data.price);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Получить параметры под определённым IP и GUID клиента
        /// </summary>
        public void GetParameters(Action<Dictionary<string, string>> callback)
        {
            // The raw key-value map is passed straight to the callback; no local state is touched.
            Get<Dictionary<string, string>>(HeroPath + "parameters",
                (code, data) => { callback?.Invoke(data); });
        }

        /// <summary>
        /// Установить параметр под определённым IP и GUID клиента
        /// </summary>
        public void SetParameter(string key, string value, Action<bool> callback = null)
        {
            // A single pair is wrapped in a one-entry dictionary and JSON-encoded, so it uses the
            // same endpoint and format as SetParameters, e.g. key sound and value off become
            // {"sound":"off"}.
            string jsonDict = JsonConvert.SerializeObject(new Dictionary<string, string> {{key, value}});
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"parameters", jsonDict}
            };
            Post<bool>(HeroPath + "parameters/set", parameters,
                (code, data) =>
                {
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Установить параметры под определённым IP и GUID клиента
        /// </summary>
        public void SetParameters(Dictionary<string, string> paramsMap, Action<bool> callback)
        {
            // The whole map is encoded as one JSON object string under the parameters key.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"parameters", JsonConvert.SerializeObject(paramsMap)}
            };
            Post<bool>(HeroPath + "parameters/set", parameters,
                (code, data) => { callback?.Invoke(data); });
        }

        /// <summary>
        /// Удалить параметры под определённым IP и GUID клиента
        /// </summary>
        public void DeleteParameters(List<string> keysToDelete, Action<bool> callback = null)
        {
            // The keys go out as one JSON array string, e.g. ["a","b"].
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"keys", JsonConvert.SerializeObject(keysToDelete)}
            };
            Post<bool>(HeroPath + "parameters/delete", parameters,
                (code, data) => { callback?.Invoke(data); });
        }


        /// <summary>
        /// Выдать деньги
        /// </summary>
        public void DebugDonate(List<CurrencyAmount> currencies, Action<List<CurrencyAmount>> callback = null)
        {
            // The requested amounts are JSON-encoded as a list under currencies.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"currencies", JsonConvert.SerializeObject(currencies)}
            };
            // Posts to the wallet service and, like GetWallet, passes the full returned list to
            // Wallet.ResetCurrency.
            Post<List<CurrencyAmount>>(WalletPath + "donate", parameters,
                (code, data) =>
                {
                    Wallet.ResetCurrency(data);
                    callback?.Invoke(data);
                });
        }

        /// <summary>
        /// Изменить время на указанное
        /// </summary>
        public void DebugDonateTime(int seconds, Action<bool> callback = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"seconds", seconds.ToString()}
            };
            // seconds is sent as text; the server's bool is passed through and no local state is
            // touched.
            Post<bool>(HeroPath + "debug/donatetime", parameters, (code, data) => { callback?.Invoke(data); });
        }

        /// <summary>
        /// Купить новый отдел склада через магазин
        /// </summary>
        public void BuyStorage(Action<BuyStorageData> success = null, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            Post<BuyStorageData>(HeroPath + "palace/storage/buy",
                (code, data) =>
                {
                    // The palace is refreshed before the price from the response is withdrawn.
                    Palace.Refresh(data.palace);
                    Wallet.Withdraw(data.price);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Включить комнату на продажу (Добавить новую комнату при попадании в определённый диапазон уровня)
        /// </summary>
        public void EnableRoom(string roomId, Action<EnableRoomData> success = null,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // roomId goes in the form body here, not in the path as in MoveRoom.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"roomId", roomId}
            };
            Post<EnableRoomData>(HeroPath + "palace/room/enable", parameters,
                (code, data) =>
                {
                    // The response's palace may be null; it is refreshed only when present, while
                    // the room update always runs.
                    if (data.palace != null)
                        Palace.Refresh(data.palace);
                    Palace.UpdateRoomData(data.room);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Запросить базу ресурсов
        /// </summary>
        public void RequestResourceDatabase<T>(string metaGuid, Action<ResourceDatabase<T>> success,
            Action<int, ErrorMessage> fail = null, Action complete = null) where T : BaseResource
        {
            // Generic over the resource type, constrained to BaseResource; metaGuid is joined into
            // the path and the database is returned without touching local stores.
            Get<ResourceDatabase<T>>(HeroPath + "resourcedb/" + metaGuid,
                (code, data) => { success?.Invoke(data); }, fail, complete);
        }

        /// <summary>
        /// Получение валюты после покупки в IAP магазине
        /// </summary>
        public void RequestIAP(string purchasedProductReceipt, Action<IAPPurchase> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // The receipt string is sent unchanged as a single form entry.
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"receipt", purchasedProductReceipt}
            };
            Post<IAPPurchase>(HeroPath + "iap", parameters,
                (code, data) =>
                {
                    // The wallet is credited with the currencies the server returns for the
                    // receipt.
                    Wallet.Donate(data.currencies);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Купить сундук
        /// </summary>
        public void BuyChest(string chestId, Action<BuyChestData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"chestId", chestId}
            };
            // The paid currencies are withdrawn before the chest's currency and resource rewards
            // are donated.
            Post<BuyChestData>(HeroPath + "market/buychest", parameters,
                (code, data) =>
                {
                    Wallet.Withdraw(data.currenciesWithdrawn);
                    Wallet.Donate(data.reward.currencyReward);
                    Wallet.Donate(data.reward.resourceReward);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Купить верстак в магазине
        /// </summary>
        public void BuyAndPlaceWorkbench(string workbenchId, string roomId, IVector2 position,
            Action<BuyWorkbenchData> success = null,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            // The workbench id, target room and JSON-encoded position go out together in one
            // request.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"roomId", roomId},
                {"workbenchId", workbenchId},
                {"position", JsonConvert.SerializeObject(position)}
            };
            Post<BuyWorkbenchData>(HeroPath + "palace/workbench/buyandplace", parameters,
                (code, data) =>
                {
                    Wallet.Withdraw(data.price);
                    // The bought workbench is added to storage with AddItem, while other workbench
                    // calls use Update.
                    WorkbenchesStorage.AddItem(data.workbench);
                    Palace.Refresh(data.palace);
                    success?.Invoke(data);
                }, fail, complete);
        }

        /// <summary>
        /// Обновить настроение в данный момент
        /// </summary>
        public void RefreshMood(Action<PalaceData> success = null,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Get<PalaceData>(HeroPath + "palace/mood",
                (code, data) =>
                {
                    // The mood request returns a full PalaceData, which refreshes the whole local
                    // palace.
                    Palace.Refresh(data);
                    success?.Invoke(data);
                }, fail, complete);
        }


        /// <summary>
        /// Получить данные по текущему квесту
        /// </summary>
        public void GetCurrentQuest(Action<QuestData> success, Action<int, ErrorMessage> fail = null,
            Action complete = null)
        {
            Get<QuestData>(HeroPath + "quests/current",
                (code, data) => { success.Invoke(data); }, fail, complete);
        }

        /// <summary>
        /// Добавить прогресс к текущему квесту
        /// </summary>
        public void AddProgressToQuest(int questId, int amount, Action<QuestData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"amount", amount.ToString()}
            };
            // questId is joined into the path, e.g. quest 4 with amount 1 posts to HeroPath +
            // "quest/4/progress" with amount = "1".
            Post<QuestData>(HeroPath + "quest/" + questId + "/progress", parameters,
                (code, data) => { success.Invoke(data); }, fail, complete);
        }

        /// <summary>
        /// Закрыть и выдать награду за квест
        /// </summary>
        public void CompleteQuest(int questId, Action<QuestCompletedData> success,
            Action<int, ErrorMessage> fail = null, Action complete = null)
        {
            Post<QuestCompletedData>(HeroPath + "quest/" + questId + "/complete",
                (code, data) =>
                {
                    // The quest reward is donated before success runs; no other local state
                    // changes here.
                    Wallet.Donate(data.reward);
                    success.Invoke(data);
                }, fail, complete);
        }
    }
}
