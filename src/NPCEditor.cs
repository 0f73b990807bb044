using UnityEngine;

public class NPCEditor : MonoBehaviour
{
    private GameObject modelInstance;
    private NPC npc;

    void Awake()
    {
        modelInstance = null;
        npc = GetComponent<NpcControl>().GetNPC();
    }

    // Update is called once per frame
    void Update()
    {
        if (npc == null)
            return;

        if (modelInstance != null)
        {
            // Instantiated copies are named with a "(Clone)" suffix, so the prefab name gets it too.
            if (npc.Model?.name + "(Clone)" == modelInstance?.name)
                return;
        }

        if (npc.Model != null)
        {
            modelInstance = Instantiate(npc.Model, transform.position, Quaternion.identity, transform);
        }
    }
}
