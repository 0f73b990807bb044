/*
 * A trigger zone that refills the player's love bar while they stay inside and toggles the love
 * aura on entry and exit.
 */
using UnityEngine;

public class RegenPlace : MonoBehaviour
{
    [SerializeField]
    private float regenRate = 1f;

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Scaled by the frame time, so regenRate 1 adds about one point per second.
            other.SendMessage("AddLovebarValue", regenRate * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.SendMessage("StartLoveAura");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.SendMessage("StopLoveAura");
        }
    }
}
