using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// One instance sits on every grid cell. Empty cells keep their instance inactive so a prop can be
/// placed there later.
/// </summary>
public class PropObject: MonoBehaviour {
    [HideInInspector]
    public PropSettings currentProp;
    public float currentHp;
    float maxHp;
    const float shakeDuration = 0.2f;   // Duration of the shake effect
    const float shakeIntensity = 0.1f;    // Maximum offset in units
    const float shakeFrequency = 60f;     // How often to apply a new shake offset (per second)
    Vector3 originalPosition;             // To store the original local position

    Coroutine shakeCoroutine;             // To reference the running shake coroutine

    [Header("References")]
    public SpriteRenderer propGfx;
    public SpriteRenderer propShadow;

    public GameObject damageEffectPrefab;

    void Start() {
        // The shake offsets from this position and always returns to it.
        originalPosition = transform.localPosition;
    }

    public void Hit(float damage) {
        // Reduce HP
        currentHp -= damage;

        // Summon visual feedback (damage numbers)
        SummonDamageEffect(damage);

        // HP is clamped only when the prop survives. Reaching 0 removes the prop instead of
        // recording 0 HP.
        if (currentHp <= 0) {
            Destroy();
        }
        else {

            // Ensure HP stays within 0-maxHp range
            currentHp = Mathf.Clamp(currentHp, 0, maxHp);

            // Update the map representation with the new HP
            (int x, int y) = Utilities.WorldPosToGrid(transform.position);
            // Records the reduced HP so a saved or shared world restores the damage.
            WorldManager.UpdatePropModification(x, y, currentProp);

            // Stop the shake that is still running
            if (shakeCoroutine != null) {
                // Only one shake may run; two would fight over localPosition.
                StopCoroutine(shakeCoroutine);
            }

            // Start the shake effect
            shakeCoroutine = StartCoroutine(ShakeObject());
        }
    }

    void Destroy() {

        // Rewards may be unset on the asset; null content entries are skipped.
        if(currentProp.rewards != null) {
            foreach (Reward reward in currentProp.rewards) {
                Content content = reward.GenerateReward();

                if (content == null)
                    continue;

                InventoryManager.Instance.AddContent(content);
            }
        }

        // Null hides this cell's object and records the prop as removed.
        WorldManager.SetPropSettings(transform.position, null);
    }

    void SummonDamageEffect(float damage) {
        // Generate a random position around the object within a certain radius
        Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * 0.5f; // Adjust the multiplier for the spread radius
        randomOffset.z = 0f; // Ensure no depth displacement for 2D
        GameObject damageEffect = Instantiate(damageEffectPrefab);

        // Set the damage text
        damageEffect.GetComponentInChildren<TMP_Text>().text = $"-{damage}";

        // Position the damage effect around the object with a random spread
        damageEffect.GetComponent<RectTransform>().position = transform.position + randomOffset;
    }

    /// <summary>
    /// hp restores a saved value; without it the prop starts at full HP. Null settings only clear
    /// currentProp and leave sprites and HP as they were.
    /// </summary>
    public void SetProp(PropSettings propSettings, float? hp = null) {
        currentProp = propSettings;

        if (!propSettings)
            return;

        var propVariation = propSettings ? propSettings.GetPropVariation(transform.position) : null;

        propGfx.sprite = propVariation?.principalSprite;
        propShadow.sprite = propVariation?.shadowSprite;

        currentHp = hp ?? propSettings.hp;
        maxHp = propSettings.hp;
    }

    /// <summary>
    /// Offset shrinks linearly, for example 0.05 units at 0.1 s of 0.2 s. At most one new offset is
    /// applied per frame.
    /// </summary>
    IEnumerator ShakeObject() {
        float elapsedTime = 0f;
        float nextShakeTime = 0f;

        while (elapsedTime < shakeDuration) {
            if (elapsedTime >= nextShakeTime) {
                float shakeAmount = shakeIntensity * ((shakeDuration - elapsedTime) / shakeDuration); // Fade out the shake over time
                Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * shakeAmount;
                randomOffset.z = 0f; // Ensure no depth displacement for 2D
                transform.localPosition = originalPosition + randomOffset; // Apply the offset

                nextShakeTime += (1f / shakeFrequency); // Schedule the next shake
            }

            elapsedTime += Time.deltaTime;

            yield return null; // Wait for the next frame
        }

        // Reset to the original local position
        transform.localPosition = originalPosition;
    }
}
