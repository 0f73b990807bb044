/*
 * Click-to-move for a NavMeshAgent player. A left click on ground outside the Game UI snaps a
 * destination onto the NavMesh and shows a marker there, and holding the button re-paths every
 * repathWhileHeldRate seconds. This component turns the player itself, toward the agent's desired
 * velocity, and cross-fades the animator to run when a path is set and to idle on arrival. While
 * moving, Step samples terrain weights below the player and logs the dominant layer to the debug
 * HUD.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UIElements;

[RequireComponent(typeof(NavMeshAgent))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField]
    private Camera cam;               
    [SerializeField]
    private LayerMask groundMask;

    [Header("Movement")]
    [SerializeField]
    private float turnSpeed = 12f;
    [SerializeField]
    private float repathWhileHeldRate = 0.05f;
    [SerializeField]
    private float moveSpeed = 5f;

    [Header("Effects")]
    [SerializeField]
    private GameObject markerPrefab;
    [SerializeField]
    private float markerTime = 2f;

    [SerializeField]
    private TerrainTextureSampler sampler;
    [SerializeField]
    private AudioClip[] footstepClipsByLayer;
    [SerializeField]
    private AudioSource audioSource;

    [Header("Animations")]
    [SerializeField]
    private AnimationClip idleAnimation;
    [SerializeField]
    private AnimationClip runAnimation;
    [SerializeField]
    private AnimationClip talkAnimation;

    private Quaternion markerBaseRotation = Quaternion.identity;
    private float holdTimer;
    private Animator animator;
    private NavMeshAgent agent;
    private TerrainData terrainData;
    private GameObject markerInstance;

    private int idleAnimHash;
    private int runAnimHash;
    private int talkAnimHash;
    /// <summary>
    /// The state last cross-faded to; each cross-fade first compares against it, so a state is
    /// entered once and not restarted every frame.
    /// </summary>
    private int currentAnimHash;

    private UIDocument GameUI;

    private void Awake()
    {
        // Match the gameobject animations hashes with the clips animations names
        if (idleAnimation != null)
            idleAnimHash = Animator.StringToHash(idleAnimation.name);

        if (runAnimation != null)
            runAnimHash = Animator.StringToHash(runAnimation.name);

        if (talkAnimation != null)
            talkAnimHash = Animator.StringToHash(talkAnimation.name);

        if (!cam) 
            cam = Camera.main;

        agent = GetComponent<NavMeshAgent>();
        // The agent does not rotate the player; Update turns it with a Slerp toward the desired
        // velocity.
        agent.updateRotation = false;
        agent.updateUpAxis = true;

        if (markerPrefab != null)
        {
            markerInstance = Instantiate(markerPrefab);
            markerInstance.SetActive(false);
        }

        if (markerInstance != null)
            markerBaseRotation = markerInstance.transform.rotation;

        // Awake needs a UI/Game UI object with a UIDocument and a Map object with a
        // TerrainTextureSampler; if either is missing these chained calls throw.
        GameUI = GameObject.Find("UI/Game UI").GetComponent<UIDocument>();

        animator = GetComponentInChildren<Animator>(false);
        terrainData = GameObject.Find("Map").GetComponent<TerrainTextureSampler>().terrain.terrainData;

        Utils.DEVHUDLog(
            string.Format(
                "{0}",
                terrainData.alphamapTextures.Length
            )
        );
    }

    private void Update()
    {
        if (GetClickDown())
        {
            TrySetDestinationUnderCursor();
        }

        if (GetClickHeld())
        {
            // With the default 0.05 the destination is refreshed about 20 times a second while
            // held, following the cursor.
            holdTimer -= Time.deltaTime;

            if (holdTimer <= 0f)
            {
                // Held re-paths skip the marker, so it moves on a fresh click alone.
                if (!Utils.IsPointerOverUI(GameUI) && RaycastGround(out var hit))
                    SetDestination(hit.point);
                
                holdTimer = repathWhileHeldRate;
            }
        }

        Vector3 vel = agent.desiredVelocity;

        // HasArrived sets agent.isStopped once the agent rests within range; SetDestination clears
        // it on the next valid target.
        if (!HasArrived())
        {
            // At zero desired velocity (path pending) the player keeps her facing.
            Quaternion targetRot = vel.magnitude > 0.01f ? Quaternion.LookRotation(vel.normalized, Vector3.up) : transform.rotation;
            // At turnSpeed 12 and 60 fps each frame covers 20% of the remaining angle, so turns
            // ease out.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, turnSpeed * Time.deltaTime);

            Step();
        }

        if (HasArrived() && animator && currentAnimHash != idleAnimHash)
        {
            // Issued once on arrival, since each crossfade restarts the transition.
            animator.CrossFadeInFixedTime(idleAnimHash, 0.25f);
            currentAnimHash = idleAnimHash;
        }
    }

    public void MoveTo(Vector3 worldPoint)
    {
        SetDestination(worldPoint);
    }

    private void TrySetDestinationUnderCursor()
    {
        if (Utils.IsPointerOverUI(GameUI))
            return;

        if (!RaycastGround(out var hit))
            return;

        SetDestination(hit.point);

        if (markerInstance != null)
        {
            Vector3 hitNormal = hit.normal;

            markerInstance.SetActive(false);
            markerInstance.SetActive(true);

            // Update marker position inside, so the animations restart
            markerInstance.transform.position = hit.point + hit.normal * 0.03f;

            // Step 1: Align marker's Y axis to face up from the terrain normal
            markerInstance.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal) * markerBaseRotation;

            // Step 2: Also orient to match the terrain normal direction
            Quaternion slopeAlignment = Quaternion.FromToRotation(Vector3.up, hitNormal);
            // The marker ends with its up axis along the terrain normal, the prefab's own rotation
            // applied first.
            markerInstance.transform.rotation = slopeAlignment * markerBaseRotation;

            // Hide marker after a delay
            StopAllCoroutines();
            // StopAllCoroutines cancels a hide pending from an earlier click, so a new marker
            // lasts its full markerTime; it also stops any other coroutine on this component.
            StartCoroutine(HideMarkerAfterDelay(markerTime));
        }
    }

    private System.Collections.IEnumerator HideMarkerAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (markerInstance != null)
            markerInstance.SetActive(false);
    }

    private void SetDestination(Vector3 worldPoint)
    {
        // The clicked point is snapped to the nearest NavMesh position within 1.5 units; a click
        // farther from the mesh does nothing.
        if (NavMesh.SamplePosition(worldPoint, out NavMeshHit nmHit, 1.5f, NavMesh.AllAreas))
        {
            NavMeshPath path = new NavMeshPath();

            // A partial or invalid path is rejected, leaving the current destination and animation
            // unchanged.
            if (agent.CalculatePath(nmHit.position, path) && path.status == NavMeshPathStatus.PathComplete)
            {
                agent.isStopped = false;
                agent.SetDestination(nmHit.position);
                agent.speed = moveSpeed;

                if (animator && currentAnimHash != runAnimHash)
                {
                    // Animation, not restarted by the repaths while the button is held
                    animator.CrossFadeInFixedTime(runAnimHash, 0.25f);
                    currentAnimHash = runAnimHash;
                }

            }
        }
    }

    private bool HasArrived()
    {
        // Arrival needs no pending path, remaining distance under stoppingDistance plus 0.1 (under
        // 0.6 for a stopping distance of 0.5), and near-zero speed.
        if (agent.pathPending) 
            return false;
        
        // Give it a bit of leeway
        if (agent.remainingDistance >= (agent.stoppingDistance + 0.1f)) 
            return false;
        
        if (agent.velocity.magnitude > 0.01f)
            return false;

        agent.isStopped = true;

        return true;
    }

    public bool IsMoving()
    {
        return agent.velocity.magnitude > 0.01f;
    }

    private bool RaycastGround(out RaycastHit hit)
    {
        Ray ray = cam.ScreenPointToRay(GetPointerPosition());

        // Only layers in groundMask are hit, triggers are ignored, and the ray reaches 1000 units
        // from the camera.
        return Physics.Raycast(ray, out hit, 1000f, groundMask, QueryTriggerInteraction.Ignore);
    }

    private Vector2 GetPointerPosition()
    {
        return Input.mousePosition;
    }

    private bool GetClickDown()
    {
        return Input.GetMouseButtonDown(0);
    }

    private bool GetClickHeld()
    {
        return Input.GetMouseButton(0);
    }

    private void Step()
    {
        // Get the Splat weights at position
        float[] weights = null;

        // Casts 2 units down from 0.2 above the player against the Terrain layer; no hit leaves
        // weights null and Step returns.
        if (Physics.Raycast(
                transform.position + Vector3.up * 0.2f,
                Vector3.down,
                out RaycastHit hitGround,
                2f,
                LayerMask.GetMask("Terrain")
            )
        )
        {
            // Get weights from the colider-touched terrain
            weights = sampler.GetWeightsAt(hitGround.point);
        }

        if (weights == null)
            return;

        // Picks the heaviest layer, the first on ties, and 0 if every weight is zero. Example:
        // weights 0.2, 0.7, 0.1 give 1.
        int dominant = 0;
        float maxWeight = 0f;

        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] > maxWeight)
            {
                maxWeight = weights[i];
                dominant = i;
            }
        }

        // Indexes terrainLayers by the sampler's weight position, so the two must share the same
        // order and length.
        Utils.DEVHUDLog(
            string.Format(
                "Textures: {0}\r\nCurrent: {1}\r\nAgent velocity: {2}",
                terrainData.terrainLayers.Length,
                terrainData.terrainLayers[dominant].name,
                agent.velocity.magnitude
            )
        );
    }
}
