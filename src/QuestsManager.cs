/*
 * Tracks progress toward the server's current quest. Gameplay event methods count matching actions
 * into _amountToAdd. The coroutine started by Init refreshes the quest every 60 seconds and
 * flushes the count to the server once per second, replacing CurrentQuest with each reply.
 * CollectReward completes the quest and swaps in the next one.
 */
using System.Collections;
using LastHero.Network;
using LastHero.Network.Data;
using Network.Data;
using UnityEngine;

public class QuestsManager : MonoBehaviour
{
    /// <summary>
    /// Static, shared by every instance; null until the first server reply.
    /// </summary>
    public static readonly Utility.ValueDelegate<QuestData> CurrentQuest = new Utility.ValueDelegate<QuestData>(null);

    /// <summary>
    /// Actions counted since the last flush to the server.
    /// </summary>
    int _amountToAdd;
    /// <summary>
    /// Blocks overlapping CollectReward calls; also cleared at the end of every 60-second cycle.
    /// </summary>
    bool _collecting;

    public void Init()
    {
        StartCoroutine(CurrentQuestChecker());
    }

    public void DecorationBought(string decorId = null)
    {
        // An id counts toward the id-specific quest only when it matches subType. If that quest
        // type is not current or is full, the call falls through and counts toward the
        // any-decoration quest, with or without an id. The other event methods follow the same
        // pattern.
        if (decorId != null && CanAdd(QuestType.BuyDecorationId))
        {
            if (decorId == CurrentQuest.Value.subType)
            {
                _amountToAdd++;
            }
        }
        else if (CanAdd(QuestType.BuyDecorationAny))
        {
            _amountToAdd++;
        }
    }

    public void MissionCompleted(string enemyId = null)
    {
        if (enemyId != null && CanAdd(QuestType.CompleteMissionEnemy))
        {
            if (enemyId == CurrentQuest.Value.subType)
            {
                _amountToAdd++;
            }
        }
        else if (CanAdd(QuestType.CompleteMissionAny))
        {
            _amountToAdd++;
        }
    }

    public void HeroTrained(string resourceId = null)
    {
        if (resourceId != null && CanAdd(QuestType.TrainWarrior))
        {
            if (resourceId == CurrentQuest.Value.subType)
            {
                _amountToAdd++;
            }
        }
        else if (CanAdd(QuestType.TrainAny))
        {
            _amountToAdd++;
        }
    }

    public void ItemSoldToBuyer(string itemId = null)
    {
        if (itemId != null && CanAdd(QuestType.SellToVisitorResource))
        {
            if (itemId == CurrentQuest.Value.subType)
            {
                _amountToAdd++;
            }
        }
        else if (CanAdd(QuestType.SellToVisitorAny))
        {
            _amountToAdd++;
        }
    }

    public void ItemCraftedAndCollected(string itemId = null)
    {
        if (itemId != null && CanAdd(QuestType.CraftResource))
        {
            if (itemId == CurrentQuest.Value.subType)
            {
                _amountToAdd++;
            }
        }
        else if (CanAdd(QuestType.CraftAny))
        {
            _amountToAdd++;
        }
    }

    bool CanAdd(QuestType type)
    {
        if (CurrentQuest.Value == null)
        {
            return false;
        }

        if (CurrentQuest.Value.questType != type)
        {
            return false;
        }

        // Pending actions are included so counting stops at the target: progress 8, target 10 and
        // two pending gives 10 < 10, which is false.
        return (CurrentQuest.Value.progress + _amountToAdd) < CurrentQuest.Value.targetAmount;
    }

    IEnumerator CurrentQuestChecker()
    {
        // Waits five seconds before the first fetch, including after ResetTimer.
        yield return new WaitForSeconds(5f);

        while (true)
        {
            // The fetch is skipped until the network has loaded; the loop still waits and flushes.
            if (NetworkManager.IsLoaded)
            {
                NetworkManager.Api.GetCurrentQuest((data) =>
                {
                    CurrentQuest.Value = data;
                });
            }

            for (int i = 0; i < 60; i++)
            {
                if (CurrentQuest.Value != null && _amountToAdd > 0)
                {
                    // The counter resets as soon as the request is sent, without waiting for the
                    // reply; actions counted meanwhile go into the next flush.
                    NetworkManager.Api.AddProgressToQuest(CurrentQuest.Value.questId, _amountToAdd, (newData) =>
                    {
                        CurrentQuest.Value = newData;
                    });

                    _amountToAdd = 0;
                }
                yield return new WaitForSeconds(1f);
            }

            // Clears the collect guard each cycle, even if a CompleteQuest call has not yet
            // answered.
            _collecting = false;
        }
    }

    public void CollectReward(System.Action<CurrencyAmount[]> onCollected)
    {
        // Ignored while a collect is pending or no quest is known.
        if (_collecting || CurrentQuest.Value == null)
            return;

        _collecting = true;
        NetworkManager.Api.CompleteQuest(CurrentQuest.Value.questId, (QuestCompletedData data) =>
        {
            _collecting = false;
            CurrentQuest.Value = data.newQuest;
            onCollected(data.reward);
            
        }, (code, msg) =>
        {
            _collecting = false;
        });
    }

    public void ResetTimer()
    {
        // Stops every coroutine on this component, then restarts the checker with its five-second
        // delay.
        StopAllCoroutines();
        StartCoroutine(CurrentQuestChecker());
    }
}
