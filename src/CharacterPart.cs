/*
 * Describes one Spine slot and the attachments allowed in it. PopulateWithRandom picks one enabled
 * attachment and writes it into the caller's outfit map under Slot. It may also write the slots
 * that depend on that attachment. Several parts share one map, so a later write to the same slot
 * replaces an earlier one.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(menuName = "Character/Part")]
public class CharacterPart : ScriptableObject
{
    [System.Serializable]
    public class Attachment
    {
        public string Name;
        public bool Enabled;
        /// <summary>
        /// When true, the dependent attachments are written every time this attachment is picked,
        /// not just half the time.
        /// </summary>
        public bool IsDepsNecessary;
        public List<DependentAttachment> Dependent = new List<DependentAttachment>();

        public Attachment(string n)
        {
            Name = n;
            Enabled = false;
            IsDepsNecessary = false;
        }
    }

    [System.Serializable]
    public class DependentAttachment
    {
        [SpineSlot(dataField = "Skeleton")]
        public string Slot;
        public string Name;
    }

    public SkeletonAnimation Skeleton;
    public bool IsNecessary;

    [SpineSlot(dataField = "Skeleton")]
    public string Slot;
    public List<Attachment> Attachments = new List<Attachment>();

    private List<Attachment> GetEnabledAttachments()
    {
        List<Attachment> enabled = new List<Attachment>();
        foreach (var a in Attachments)
        {
            if (a.Enabled)
            {
                enabled.Add(a);
            }
        }
        
        return enabled;
    }

    public void PopulateWithRandom(ref Dictionary<string, string> suit)
    {
        var enabled = GetEnabledAttachments();
        // The integer Random.Range excludes its upper bound. An optional part starts at -1, which
        // means "leave the slot alone". For example, 3 enabled attachments give -1..2, so the slot
        // is skipped 1 time in 4. With no enabled attachments, Range(-1, 0) gives -1 and nothing
        // is written.
        var index = Random.Range(IsNecessary ? 0 : -1, enabled.Count);

        if (index == -1)
            return;

        var randomAttachment = enabled[index];

        suit[Slot] = randomAttachment.Name;

        // Range(0, 2) yields 0 or 1, so optional dependents are applied half the time.
        var useNested = randomAttachment.IsDepsNecessary || Random.Range(0, 2) == 0;
        if (useNested)
        {
            foreach (var dependent in randomAttachment.Dependent)
            {
                suit[dependent.Slot] = dependent.Name;
            }
        }
    }
}
