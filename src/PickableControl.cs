/*
 * A collectible that spins and bobs until the player walks into it. On contact it sends Pick to
 * the player, which appends the item to PlayerControl's inventory, then reads that inventory back
 * to refresh the Game UI and briefly shows the inventory panel. It then hides the model and mesh,
 * disables its collider, plays an optional sound and particle burst, and destroys itself after one
 * second so the pickup sound has time to play.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(AudioSource))]
public class PickableControl : MonoBehaviour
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

    [SerializeField]
    private float rotationSpeed = 20f;
    [SerializeField]
    private float bobbingAmplitude = 0.33f;

    private GameObject instantiatedModel;

    void Start()
    {
        if (model != null)
        {
            instantiatedModel = Instantiate(model, transform);
            // Scale the instantiated model
            instantiatedModel.transform.localScale = Vector3.one * modelScale;
        }
    }

    void Update()
    {
        if (!instantiatedModel)
            return;

        // Apply rotation
        instantiatedModel.transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);

        // Apply bobbing
        float bobbing = Mathf.Sin(Time.time * rotationSpeed * 0.1f) * bobbingAmplitude;
        // The bob period follows rotationSpeed: at 20 the sine advances 2 radians a second, a
        // cycle of about 3.1 s, with y swinging between -0.33 and 0.33. y is set outright each
        // frame, not added.
        Vector3 pos = instantiatedModel.transform.localPosition;
        pos.y = bobbing;
        instantiatedModel.transform.localPosition = pos;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Must come before GetInventory below, since Pick on PlayerControl is what adds the
            // item the UI then shows.
            other.SendMessage("Pick", item, SendMessageOptions.DontRequireReceiver);

            // Atualizar o inventario
            List<Classes.Item> inventory = other.GetComponent<PlayerControl>().GetInventory();
            GameObject uIManager = GameObject.Find("UI/Game UI");

            uIManager.SendMessage(
                "UpdateInventoryUI",
                inventory,
                SendMessageOptions.DontRequireReceiver
            );

            Utils.PeakPanel(PanelType.Inventory, 2);

            if (instantiatedModel != null)
            {
                instantiatedModel.SetActive(false);
            }

            if (GetComponentInChildren<MeshRenderer>() != null)
            {
                GetComponentInChildren<MeshRenderer>().enabled = false;
            }

            // Disabling the collider keeps the trigger from firing again during the one-second
            // delay before destruction.
            GetComponent<Collider>().enabled = false;

            GetComponentInChildren<ParticleSystem>().Stop();

            // Tocar som de pickup se houver
            if (pickUpSound != null)
            {
                GetComponent<AudioSource>().clip = pickUpSound;
                GetComponent<AudioSource>().Play();
            }

            // Efeito especial - burst de partículas
            if (pickUpEffectPrefab != null)
            {
                GameObject burst = Instantiate(
                    pickUpEffectPrefab,
                    transform.position,
                    Quaternion.identity
                );
                if (burst.TryGetComponent<ParticleSystem>(out var ps))
                {
                    ParticleSystem.MainModule main = ps.main;
                    // With looping off, main.duration bounds the burst, and the burst is destroyed
                    // after that time, apart from this object.
                    main.loop = false;
                    Destroy(burst, main.duration);
                }
            }

            // Destruir o item apos um pequeno delay para o efeito ser visivel
            Destroy(gameObject, 1f);
        }
    }
}
