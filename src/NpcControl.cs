/*
 * Makes an NPC talkable. A Player-tagged collider entering the trigger shows the InteractPanel
 * child and registers this NPC on its PlayerControl, and leaving hides the panel and clears the
 * player's NPC. PlayerControl.Interact then calls TalkTo, which plays this object's AudioSource
 * and sends ProcessDialog to components on the same GameObject. Start spawns the NPC's model as a
 * child.
 */
using System.ComponentModel.Design.Serialization;
using Unity.VisualScripting.Dependencies.NCalc;
using UnityEngine;

public class NpcControl : MonoBehaviour
{
    [SerializeField]
    private NPC npc;

    private GameObject panelInteract;
    private AudioSource audioSource;

    public bool isKnown;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        panelInteract = transform.Find("InteractPanel").gameObject;
        panelInteract.SetActive(false);

        if (npc.Model != null)
        {
            GameObject model = Instantiate(npc.Model, transform.position, Quaternion.identity);
            // The local transform is reset after parenting so the model sits on the NPC's origin
            // at unit scale, whatever the prefab's own values.
            model.transform.SetParent(transform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        panelInteract.SetActive(true);

        other.GetComponent<PlayerControl>().SetNPC(this);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        panelInteract.SetActive(false);

        other.GetComponent<PlayerControl>().ClearNPC();
    }

    public void TalkTo()
    {
        audioSource.Play();
        SendMessage("ProcessDialog");
    }

    public NPC GetNPC()
    {
        return npc;
    }
}
