/*
 * Produces a decaying random offset for a short time. ShakeCamera starts a shake and replaces any
 * running one, and other code reads the current value through GetShakeOffset.
 */
using System.Collections;
using UnityEngine;

public class ShakeManager : MonoBehaviour
{
    public static ShakeManager Instance;
    [SerializeField] public float shakeFrequency; // Nombre de secousses par seconde

    private float shakeDuration;
    private float shakeIntensity;
    private Vector3 shakeOffset;
    private Coroutine shakeCoroutine;

    void Awake()
    {
        Instance = this;
    }
    
    public void ShakeCamera(float intensity, float duration)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        shakeCoroutine = StartCoroutine(Shake());
    }

    private IEnumerator Shake()
    {
        float elapsedTime = 0.0f;
        float nextShakeTime = 0f;

        while (elapsedTime < shakeDuration)
        {
            if (elapsedTime >= nextShakeTime)
            {
                // The shake amount falls linearly to zero. For example, intensity 0.1 over 0.2 s
                // gives 0.05 at 0.1 s.
                float shakeAmount = shakeIntensity * ((shakeDuration - elapsedTime) / shakeDuration);
                shakeOffset = Random.insideUnitSphere * shakeAmount;
                // The offset is held between shakes, so at 20 shakes per second a new one is
                // picked every 0.05 s.
                nextShakeTime += 1f / shakeFrequency; // Calculer le prochain moment pour une nouvelle secousse
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Reset at the end so readers get no offset once the shake is over.
        shakeOffset = Vector3.zero;
    }

    public Vector3 GetShakeOffset()
    {
        return shakeOffset;
    }
}
