/*
 * Holds one quest's data and callbacks. StartQuest and CompleteQuest set Status before firing
 * OnQuestStart or OnQuestComplete, so handlers already see the new status; Status starts at
 * NotStarted, the enum default.
 */
using System.Collections.Generic;
using UnityEngine;

public enum QuestStatus
{
    NotStarted,
    InProgress,
    Completed
}

public class Quest
{
    public string Id;
    public string Title;
    public string Description;
    public QuestStatus Status;
    public List<AudioClip> questNarrations;

    public System.Func<bool> isQuestCompleted;

    public System.Action OnQuestStart;
    public System.Action OnQuestComplete;
    public System.Action OnQuestFail;

    public void StartQuest()
    {
        Status = QuestStatus.InProgress;
        OnQuestStart?.Invoke();
    }

    public void CompleteQuest()
    {
        Status = QuestStatus.Completed;
        OnQuestComplete?.Invoke();
    }
}
