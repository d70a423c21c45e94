/*
 * Declares a reset method that returns a bool and a settable ObjectPoolIndex.
 */
using UnityEngine;

namespace LorbeRen {
    public interface IReusable {
        bool ResetComponent();
        int ObjectPoolIndex { get; set; }
    }
}
