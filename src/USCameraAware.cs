using UnityEngine;

public class USCameraAware : MonoBehaviour {

    protected Camera cam;
    protected Vector3 bottomLeft;
    protected Vector3 topRight;

    protected virtual void Awake() {
        cam = Camera.main;
        // World corners are taken at a depth 5 short of the far clip plane, so objects placed
        // there stay inside the frustum.
        float dist = cam.farClipPlane - 5; // Subtract 5 to make sure card is in view - this seems a little excessive
        bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, dist));
        topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, dist));
    }
}
