using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using TMPro;
using LorbeRen;

using Assets.Scripts.BattleSystem;
using Assets.Scripts.Utility;
using UnityEngine.UI;

/// <summary>
/// This class manages visualition of profile results in both battle results related UI components,
/// single profile result box (both "original profile" and alternative), and also average result box
/// 
/// </summary>
public class BattleReplayResultsBox : MonoBehaviour
{
    #region Components & Properties
    /// <summary>
    /// Decides which of the three field groups below this box fills.
    /// </summary>
    public BoxTypes BoxType;

    [Header("Group Heading")] 
    public TextMeshProUGUI GroupHeading_Name;

    [Header("Saved Replayed Line")]
    public TextMeshProUGUI SavedReplayedLine_Name;
    public TextMeshProUGUI SavedReplayedLine_SavedValue;
    public TextMeshProUGUI SavedReplayedLine_ReplayedValue;

    /// <summary>
    /// Enabled to flag a line whose replayed value is in error.
    /// </summary>
    [Tooltip("Background image that will be turned on in case of error value")]
    public Image SavedReplayedLine_Background;

    [Header("Benchmark Line")]
    public TextMeshProUGUI BenchmarkLine_Name;
    public TextMeshProUGUI BenchmarkLine_Value;
    #endregion


    /// <summary>
    /// The types of the boxes and what is going to be displaied in there
    /// </summary>
    public enum BoxTypes
    {
        /// <summary>
        /// Header row; only GroupHeading_Name is used.
        /// </summary>
        GroupHeading,

        /// <summary>
        /// The lines present all the data related to any given profile result (we record 4 in the pverwriting experiment: 
        /// average, min, max and variance from the average)
        /// The actual value which we compare to other lines is displayied before the comparison value - just
        /// in case this is the case (for thea variance we need to multiple across all the values etc. or we could have everything live
        /// as we are all the time recalcuting) as well as special formating (ie. due to confliting behaviour between 
        /// the variance and other 3 - for example need all to be above 80% in order for 
        /// the rest to color them as green etc. etc.)
        /// each of the above described result line will be linked next to it into the comapasion box.
        ///   
        ///   We also show error states into the right image in here
        /// </summary>
        SavedReplayedLine,

        /// <summary>
        /// The Benchmark line showing whether this profile value is still above the set threshold.
        /// </summary>
        BenchmarkLine
    }


}
