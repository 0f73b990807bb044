/*
 * Holds the player's state: a love bar kept between 0 and 100, the inventory, the items interacted
 * with, and the current NPC and interactable that trigger zones set and clear. Each frame it reads
 * one key: Space spends love bar to start a glow, E interacts. Bar changes are pushed to the Game
 * UI by SendMessage, and other objects reach Pick, AddLovebarValue and the aura toggles by
 * SendMessage or direct calls.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting.Dependencies.NCalc;
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerControl : MonoBehaviour
{
    [SerializeField]
    private float lovebarValue = 100f;

    [SerializeField]
    private float lovebarDecreaseRate = 10f;

    private ParticleSystem loveAura;
    private InteractableControl currentInteractable;
    private NpcControl currentNPC;
    private List<Classes.Item> inventory = new List<Classes.Item>();
    private List<Classes.Item> itemsInteractedWith = new List<Classes.Item>();

    private PlayerGlowControl playerGlowControl;

    public System.Action<Classes.Item> OnItemPick; 
    public System.Action OnInteract; 

    private void Start()
    {
        loveAura = GetComponentInChildren<ParticleSystem>();
        playerGlowControl = GetComponentInChildren<PlayerGlowControl>();

        if (!loveAura)
        {
            Debug.LogWarning("Love Aura Particle System not found!");
            return;
        }

        loveAura.Stop();
    }

    private void Update()
    {
        GetPressedKeys();
    }

    private void GetPressedKeys()
    {
        switch (Utils.GetCurrentKeyDown())
        {
            case KeyCode.Space:
                // A glow starts only with love left and no glow running. With the defaults 100
                // drops to 90; a value of 5 would go to -5 and clamp to 0, so the last press still
                // works.
                if ((lovebarValue > 0) && !playerGlowControl.isGlowing)
                {
                    lovebarValue -= lovebarDecreaseRate;
                    lovebarValue = Mathf.Clamp(lovebarValue, 0, 100);
                    // SendMessage reaches components on this same GameObject; TriggerGlow there
                    // sets isGlowing, which blocks further presses until the fade ends.
                    SendMessage("TriggerGlow");
                    SetLovebarValue(lovebarValue);
                }

                break;

            case KeyCode.E:
                Interact();

                break;
        }
    }

    public void StartLoveAura()
    {
        if (loveAura && loveAura.isPlaying == false)
        {
            loveAura.Play();
        }
    }

    public void StopLoveAura()
    {
        if (loveAura && loveAura.isPlaying)
        {
            loveAura.Stop();
        }
    }

    public void SetLovebarValue(float value)
    {
        GameObject uIManager = GameObject.Find("UI/Game UI");
        uIManager.SendMessage(
            "SetLovebarValue",
            value
        );
    }

    public void AddLovebarValue(float value)
    {
        lovebarValue += value;
        // Example: 99.5 plus 1 clamps to 100, so regeneration cannot overfill the bar.
        lovebarValue = Mathf.Clamp(lovebarValue, 0, 100);
        SetLovebarValue(lovebarValue);
    }

    public void Pick(Classes.Item item)
    {
        inventory.Add(item);

        OnItemPick?.Invoke(item);
    }

    public void SetInteractable(InteractableControl interactable)
    {
        // The latest zone entered replaces any earlier one.
        currentInteractable = interactable;
    }

    public void ClearInteractable(InteractableControl interactable)
    {
        if (currentInteractable == interactable)
            currentInteractable = null;
    }

    public void SetNPC(NpcControl npc)
    {
        currentNPC = npc;
    }

    public void ClearNPC()
    {
        currentNPC = null;
    }

    public void Interact()
    {
        if (currentNPC == null && currentInteractable == null)
        {
            Debug.LogWarning("Nothing to interact with!");

            return;
        }

        // With both an NPC and an interactable registered, a single press handles both, NPC first.
        if (currentNPC != null)
        {
            currentNPC.TalkTo();
        }

        if (currentInteractable != null)
        {
            // Every press appends, so the list can hold the same item many times;
            // HasInteractedWith needs just one match.
            itemsInteractedWith.Add(currentInteractable.GetItem());
            currentInteractable.Interact();
            OnInteract?.Invoke();
        }
    }

    public List<Classes.Item> GetInventory()
    {
        return inventory;
    }

    public List<Classes.Item> GetItemsInteractedWith()
    {
        return itemsInteractedWith;
    }

    public bool HasInteractedWith(string itemId)
    {
        foreach (var item in itemsInteractedWith)
        {
            // Linear scan by ID that returns true at the first match and false for an empty list.
            if (item.ID == itemId)
                return true;
        }
        return false;
    }

    public float GetLovebarValue()
    {
        return lovebarValue;
    }
}
