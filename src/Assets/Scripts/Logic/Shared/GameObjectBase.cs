/*
 * Ties a Unity GameObject to its logic object, and the constructor passes itself to that object
 * through SetGameObjectBase. Setup must run before Animator is used, because Setup fetches the
 * AtlasAnimator component and initializes it.
 */
using LorbeRen;
using UnityEngine;

namespace Assets.Scripts.Logic.Shared
{
    public class GameObjectBase
    {
        public GameObject GraphicalObject;
        public LogicGameObject LogicalObject;
        public AtlasAnimator Animator;

        public GameObjectBase(GameObject graphical, LogicGameObject logical)
        {
            GraphicalObject = graphical;
            LogicalObject = logical;
            LogicalObject.SetGameObjectBase(this);
        }

        public LogicCharacter GetLogicCharacter()
        {
            // A direct cast: it throws InvalidCastException when the logic object is some other
            // type, and the same holds for GetLogicSpell.
            return (LogicCharacter)LogicalObject;
        }

        public LogicSpell GetLogicSpell()
        {
            return (LogicSpell)LogicalObject;
        }

        public void Setup()
        {
            Animator = GraphicalObject.GetComponent<AtlasAnimator>();
            Animator.Initialize(OwnerTypes.GameObject);
        }
    }
}
