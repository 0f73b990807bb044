using UnityEngine;

public class NPCEditor : MonoBehaviour
{
    private GameObject modelInstance;
    private NPC npc;

    void Awake()
    {
        modelInstance = null;
        // The returned NPC is discarded, so the npc field stays null and Update always returns
        // early.
        GetComponent<NpcControl>().GetNPC();
    }

    // Update is called once per frame
    void Update()
    {
        if (npc == null)
            return;

        if (modelInstance != null)
        {
            // Instantiated copies are named with a "(Clone)" suffix, so this compares against the
            // prefab name.
            if (npc.Model?.name == modelInstance?.name)
                return;
        }

        if (npc.Model != null)
        {
            modelInstance = Instantiate(npc.Model, transform.position, Quaternion.identity, transform);
        }
    }
}
