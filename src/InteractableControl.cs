/*
 * Marks a trigger zone the player can use with the E key. A Player-tagged collider entering it
 * shows a child panel and registers this component on its PlayerControl; leaving hides the panel
 * and unregisters it. When PlayerControl.Interact runs, it records the item from GetItem and then
 * calls Interact here, which logs and raises OnInteract for listeners. Awake also spawns an
 * optional model as a scaled child.
 */
using UnityEngine;

public class InteractableControl : MonoBehaviour
{
    [SerializeField]
    private Classes.Item item;
    [SerializeField]
    private GameObject model;
    [SerializeField]
    private float modelScale;
    [SerializeField]
    private AudioClip pickUpSound;
    [SerializeField]
    private GameObject pickUpEffectPrefab;

    private GameObject panel;
    private GameObject instantiatedModel;

    public System.Action OnInteract;

    private void Awake()
    {
        // Needs a direct child named Panel; without one, reading gameObject from the null result
        // throws in Awake.
        panel = transform.Find("Panel").gameObject;

        if (model != null)
        {
            // modelScale multiplies Vector3.one, so 0.5 halves every axis and a value left at 0
            // shrinks the model to nothing.
            instantiatedModel = Instantiate(model, transform);
            // Scale the instantiated model
            instantiatedModel.transform.localScale = Vector3.one * modelScale;
        }
    }

    private void ShowInteractPanel()
    {
        panel.SetActive(true);
    }

    private void HideInteractPanel()
    {
        panel.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Ativa o painel de interação
            ShowInteractPanel();

            // Registra o interactable no PlayerControl
            PlayerControl player = other.GetComponent<PlayerControl>();
            // The panel is shown even when the tagged collider has no PlayerControl; registration
            // then is skipped.
            if (player != null)
            {
                player.SetInteractable(this);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Desativa o painel de interação
            HideInteractPanel();

            // Remove o interactable do PlayerControl
            PlayerControl player = other.GetComponent<PlayerControl>();
            if (player != null)
            {
                // Only clears this one, so a different interactable registered after it stays.
                player.ClearInteractable(this);
            }
        }
    }

    public Classes.Item GetItem()
    {
        return item;
    }

    public void Interact()
    {
        Debug.Log("Interacting with " + item.ItemName);
        OnInteract?.Invoke();
    }
}
