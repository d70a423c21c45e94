/*
 * Declares an empty class with no fields or methods.
 */
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic
{
    public class LightingDamage
    {
    }
}
