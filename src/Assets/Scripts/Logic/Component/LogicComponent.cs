/*
 * Base for per-object components. Each carries an integer kind and a weak link to its parent
 * object, and subclasses supply Tick and Activate. Because the parent is held weakly, GetParent
 * returns null once the parent has been collected.
 */
using System;

namespace Assets.Scripts.Logic.Component
{
    public abstract class LogicComponent
    {
        private readonly int _kind;
        private WeakReference _parent;

        public abstract void Tick();
        public abstract void Activate();

        public LogicComponent(int kind, LogicGameObject parent)
        {
            _kind = kind;
            SetParent(parent);
        }

        public int GetKind()
        {
            return _kind;
        }

        private void SetParent(LogicGameObject parent)
        {
            _parent = new WeakReference(parent);
        }

        public LogicGameObject GetParent()
        {
            return (LogicGameObject) _parent.Target;
        }
    }
}
