using UnityEngine;

/// <summary>
/// Camera rig on the "Dolly": dragging with the right mouse button turns the dolly about the world up
/// axis, and the mouse wheel moves the child camera along its view between minDistance and
/// maxDistance.
/// </summary>
public class CameraControl : MonoBehaviour
{
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private float rotationSpeed = 0.3f;
    [SerializeField]
    private float zoomSpeed = 1f;
    [SerializeField]
    private float minDistance = 4f;
    [SerializeField]
    private float maxDistance = 30f;

    public System.Action OnCameraRotate;
    public System.Action OnCameraZoom;

    private Vector3 lastMousePosition;

    private void Awake()
    {
        if (!cam)
            cam = GetComponentInChildren<Camera>();

        lastMousePosition = Input.mousePosition;
    }

    private void Update()
    {
        float mouseDeltaX = Input.mousePosition.x - lastMousePosition.x;
        lastMousePosition = Input.mousePosition;

        if (Input.GetMouseButton(1) && mouseDeltaX != 0f)
        {
            transform.rotation = Quaternion.AngleAxis(mouseDeltaX * rotationSpeed, Vector3.up) * transform.rotation;
            OnCameraRotate?.Invoke();
        }

        float scroll = Input.mouseScrollDelta.y;

        if (scroll != 0f)
        {
            // The camera is a child of the dolly, so its local position is its offset from it.
            Vector3 offset = cam.transform.localPosition;
            float distance = Mathf.Clamp(offset.magnitude - scroll * zoomSpeed, minDistance, maxDistance);
            cam.transform.localPosition = offset.normalized * distance;
            OnCameraZoom?.Invoke();
        }
    }
}
