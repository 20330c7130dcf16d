/*
 * Each LateUpdate eases a smoothed point toward the target plus offset and puts the camera there
 * plus ShakeManager's shake offset; shake stays out of the smoothed point so it cannot build up.
 * Nothing moves until Setup gives a target.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public static CameraFollow Instance;

    private Transform target;
    public float smoothSpeed;
    public Vector3 offset;

    [HideInInspector] public Vector3 smoothedPosition;

    private Vector3 shakeOffset;

    private void Awake()
    {
        Instance = this;
    }

    public void Setup(Transform newTransform)
    {
        target = newTransform;
        transform.position = target.position + offset;
        smoothedPosition = transform.position;
    }

    private void LateUpdate()
    {
        if (!target) return;
        Vector3 desiredPosition = target.position + offset;
        // The lerp factor applies per frame: smoothSpeed 5 at 0.02 s frames closes a tenth of the
        // gap, and a factor of 1 or more snaps.
        smoothedPosition = Vector3.Lerp(smoothedPosition, desiredPosition, smoothSpeed * Time.deltaTime);

        shakeOffset = ShakeManager.Instance.GetShakeOffset();
        transform.position = smoothedPosition + shakeOffset;
    }
}
