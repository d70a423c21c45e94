/*
 * Moves an object from a start to an end logical position over an integer time window. It can add
 * a vertical arc on the z axis. Each of the three initializers sets the endpoints, the time window
 * and isEndReached, then calls Init. Init scales the arc height to the xy distance and can fall
 * back to a straight line. GetPosition turns the current time into a fraction, interpolates
 * linearly, and adds height according to the chosen trajectory. At or after EndTime it returns
 * exactly EndPosition.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class MoveParams
    {
        [Tooltip("Тип траектории движения объекта.")]
        public TrajectoryTypes Trajectory = TrajectoryTypes.LINEAR;
        /// <summary>
        /// This becomes LINEAR when the computed arc height would be negative.
        /// </summary>
        private TrajectoryTypes _actualTrajectory; // актуальная траектория движения с учетом _actualMaxAltitude
        /// <summary>
        /// The peak of the arc, measured above the average z of the two endpoints.
        /// </summary>
        private float _trajectoryHeight;   // актуальная высота подъема объекта над траекторией в случае траектории HALF_SINE и PARABOLIC

        [Tooltip("Если цель ближе, чем указанное расстояние в клетках, то объект поднимается на высоту MinAltitude.")]
        public float MinDistance;

        [Tooltip("Если цель находится в радиусе MinDistance, то объект поднимается на заданную высоту.")]
        public float MinAltitude;

        [Tooltip("Максимальная высота подъема объекта, когда он движется через всё поле по диагонали.")]
        public float MaxAltitude;

        private float _actualMaxAltitude;

        [Tooltip("Траектория движения в виде кривой. Задается в интервале (0,0) - (1,1)")]
        public AnimationCurve Curve;

        // следующие параметры доступны только для чтения
        [HideInInspector]
        public Vector3 StartPosition;
        [HideInInspector]
        public Vector3 EndPosition;
        private float _distance; // фактическое логическое расстояние между стартом и финишем

        // эти два параметра обязательно должны быть инициализированы !
        [HideInInspector]
        public int StartTime;  // время старта
        [HideInInspector]
        public int EndTime;    // запланированное время финиша

        /// <summary>
        /// Set only by InitializeWithMoveSpeedAndFakeDistance, where it replaces the real distance
        /// when computing EndTime.
        /// </summary>
        private float _fakeDistance; // ложное расстояние между стартом и финишем; если равно 0, то isEndReached==true !

        public bool isEndReached { get; private set; } // true, если текущая позиция равна конечной позиции


        public void InitializeWithMoveDuration(
            Vector3 startLogicalPosition, Vector3 endLogicalPosition, int currentTime, int moveDuration)
        {
            StartPosition = startLogicalPosition;
            EndPosition = endLogicalPosition;
            // Vector2.Distance takes the Vector3 arguments as Vector2, so z is ignored and only
            // the xy distance counts.
            _distance = Vector2.Distance(StartPosition, EndPosition);

            StartTime = currentTime;
            EndTime = StartTime + moveDuration;
            // A duration of zero or less marks the move as finished at once.
            isEndReached = moveDuration <= 0;

            Init();
        }

        public void InitializeWithMoveSpeed(
            Vector3 startLogicalPosition, Vector3 endLogicalPosition, int currentTime, float moveSpeed)
        {
            StartPosition = startLogicalPosition;
            EndPosition = endLogicalPosition;
            _distance = Vector2.Distance(StartPosition, EndPosition);

            StartTime = currentTime;
            // For example, a distance of 6 at speed 2 gives 3 time units, converted to the integer
            // clock by AATime.ToInt.
            EndTime = StartTime + AATime.ToInt(_distance / moveSpeed);
            isEndReached = _distance == 0.0f;

            Init();
        }

        public void InitializeWithMoveSpeedAndFakeDistance(
            Vector3 startLogicalPosition, Vector3 endLogicalPosition, int currentTime, float moveSpeed, float fakeDistance)
        {
            StartPosition = startLogicalPosition;
            EndPosition = endLogicalPosition;
            _distance = Vector2.Distance(StartPosition, EndPosition);

            if (fakeDistance < 0) fakeDistance = 0.0f;
            _fakeDistance = fakeDistance;
            StartTime = currentTime;
            // The duration comes from the fake distance and not the real one. A real distance of
            // 10 with a fake distance of 4 at speed 2 gives ToInt(2).
            EndTime = StartTime + AATime.ToInt(fakeDistance / moveSpeed);
            // The move counts as finished when either the real or the fake distance is zero.
            isEndReached = (_distance == 0.0f || fakeDistance == 0.0f);

            Init();
        }

        private void Init()
        {
            _actualTrajectory = Trajectory;

            if (_actualTrajectory != TrajectoryTypes.LINEAR)
            {
                // The altitude grows linearly with distance and is capped at MaxAltitude. With
                // MaxAltitude 8, a distance of 18.35756 gives 4, and any distance of at least
                // 36.71512 gives 8.
                _actualMaxAltitude = MaxAltitude * _distance / 36.71512f;
                if (_actualMaxAltitude > MaxAltitude) _actualMaxAltitude = MaxAltitude;
                // Below MinDistance, MinAltitude replaces the scaled value outright, even when it
                // is larger.
                if (_distance < MinDistance) _actualMaxAltitude = MinAltitude;
                float middleHeight = (StartPosition.z + EndPosition.z) / 2.0f;
                // For example, altitude 4 with endpoint z values 1 and 3 gives a middle of 2 and a
                // height of 2. If the average z is above the altitude, the arc is dropped.
                _trajectoryHeight = _actualMaxAltitude - middleHeight;
                if (_trajectoryHeight < 0) _actualTrajectory = TrajectoryTypes.LINEAR;
            }
        }

        public Vector3 GetPosition(int currentLocalTime)
        {
            // When EndTime equals StartTime, any time at or after the start returns here, so the
            // fraction below never divides by zero.
            if (currentLocalTime >= EndTime)
            {
                isEndReached = true;
                return EndPosition;
            }

            float t = (float) (currentLocalTime - StartTime) / (float)(EndTime - StartTime);
            Vector3 res = Vector3.Lerp(StartPosition, EndPosition, t);
            float addHeight = 0;

            switch (_actualTrajectory)
            {
                case TrajectoryTypes.LINEAR:
                   break;

                case TrajectoryTypes.HALF_SINE:
                    // The offset is zero at both ends and reaches the full height at t = 0.5,
                    // because sin(π/2) = 1.
                    addHeight = _trajectoryHeight*Mathf.Sin(t*Mathf.PI);    // полный синус был бы: t*2*Mathf.PI
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.PARABOLIC:
                    // For example, t = 0.25 maps to -0.5, which gives 0.75 of the height. The peak
                    // is at the middle.
                    t = 2*(t - 0.5f);           // изменить интервал t с (0,1) на (-1,1)
                    addHeight = _trajectoryHeight*(1 - t*t);
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.CURVE:
                    // The curve is sampled at the raw time fraction and scaled by the arc height.
                    addHeight = _trajectoryHeight * Curve.Evaluate(t);
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.ParabolicSharpUp:
                    t = (1 - t);  // перевернули, нулевая точка график теперь справа внизу!
                    // This is 1 − (1 − t)²: zero at the start and full height at the end, rising
                    // fast early. At t = 0.5 it gives 0.75.
                    addHeight = _trajectoryHeight * (1 - t * t);
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.ParabolicSharpDown:
                    t = (1 - t);  // перевернули, нулевая точка графика теперь справа внизу!
                    // This is (1 − t)²: full height at the start and zero at the end, dropping
                    // fast early. At t = 0.5 it gives 0.25.
                    addHeight = _trajectoryHeight * (t * t);
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.ParabolicSlowUp:
                    // This is t²: zero at the start and full height at the end, rising slowly at
                    // first. At t = 0.5 it gives 0.25.
                    addHeight = _trajectoryHeight * (t * t);
                    res.z += addHeight;
                    break;

                case TrajectoryTypes.ParabolicSlowDown:
                    // This is 1 − t²: full height at the start and zero at the end, falling slowly
                    // at first. At t = 0.5 it gives 0.75.
                    addHeight = _trajectoryHeight * (1 - t * t);
                    res.z += addHeight;
                    break;
            }

            return res;
        }
    } // end of MoveParams class
}
