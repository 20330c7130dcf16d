/*
 * Rolls a random amount of one item from a table of percentage bands and returns it as Content, or
 * null for no drop.
 */
using UnityEngine;

[System.Serializable]
public class Reward
{
    public Item item;
    public RewardProbability[] rewardProbabilities;

    /// <summary>
    /// The roll is compared with running totals, and the first entry whose total reaches it wins.
    /// With bands of 50, 30 and 20 and a roll of 62.4, 50 is passed and 80 stops it, picking the
    /// second entry. An amount of 0 means no drop; percentages summing below the roll log an error
    /// and return null.
    /// </summary>
    public Content GenerateReward()
    {
        float random = Random.Range(0f, 100f);
        float cumulated = 0f;
        
        foreach (RewardProbability rewardProbability in rewardProbabilities)
        {
            cumulated += rewardProbability.dropPercentage;

            if (random > cumulated)
                continue;
            else
                return (rewardProbability.amount > 0) ? new Content { amount = rewardProbability.amount, item = this.item } : null;
        }

        Debug.LogError("Erreur lors de la génération d'une récompense");
        return null;
    }

    [System.Serializable]
    public class RewardProbability
    {
        public int amount;
        public float dropPercentage;
    }
}
