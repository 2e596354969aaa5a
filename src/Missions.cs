/*
 * Holds mission data keyed by group id, and for each location the set of group ids whose mission
 * resource lies there. Refresh replaces the maps and Update patches one entry. Both push the data
 * into QuestsStream, which drives the per-group BehaviorSubjects created by ObserveGroup. Because
 * the static constructor subscribes ObserveGroup to the stream, every group that ever emits gets
 * its own subject.
 */
using System;
using System.Collections.Generic;
using Network.Data.Map;
using UniRx;

public class Missions
{
    public static bool IsLoaded { get; private set; }
    
    private static readonly Subject<MissionData> QuestsStream = new Subject<MissionData>();
    private static readonly Dictionary<string, BehaviorSubject<MissionData>> observablesByGroupId = new Dictionary<string, BehaviorSubject<MissionData>>();
    private static readonly Dictionary<string, MissionData> questGroupMap = new Dictionary<string, MissionData>();
    private static readonly Dictionary<string, HashSet<string>> questLocationMap = new Dictionary<string, HashSet<string>>();

    static Missions()
    {
        QuestsStream
            .Subscribe(q => ObserveGroup(q.groupId));
    }
    
    public static void Refresh(List<MissionData> quests)
    {
        // Per-group subjects are not cleared here, so existing subscribers keep receiving the
        // refreshed data.
        questLocationMap.Clear();
        questGroupMap.Clear();
        IsLoaded = true;

        foreach (var quest in quests)
        {
            var res = UniformItemDatabase.GetMission(quest.groupId);
            if (res != null)
            {
                questLocationMap.GetOrUpdate(res.Location.ResourceId, () => new HashSet<string>()).Add(quest.groupId);
            }
            // Dictionary.Add throws if the list holds the same group id twice. The map is filled
            // before OnNext, so a subject created during that emission starts with this mission.
            questGroupMap.Add(quest.groupId, quest);
            QuestsStream.OnNext(quest);
        }
    }
    
    public static IObservable<MissionData> ObserveQuests()
    {
        return QuestsStream;
    }
    
    public static IObservable<MissionData> ObserveGroup(MissionGroupItem groupResource)
    {
        return ObserveGroup(groupResource.ResourceId);
    }
    
    private static IObservable<MissionData> ObserveGroup(string groupID)
    {
        return observablesByGroupId.GetOrUpdate(groupID, () =>
        {
            // Starts with the current mission for the group, or null if none is known yet, then
            // follows later emissions for that group only.
            var subj = new BehaviorSubject<MissionData>(questGroupMap.GetOrDefault(groupID));
            QuestsStream.Where(q => q.groupId == groupID).Subscribe(subj.OnNext);
            return subj;
        });
    }

    public static void Update(MissionData missionData)
    {
        var res = UniformItemDatabase.GetMission(missionData.groupId);
        if (res != null)
        {
            questLocationMap.GetOrUpdate(res.Location.ResourceId, () => new HashSet<string>()).Add(missionData.groupId);
        }
        questGroupMap[missionData.groupId] = missionData;
        QuestsStream.OnNext(missionData);
    }

    public static MissionData GetByResourceId(string groupId)
    {
        return questGroupMap.GetOrDefault(groupId);
    }

    public static bool IsLocationOpened(string locationId)
    {
        // A location counts as opened once any mission group maps to it. Update only adds groups,
        // and only Refresh clears them.
        return questLocationMap.ContainsKey(locationId) && questLocationMap[locationId].Count > 0;
    }

    public static IEnumerable<MissionData> GetAllMissions()
    {
        return questGroupMap.Values;
    }
}
