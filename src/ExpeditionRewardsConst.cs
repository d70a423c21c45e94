/*
 * Maps a reward probability percentage to the name key of the band it falls in. The static
 * constructor builds the band list once. GetRewardProbabilityTypeKeyByValue scans the list in
 * order and returns the first band whose inclusive range holds the value.
 */
using System.Collections.Generic;
using LorbeRen;
using Assets.Scripts.Logic;
using Assets.Scripts.Shared;

public static class ExpeditionRewardsConst
{
    #region private static class members
    
    private static List<ExpeditionRewardProbability> _rewardProbabilities;
    
    #endregion
    
    #region constructor
    
    static ExpeditionRewardsConst()
    {
        _rewardProbabilities = new List<ExpeditionRewardProbability>();
        // The five ranges do not overlap, so scan order does not change the result.
        _rewardProbabilities.Add(new ExpeditionRewardProbability(RewardProbabilityTypeEnum.Never, "PopupFactory_CardProbabilityType_Never", 0.0f, 0.0f));
        _rewardProbabilities.Add(new ExpeditionRewardProbability(RewardProbabilityTypeEnum.Frequent, "PopupFactory_CardProbabilityType_Frequent", 50.0f, 100.0f));
        _rewardProbabilities.Add(new ExpeditionRewardProbability(RewardProbabilityTypeEnum.Occasional, "PopupFactory_CardProbabilityType_Occasional", 9.9f, 49.9f));
        _rewardProbabilities.Add(new ExpeditionRewardProbability(RewardProbabilityTypeEnum.Rare, "PopupFactory_CardProbabilityType_Rare", 2.1f, 9.8f));
        _rewardProbabilities.Add(new ExpeditionRewardProbability(RewardProbabilityTypeEnum.UltraRare, "PopupFactory_CardProbabilityType_UltraRare", 0.1f, 2.0f));
    }
    #endregion
    
    #region public static methods
    /// <summary>
    /// The bands are exactly 0, 0.1-2.0, 2.1-9.8, 9.9-49.9 and 50-100, so 5.0 returns the Rare key.
    /// Values between bands (such as 0.05 or 49.95), negative values and values above 100 log an
    /// error and return an empty string.
    /// </summary>
    public static string GetRewardProbabilityTypeKeyByValue(float probabilityValue)
    {
        for (int i = 0; i < _rewardProbabilities.Count; ++i)
        {
            if (probabilityValue >= _rewardProbabilities[i].MinProbability 
                && probabilityValue <= _rewardProbabilities[i].MaxProbability)
            {
                return _rewardProbabilities[i].ProbabilityNameKey;
            }
        }

        UnityEngine.Debug.LogError("Can not find probability type key. Unknown probability value: " + probabilityValue);
        return string.Empty;
    }
    #endregion
    
    #region Inner private class
    /// <summary>
    /// One band: its enum type, its name key and its inclusive minimum and maximum percentages.
    /// </summary>
    private class ExpeditionRewardProbability
    {
        public RewardProbabilityTypeEnum ProbabilityType;
        public string ProbabilityNameKey;
        public float MinProbability;
        public float MaxProbability;

        public ExpeditionRewardProbability(RewardProbabilityTypeEnum probabilityType, 
                                           string probabilityNameKey, 
                                           float minProbability, 
                                           float maxProbability)
        {
            ProbabilityType = probabilityType;
            ProbabilityNameKey = probabilityNameKey;
            MinProbability = minProbability;
            MaxProbability = maxProbability;
        }
    }
    #endregion
}
