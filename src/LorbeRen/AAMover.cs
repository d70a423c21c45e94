/*
 * Moves a game object's AtlasAnimator along a MoveParams trajectory sampled from game time, and
 * can switch to a move animation at the start and a target animation at the end. The static
 * helpers get or add the component and force a linear trajectory. MoveTo starts from the
 * animator's current logical position and hands off to MoveFromTo, which sets up the trajectory
 * and enables the component. The component stays disabled while idle: Awake and OnEnable switch it
 * off unless a move is active, and FixedUpdate switches it off once the end is reached, which also
 * clears isMoving through OnDisable.
 */
using UnityEngine;

namespace LorbeRen
{
    [DisallowMultipleComponent]
    public class AAMover : AABase
    {
        public bool isMoving { get; private set; }

        [Range(0.1f, 40f)]
        public float Speed = 5f;
        public MoveParams Trajectory = new MoveParams();

        Vector3 _startPosition;
        Vector3 _endPosition;

        string _targetAnimName;


        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Reuses the AAMover already on go or adds one; the class allows only one per object.
        /// </summary>
        public static bool MoveLinearTo(out AAMover aaMover, GameObject go, Vector3 position, float speed = Const.UninitializedFloat,
                                        string moveAnimName = null, string targetAnimName= null,
                                        AtlasAnimator animator = null)
        {
            aaMover = go.GetComponent<AAMover>();
            if (!aaMover)
            {
                aaMover = go.AddComponent<AAMover>();
            }
            aaMover.Trajectory.Trajectory = TrajectoryTypes.LINEAR;
            return aaMover.MoveTo(position, speed, moveAnimName, targetAnimName, animator);
        }

        public static bool MoveLinearFromTo(out AAMover mover, GameObject go, Vector3 fromPosition, Vector3 toPosition, float speed = Const.UninitializedFloat,
                                            string moveAnimName = null, string targetAnimName = null,
                                            AtlasAnimator animator = null)
        {
            mover = go.GetComponent<AAMover>();
            if (!mover)
            {
                mover = go.AddComponent<AAMover>();
            }
            mover.Trajectory.Trajectory = TrajectoryTypes.LINEAR;
            return mover.MoveFromTo(fromPosition, toPosition, speed, moveAnimName, targetAnimName, animator);
        }

        public bool MoveTo(Vector3 position, float speed = Const.UninitializedFloat, 
                                  string moveAnimName = null, string targetAnimName = null, 
                                  AtlasAnimator animator = null)
        {
            if (!CheckOrGetAnimator(animator))
                return false;

            // The start point is the animator's current logicalPosition.
            return MoveFromTo(Animator.logicalPosition, position, speed, moveAnimName, targetAnimName, animator);
        }

        public bool MoveFromTo(Vector3 fromPosition, Vector3 toPosition, float speed = Const.UninitializedFloat,
                               string moveAnimName = null, string targetAnimName = null,
                               AtlasAnimator animator = null, bool treatSpeedAsTime = false)
        {
            if (!CheckOrGetAnimator(animator))
                return false;

            // LookAt receives only the X and Y of the target.
            Animator.LookAt((Vector2)toPosition);                    // should be done prior to setting animName, to properly interpret *direction* macros

            _startPosition = fromPosition;
            _endPosition = toPosition;

            // Const.UninitializedFloat marks an omitted speed, and the Speed field is used
            // instead; with treatSpeedAsTime the value is converted by AATime.ToInt into a move
            // duration rather than used as a speed.
            if (speed == Const.UninitializedFloat) speed = Speed;
            if (treatSpeedAsTime)
            {
                Trajectory.InitializeWithMoveDuration(_startPosition, _endPosition, AATime.intGameTime, AATime.ToInt(speed));
            }
            else
            {
                Trajectory.InitializeWithMoveSpeed(_startPosition, _endPosition, AATime.intGameTime, speed);
            }
            _targetAnimName = targetAnimName;
            if (!string.IsNullOrEmpty(moveAnimName))
            {
                // The move animation is not restarted when it is already the one playing.
                if (Animator.playingState == null || Animator.playingState.Name != moveAnimName)
                    Animator.Play(moveAnimName);
            }

            if (!Trajectory.isEndReached)
            {
                // isMoving is set before enabled so OnEnable does not switch the component
                // straight back off; FixedUpdate then runs once at once, so the position updates
                // within this call.
                isMoving = true;
                enabled = true;
                FixedUpdate();
            }
            else
            {
                // A trajectory that is already at its end snaps the animator to the end point and
                // plays the target animation without enabling the component.
                isMoving = false;
                enabled = false;
                Animator.logicalPosition = _endPosition;
                if (!string.IsNullOrEmpty(_targetAnimName))
                    Animator.Play(_targetAnimName);
            }
            return true;
        }
        #endregion

        bool CheckOrGetAnimator(AtlasAnimator animator)
        {
            // A passed animator takes priority and replaces any earlier one; otherwise the
            // AtlasAnimator on this object is used, and when there is none the component is
            // disabled and the move is refused.
            Animator = animator;
            if (!Animator)
            {
                Animator = GetComponent<AtlasAnimator>();
                if (!Animator)
                {
                    enabled = false;
                    return false;
                }
            }
            return true;
        }

        #region MONO

        void OnEnable()
        {
            // if we just "moved to", don't disable it automatically
            if (!isMoving) enabled = false;
        }
        void OnDisable()
        {
            isMoving = false;
        }
        void Awake()
        {
            // automatically disable component until needed
            enabled = false;
        }

        void FixedUpdate()
        {
            // While the global pause is set, the position is not updated.
            if (AASettings.globalPause) return;
            // Position is sampled from the trajectory at the current game time rather than added
            // up step by step.
            Animator.logicalPosition = Trajectory.GetPosition(AATime.intGameTime);
            if (Trajectory.isEndReached)
            {
                enabled = false;
                if (_targetAnimName != null)
                    Animator.Play(_targetAnimName);
            }
        }
        #endregion
    }
}
