/*
 * Runs a linear tutorial made of a chain of quests, alongside a background soundtrack. Each quest
 * has narration clips, an optional completion check, and start, complete and fail callbacks. Awake
 * starts the soundtrack sequence, builds the quest list and makes the first quest current. Update
 * starts that quest when runQuests is set and polls the current quest's completion predicate. Each
 * completion callback points currentQuest at the next Id and starts it, so that field is the
 * cursor every lambda reads. Narrations go through narrationCTS: a new narration run cancels the
 * previous one, and OnDestroy cancels both audio sequences.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class GameControl : MonoBehaviour
{
    [Header("Player Setup")]
    [SerializeField] private PlayerControl playerControl;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PlayerGlowControl playerGlow;
    [SerializeField] private AudioSource narrationPlayer;
    [SerializeField] private AudioSource soundtrackPlayer;

    [Header("Game Settings")]
    [SerializeField] private List<AudioClip> soundtrackClips = new List<AudioClip>();
    /// <summary>
    /// Read by position in CreateQuestLog, which uses indices 0 through 13. The list therefore
    /// needs at least 14 entries, or building the log throws ArgumentOutOfRangeException during
    /// Awake.
    /// </summary>
    [SerializeField] private List<AudioClip> narrationClips = new List<AudioClip>();
    [SerializeField] private float narrationVolume = 1f;
    /// <summary>
    /// Used as the starting soundtrack volume and as the level passed to the fade that runs after
    /// each uncancelled narration run.
    /// </summary>
    [SerializeField] private float soundtrackVolume = 1f;

    [Header("Quest Control")]
    [SerializeField] private bool runQuests;

    /// <summary>
    /// Created up front so StopSoundtracks always has a source to cancel; the soundtrack task
    /// started in Awake observes its token.
    /// </summary>
    private CancellationTokenSource soundtrackCTS = new CancellationTokenSource();
    /// <summary>
    /// Null until the first PlayNarrations call, which is why it is cancelled with the
    /// null-conditional operator. Each call replaces it with a fresh source.
    /// </summary>
    private CancellationTokenSource narrationCTS;
    private List<Quest> questLog = new ();
    /// <summary>
    /// Shared cursor for every callback built in CreateQuestLog; the handlers read it when they
    /// run, not when they were created.
    /// </summary>
    private Quest currentQuest;

    void Awake()
    {
         // Not awaited: the first clip starts playing synchronously, and the remaining clips are
         // scheduled on later frames while Awake continues.
         PlaySoundtrackAsync(soundtrackCTS.Token);
        // Must run before currentQuest is read below, because the first quest only exists once the
        // log is filled.
        CreateQuestLog();

        // Initializing quest loog
       currentQuest = questLog.FirstOrDefault();

        // Adjusting volume for first tutorial quest
        narrationPlayer.volume = narrationVolume;
        soundtrackPlayer.volume = soundtrackVolume;
    }

    private void OnDestroy()
    {
        // Cancelling both sources makes the pending Task.Delay calls throw, so neither playback
        // loop goes on to change clips afterwards.
        StopNarrations();
        StopSoundtracks();
    }

    private void Update()
    {
        // Automatically starts quest
        if (runQuests && currentQuest != null && currentQuest.Status == QuestStatus.NotStarted)
        {
            currentQuest?.StartQuest();
        }

        // If quest is completed, start next quest
        if (currentQuest != null && currentQuest.isQuestCompleted != null && currentQuest.isQuestCompleted())
            currentQuest.CompleteQuest();
    }

    /// <summary>
    /// Returns true when the narrations played to the end or the quest had none. Returns false when
    /// a later call or StopNarrations cancelled them. tut-01, tut-07 and tut-11 complete their
    /// quest only on true.
    /// </summary>
    public async Task<bool> PlayNarrations()
    {
        if (currentQuest?.questNarrations == null || currentQuest?.questNarrations.Count == 0)
            return true;

        // Cancelling the previous source makes its pending delay throw, so the older run stops and
        // its caller gets false before this run takes over the narration player.
        narrationCTS?.Cancel();
        narrationCTS = new CancellationTokenSource();

        try
        {
            await PlayNarrationsAsync(narrationCTS.Token);
            return true;
        }
        catch (TaskCanceledException)
        {
            // Task.Delay reports cancellation with TaskCanceledException. Only that exception
            // becomes false; any other propagates to the awaiting quest callback.
            return false;
        }
    }

    /// <summary>
    /// Plays each non-null soundtrack clip once, in list order, then ends without looping back.
    /// Each wait is the clip length plus a 5 s gap: a 120 s clip gives CeilToInt(125 * 1000) =
    /// 125000 ms before the next clip.
    /// </summary>
    async Task PlaySoundtrackAsync(CancellationToken token)
    {
        foreach(var clip in soundtrackClips)
        {
            if (clip == null)
                continue;
            soundtrackPlayer.clip = clip;
            soundtrackPlayer.Play();
            await Task.Delay(Mathf.CeilToInt((clip.length + 5f) * 1000f), token);
        }
    }

    /// <summary>
    /// Starts a soundtrack fade with 0.2f, plays the current quest's clips back to back, then
    /// starts another fade with soundtrackVolume.
    /// </summary>
    private async Task<bool> PlayNarrationsAsync(CancellationToken token)
    {
        // StopAllCoroutines halts every coroutine on this component, including a fade still
        // running from an earlier narration run. That way two fades never drive the soundtrack
        // volume at once.
        StopAllCoroutines();
        StartCoroutine(AudioUtils.FadeInOut(soundtrackPlayer, 0.5f, 0.2f));

        // currentQuest is read again here. PlayNarrations has already returned for a null or empty
        // list, and no await lies between that check and this loop.
        foreach (var clip in currentQuest?.questNarrations)
        {
            if (clip == null)
                continue;

            narrationPlayer.clip = clip;
            narrationPlayer.Play();

            // Adds a 1 s pause after each clip: a 4.5 s clip waits CeilToInt(5.5 * 1000) = 5500
            // ms. A cancelled token makes this throw, which also skips the closing fade below.
            await Task.Delay(Mathf.CeilToInt((clip.length + 1f) * 1000f), token); // Wait for the length of the narration clip            
        }

        // Reached only when every clip finished without cancellation.
        StopAllCoroutines();
        StartCoroutine(AudioUtils.FadeInOut(soundtrackPlayer, 0.5f, soundtrackVolume));

        return true;
    }

    /// <summary>
    /// Called from OnDestroy. Any narration run in progress is cancelled, and the PlayNarrations
    /// call awaiting it returns false.
    /// </summary>
    public void StopNarrations()
    {
        narrationCTS?.Cancel();
        // Unity's == null is also true for a destroyed AudioSource, which may already be the case
        // while OnDestroy runs.
        if (narrationPlayer != null)
            narrationPlayer.Stop();
    }

    public void StopSoundtracks()
    {
        soundtrackCTS?.Cancel();
        if (soundtrackPlayer != null)
            soundtrackPlayer.Stop();
    }


    /// <summary>
    /// Builds 11 quests, tut-01 to tut-11, and wires them to scene objects found by name. Each
    /// completion callback looks up the next Id and starts it; tut-11's callback starts nothing.
    /// </summary>
    private void CreateQuestLog()
    {
        // GameObject.Find matches only active objects with this exact name. If none is found, the
        // GetComponent call on null throws.
        var camCtrl = GameObject.Find("Dolly").GetComponent<CameraControl>();

        // The handlers are kept in locals so the same delegate instance can later be removed with
        // -=; a new lambda would not match. Each one completes whatever quest is current when its
        // event fires.
        System.Action onCameraRotate = () => currentQuest.CompleteQuest();
        System.Action onCameraZoom = () => currentQuest.CompleteQuest();
        System.Action onSignInteract = () =>
                        {
                            DialogControl.ShowDialog("Bem-vindo ao tutorial! Esta é uma placa informativa. Parabéns por interagir com seu primeiro objeto! " +
                                                    "Nesta placa pode-se ler: Vila dos Gatos em frente!", "Fechar");
                            currentQuest.CompleteQuest();
                        };
        // The picked item is ignored, so any pickup completes the quest.
        System.Action<Classes.Item> onItemPick = (Classes.Item item) => currentQuest.CompleteQuest();
        var placeInteractable = GameObject.Find("Placa Tut").GetComponent<InteractableControl>();

        // Found while still active and kept in a local, because once deactivated GameObject.Find
        // can no longer locate it for tut-06 to re-enable.
        var pickTut = GameObject.Find("Pick Tut");
        // Hidden until tut-06 starts.
        pickTut.SetActive(false);

        // Creating quest log
        questLog.Add(new Quest()
                        {
                            Id = "tut-01",
                            Title = "Tutorial - Introdução",
                            Description = "O Arcanjo",
                            Status = QuestStatus.NotStarted,
                            questNarrations = new List<AudioClip>() { narrationClips[0] },

                            OnQuestStart = async () => {
                                // currentQuest already refers to this quest. Awake sets it for
                                // tut-01, and each completion callback assigns the next quest
                                // before calling StartQuest.
                                Debug.Log("Quest " + currentQuest.Id + " Started");
                                // The quest is completed only after the whole narration, so the
                                // next quest's narration does not cut this one off; a cancelled
                                // narration leaves it in progress.
                                if (await PlayNarrations())
                                    currentQuest.CompleteQuest();
                            },
                            OnQuestComplete = () => { 
                                Debug.Log("Quest " + currentQuest.Id + " Completed");
                                // Find returns null for a missing Id. The null-conditional call
                                // then starts nothing, leaving currentQuest null and the chain
                                // stopped.
                                currentQuest = questLog.Find(q => q.Id == "tut-02");
                                currentQuest?.StartQuest();
                            },
                            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed");}
                        });

        // Completed from Update once IsMoving returns true. Moving while the narration plays leads
        // on to tut-03, whose PlayNarrations cancels the rest of this narration.
        questLog.Add(new Quest()
                        {
                            Id = "tut-02",
                            Title = "Tutorial - Movimentação básica",
                            Description = "Movimentação básica",
                            Status = QuestStatus.NotStarted,
                            questNarrations = new List<AudioClip>() { narrationClips[1] },

                            isQuestCompleted = () => playerMovement.IsMoving(),

                            OnQuestStart = async () => {
                                Debug.Log("Quest " + currentQuest.Id + " Started");
                                // The result is ignored: completion comes from the
                                // isQuestCompleted poll, not from the narration ending.
                                await PlayNarrations();
                            },
                            OnQuestComplete = () => {
                                Debug.Log("Quest " + currentQuest.Id + " Completed");
                                currentQuest = questLog.Find(q => q.Id == "tut-03");
                                currentQuest?.StartQuest();
                            },
                            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
                        });

        questLog.Add(new Quest()
        {
            Id = "tut-03",
            Title = "Tutorial - Interagindo com objetos",
            Description = "Interaja com a placa informativa",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[2] },

            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started");

                // The sign handler is removed on completion, so later interactions with the sign
                // do not complete other quests.
                placeInteractable.OnInteract += onSignInteract;

                await PlayNarrations();
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                placeInteractable.OnInteract -= onSignInteract;
                currentQuest = questLog.Find(q => q.Id == "tut-04");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        // Has two clips. A camera rotation at any point completes the quest, even during the first
        // clip, and the next quest's narration then cancels whatever is still playing.
        questLog.Add(new Quest()
        {
            Id = "tut-04",
            Title = "Tutorial - Controle de Câmera",
            Description = "Controle geral da câmera",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[3], narrationClips[4] },
            
            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started"); 
                camCtrl.OnCameraRotate += onCameraRotate;
                await PlayNarrations();
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                camCtrl.OnCameraRotate -= onCameraRotate;
                currentQuest = questLog.Find(q => q.Id == "tut-05");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        // Follows the same pattern as tut-04, driven by the zoom event instead of rotation.
        questLog.Add(new Quest()
        {
            Id = "tut-05",
            Title = "Tutorial - Controle de Câmera",
            Description = "Controle geral da câmera",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[5] },

            OnQuestStart = async () => {                
                Debug.Log("Quest " + currentQuest.Id + " Started");
                camCtrl.OnCameraZoom += onCameraZoom;                
                await PlayNarrations(); 
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                camCtrl.OnCameraZoom -= onCameraZoom;

                currentQuest = questLog.Find(q => q.Id == "tut-06");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        questLog.Add(new Quest()
        {
            Id = "tut-06",
            Title = "Tutorial - Interação com objetos",
            Description = "Como pegar objetos do chão e atualizar seu inventário",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[6] },

            OnQuestStart = async () => {
                Debug.Log("Quest " + currentQuest.Id + " Started"); 

                // The pickup object hidden in CreateQuestLog becomes available only from this
                // quest on.
                pickTut.SetActive(true);
                // Removed on completion, so later item pickups do not complete other quests.
                playerControl.OnItemPick += onItemPick;
                await PlayNarrations();
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                playerControl.OnItemPick -= onItemPick;

                currentQuest = questLog.Find(q => q.Id == "tut-07");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        // A narration-only step: it completes when its clip plays through without cancellation.
        questLog.Add(new Quest()
        {
            Id = "tut-07",
            Title = "Tutorial - Interação com objetos",
            Description = "Como pegar objetos do chão e atualizar seu inventário",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[7] },

            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started");
                if (await PlayNarrations())
                    currentQuest.CompleteQuest();
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                currentQuest = questLog.Find(q => q.Id == "tut-08");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        questLog.Add(new Quest()
        {
            Id = "tut-08",
            Title = "Tutorial - A Luz do Amor",
            Description = "Como acionar a luz da nossa heroína",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[8] },

            isQuestCompleted = () => playerGlow.isGlowing,

            OnQuestStart = async () => {
                Debug.Log("Quest " + currentQuest.Id + " Started"); 
                // GetComponentInChildren also searches this object itself. It returns null when no
                // LightManager exists, and this call would then throw.
                GetComponentInChildren<LightManager>().SetTimeOfDay(1150);
                // Cleared before the narration so a glow left on from earlier does not satisfy
                // isQuestCompleted on the next Update and skip the step.
                playerGlow.isGlowing = false;                
                await PlayNarrations(); 
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                currentQuest = questLog.Find(q => q.Id == "tut-09");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        questLog.Add(new Quest()
        {
            Id = "tut-09",
            Title = "Tutorial - A Luz do Amor",
            Description = "Vamos ouvir o pumzinho de novo? XD",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[9] },

            isQuestCompleted = () => playerGlow.isGlowing,

            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started");                
                // tut-08 ends with isGlowing true. Without this reset, tut-09 would satisfy the
                // same check and finish on its first polled frame.
                playerGlow.isGlowing = false;
                await PlayNarrations(); 
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                currentQuest = questLog.Find(q => q.Id == "tut-10");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        // Has three clips. Update completes the quest once GetLovebarValue reaches 100f; a value
        // that stays below 100 keeps the quest running.
        questLog.Add(new Quest()
        {
            Id = "tut-10",
            Title = "Tutorial - Recuperando energia",
            Description = "Recuperando a energia da Luci nos campos de flores",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[10], narrationClips[11], narrationClips[12] },

            isQuestCompleted = () => playerControl.GetLovebarValue() >= 100f,

            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started");  
                await PlayNarrations(); 
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
                currentQuest = questLog.Find(q => q.Id == "tut-11");
                currentQuest?.StartQuest();
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });

        // The last quest: its completion only logs, so currentQuest stays on tut-11 and Update
        // keeps polling it.
        questLog.Add(new Quest()
        {
            Id = "tut-11",
            Title = "Tutorial - Finalizando",
            Description = "Finalizando o tutorial e iniciando jogo!",
            Status = QuestStatus.NotStarted,
            questNarrations = new List<AudioClip>() { narrationClips[13] },

            OnQuestStart = async () => { 
                Debug.Log("Quest " + currentQuest.Id + " Started");
                if (await PlayNarrations())
                    currentQuest.CompleteQuest();
            },
            OnQuestComplete = () => {
                Debug.Log("Quest " + currentQuest.Id + " Completed");
            },
            OnQuestFail = () => { Debug.Log("Quest " + currentQuest.Id + " Failed"); }
        });
    }
}
