/*
 * Holds the target of an attack: either a fixed logical position with a radius, or a live
 * IPositionable whose impact point is re-read on each update. A tracked object is stored with its
 * liveID at the moment it was set. Once the reference becomes null or that liveID changes, the
 * target turns into a static one at the last known position. Objects whose liveID is 0 are never
 * tracked and are stored as static positions at once.
 */
using UnityEngine;

namespace LorbeRen {

    /// <summary>Пространственные данные атакуемого юнита: маркер специфичного юнита или маркер статичного пространства.</summary>
    public class AttackTargetData: ILoggable {

        private enum AttackTargetType: byte { none, StaticPosition, IPositionable }

        public AttackTargetData() {
            // default params
            ResetTarget();
        }

        public float   logicalRadius { get; private set; }
        public bool    isStaticTarget {
            // Also true when no target is set, because only the tracked-object state counts as
            // non-static.
            get { return _targetType != AttackTargetType.IPositionable; }
        }
        public bool    isTargetSet {
            get { return _targetType != AttackTargetType.none; }
        }

        // base.log impl

        string ILoggable.logObjectName {
            get { return this.GetType().Name; }
        }

        bool ILoggable.logEnableVerbose {
            get { return false; }
        }
        
        #region    public

        public bool CopyTargetData(AttackTargetData source) {
            // A null or empty source clears this target and still reports success.
            if (source == null || source._targetType == AttackTargetType.none) {
                ResetTarget();
                return true;
            }
            switch (source._targetType) {
                case AttackTargetType.StaticPosition: {
                    return SetTarget(source._lastKnownPosition, source.logicalRadius);
                }
                case AttackTargetType.IPositionable: {
                    // When the source's object now carries a different liveID, it has become
                    // something else, so only its last known point is copied, not the new
                    // occupant. A source holding a null object falls through to SetTarget(null),
                    // which resets this target and returns false.
                    if (source._positionableObject != null && source._positionableObject.liveID != source._initialLiveIDOfPositionableObject) {
                        return SetTarget(source._lastKnownPosition, source.logicalRadius);
                    }
                    return SetTarget(source._positionableObject);
                }
                default: {
                    ResetTarget();
                    return false;
                }
            }
        }

        public void ResetTarget() {
            _targetType = AttackTargetType.none;
            logicalRadius = 0;
            _lastKnownPosition = Vector3.zero;
        }

        public bool SetTarget(Vector3 logicalPosition, float logicalRadius = 0) {
            _targetType = AttackTargetType.StaticPosition;
            _lastKnownPosition = logicalPosition;
            this.logicalRadius = logicalRadius;
            return true;
        }

        public bool SetTarget(IPositionable obj) {

            if (obj == null) {
                ResetTarget();
                return false;
            }

            Vector3 impactPointLogicalPosition = AATools.GetObjectImpactPointPosition(obj);

            // A liveID of 0 cannot be used to detect replacement, so such objects are stored as a
            // fixed point at their current impact point.
            if (obj.liveID == 0) {
                SetTarget(impactPointLogicalPosition, obj.logicalRadius);
                return true;
            }

            _targetType = AttackTargetType.IPositionable;
            _positionableObject = obj;
            _lastKnownPosition = impactPointLogicalPosition;
            logicalRadius = obj.logicalRadius;
            // This ID is the identity check that UpdateLastKnownPosition and CopyTargetData
            // compare against.
            _initialLiveIDOfPositionableObject = obj.liveID;

            return true;
        }

        public void UpdateLastKnownPosition() {
            if (_targetType == AttackTargetType.IPositionable) {
                if (_positionableObject != null) {
                    // The radius is refreshed whenever the reference is non-null, before the
                    // liveID check, so a fallback to a static target keeps the latest radius read.
                    logicalRadius = _positionableObject.logicalRadius;
                }
                if (_positionableObject == null || _positionableObject.liveID != _initialLiveIDOfPositionableObject) {
                    // Downgrades the target to StaticPosition, so later updates stop reading the
                    // object.
                    SetTarget(_lastKnownPosition, logicalRadius);
                } else {
                    _lastKnownPosition = AATools.GetObjectImpactPointPosition(_positionableObject);
                }
            }
        }

        public Vector3 UpdateTargetAndGetPosition() {
            // Without a target the result is Vector3.zero. Callers should check isTargetSet to
            // tell that apart from a real origin target.
            if (_targetType == AttackTargetType.none) {
                return Vector3.zero;
            }
            UpdateLastKnownPosition();
            return _lastKnownPosition;
        }

        #endregion //public

        #region private
        
        private AttackTargetType _targetType;
        private Vector3          _lastKnownPosition;
        private IPositionable    _positionableObject;
        private uint             _initialLiveIDOfPositionableObject;

        #endregion //private
    }
}
