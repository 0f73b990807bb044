using UnityEngine;

[ExecuteAlways]
public class Billboard : MonoBehaviour
{
    private Camera cam;

    [SerializeField] private bool keepUpright = false; // if true, only rotate on Y axis

    void Awake()
    {
        cam = Camera.main;
    }

    void LateUpdate()
    {
        if (cam == null)
        {
            cam = Camera.main;
            if (cam == null) return;
        }

        // The camera is looked up again if it was missing at Awake or was later destroyed.
        Vector3 toCamera = cam.transform.position - transform.position;

        if (keepUpright)
        {
            toCamera.y = 0f; // rotate only around Y axis
        }

        // When the sprite sits almost on the camera, or is directly above or below it with
        // keepUpright set, LookRotation would get a near-zero vector. The rotation is left as is.
        if (toCamera.sqrMagnitude < 0.0001f) return;

        // Face away from camera
        transform.rotation = Quaternion.LookRotation(-toCamera);
    }
}
