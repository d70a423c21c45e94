using System;
using System.Diagnostics;
using UnityEngine;

namespace LorbeRen
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class AATransform : AABase, ISpawnPointInfoProvider
    {
        [Tooltip("Длительность анимации в секундах.")]
        [Range(.01f, 20f)]
        public float PlayTime = 1f;

        [HideInInspector]
        public float Angle = 0f;

        [Tooltip("Количество направлений (углов поворота)")]
        [Range(1, 72)]
        public int NumDir;

        [Header("Пути перемещения")]
        [Tooltip("Использовать кривую для определения позиции.")]
        public bool UsePathCurve = false;

        [Tooltip("Горизонталь - время в секундах. Вертикаль - нормализованная позиция (0=начальная точка .. 1=конечная)." +
                 "Линейное перемещение соответствует прямой линии из точки (0,0) в точку (1,1)")]
        public AnimationCurve PathCurve;

        [Header("Высота подъёма")]
        [Tooltip("Высота геймобжекта относительно родителя в логических клетках.")]
        [Range(-5f, 10f)]
        public float Altitude = 0f;

        [Tooltip("Использовать кривую для изменения высоты.")]
        public bool UseAltitudeCurve = false;

        [Tooltip("Горизонталь - время в секундах. Вертикаль - нормализованная высота (0..1)." +
                 "Равномерный подъём соответствует прямой линии из точки (0,0) в точку (1,1)")]
        public AnimationCurve AltitudeCurve;

        [NonSerialized]
        public AABase ParentAATransform = null;

        [Header("Служебные данные")]
        [Tooltip("Точки путей перемещения и спавна для каждого из направлений. Размер массива должен соответствовать NumDir.")]
        public Positions[] Points;

        [ReadOnly]
        public int PathCount = 0;

        [ReadOnly]
        public int SpawnCount = 0;

        [Tooltip("Исходная позиция и масштаб гейм-обжекта.")]
        public TransformData MainTransformData;

        [Tooltip("Смещение точек спавна по высоте в логических клетках относительно логической высоты, на которой находится пивот текущего гейможекта. Устанавливается в AASpawn.")]
        [ReadOnly]
        public float SpawnAltitudeOffset;

        public int firstPathIdx   { get { return 0; } }
        public int lastPathIdx    { get { return PathCount - 1; } }
        public int firstSpawnIdx  { get { return PathCount; } }
        public int lastSpawnIdx   { get { return SpawnCount == 0 ? -1 : PathCount + SpawnCount - 1; } }
        public int pointCount     { get { return PathCount + SpawnCount; } }

        [Tooltip("Скрыть стандартный компонент Transform")]
        public bool HideUnityTransform = true;

        public int direction {
            get {
#if UNITY_EDITOR
                Update_anglePerDirectionElement();
#endif
                if (_currentAngle != Angle)
                {
                    _currentAngle = Angle;
                    _currentDirIdx = AAMathf.Angle2Direction(_currentAngle, NumDir);
                }
                return _currentDirIdx;
            }

            set {
                _currentDirIdx = AAMathf.WrapTo(NumDir, value);
                Angle = _currentAngle = _currentDirIdx * 360f / NumDir;
            }
        }

        #region private fields

        private float _currentAngle = 0;

        [Tooltip("Текущий номер направления в зависимости от угла ориентации.")]
        [ReadOnly]
        [SerializeField]
        private int _currentDirIdx;

        #region trash bin

        // Локальная позиция тени
        private AAShadow          _aash;
        private Transform         _shadowTrans;
        private SpriteRenderer    _shadowRend;
        private Vector3[]         _shadowOffsets;
        private static Vector3    _tmpPosition;

        // Кеширование позиций для точек спавна

        private SpawnPointInfo   [] _spawnPointInfoCache;
        private uint             [] _spawnPointCacheLastUpdate;
        private SpawnPointInfo _spawnAtTransformCache = new SpawnPointInfo();
        private uint _spawnAtTransformLastUpdate = UInt32.MaxValue;

        // Локальная позиция
        private static Vector3 _localPosition;
        #endregion
        #endregion

        #region Инициализация

        [Conditional("UNITY_EDITOR")]
        private void Update_anglePerDirectionElement()
        {
        }

        #endregion

        #region Инициализация кеша для предвычисления позиций точек спавна

        private void CreateSpawnPointInfoCache()
        {
            _spawnPointInfoCache = new SpawnPointInfo[SpawnCount];
            _spawnPointCacheLastUpdate = new uint[SpawnCount];
            
            for (int i = 0; i < SpawnCount; i++) {
                _spawnPointInfoCache[i] = new SpawnPointInfo();
                _spawnPointCacheLastUpdate[i] = UInt32.MaxValue;
            }

            _spawnAtTransformCache = new SpawnPointInfo();
            _spawnAtTransformLastUpdate = UInt32.MaxValue;
        }
        #endregion

        #region вычисление позиции точки спавна в мировом и логическом пространстве

        public Vector3 GetSpawnPointWorldPosition(int idx)
        {
            if (idx < 0 || SpawnCount == 0 || idx >= SpawnCount)
                return transform.position; 

            Vector3 mainPos = MainTransformData.position;
            Vector3 pt = Points[direction].positions[firstSpawnIdx + idx];

            pt.x = pt.x / MainTransformData.scale.x;
            pt.y = pt.y / MainTransformData.scale.y;

            Vector3 childPos = transform.localPosition;
            childPos.x = childPos.x / transform.localScale.x;
            childPos.y = childPos.y / transform.localScale.y;

            return transform.TransformPoint(pt) + mainPos;
        }

        public Vector3 GetSpawnPointLogicalPosition(int pointID)
        {
            return GetSpawnPointInfo(pointID).logicalPosition + Animator.spawnPointOffset;
        }

        private SpawnPointInfo GetSpawnPointInfo(int pointID)
        {
            uint fixedUpdateNumber = AATime.fixedUpdateNumber;
            if (pointID < 0 || SpawnCount == 0 || pointID >= SpawnCount) {

                if (_spawnAtTransformLastUpdate != fixedUpdateNumber) {
                    _spawnAtTransformLastUpdate = fixedUpdateNumber;
                    _spawnAtTransformCache.worldPosition = transform.position;
                    _spawnAtTransformCache.logicalPosition = Animator.logicalPosition;
                    _spawnAtTransformCache.logicalPosition.z = ActualAltitude / AAMap.CellSizeA + SpawnAltitudeOffset;
                }

                return _spawnAtTransformCache;
            }

            if (_spawnPointCacheLastUpdate[pointID] != fixedUpdateNumber) {
                _spawnPointCacheLastUpdate[pointID] = fixedUpdateNumber;

                Vector3 wPos = GetSpawnPointWorldPosition(pointID);
                _spawnPointInfoCache[pointID].worldPosition = wPos;

                // позиция точки спавна в локальных координатах
                Vector3 lPos = AASettings.invertXY 
                    ? transform.position - wPos
                    : wPos - transform.position;

                lPos.y += AAMap.CellSizeA * (AASettings.invertXY ? SpawnAltitudeOffset : -SpawnAltitudeOffset);

                // перевод в логические координаты
                Vector3 cPos = lPos;
                cPos.Scale(AAMap.WorldToLogicalScale);

                // сдвиг в соответствии с текущим положением logicalPosition aтласной анимации
                // поскольку logicalPosition.z не используется в координатах самих объектов, сдвига происходить не будет.
                cPos.z = ActualAltitude / AAMap.CellSizeA + SpawnAltitudeOffset;
                cPos.x += Animator.logicalPosition.x;
                cPos.y += Animator.logicalPosition.y;

                _spawnPointInfoCache[pointID].logicalPosition = cPos;
            }

            return _spawnPointInfoCache[pointID];
        }
        #endregion

        #region Найти трансформ тени и кешировать смещения точек тени

        private void FindShadowTransform()
        {
            _shadowTrans   = null;
            _shadowRend    = null;
            _shadowOffsets = null;

            _aash = GetComponent<AAShadow>();
            if (!_aash)
                return;

            var type = _aash.ActualShadowType;
            if (type != ShadowTypes.SPRITE && type != ShadowTypes.SPOT)
                return;

            _shadowOffsets = _aash.GetShadowOffsets(NumDir);
            if (_shadowOffsets == null)
                return;

            _shadowTrans = _aash.ShadowTrans;
            _shadowRend = _aash.ShadowRend;

            _aash.IsAATransformControlsPosition = true;
        }

        #endregion

        #region Поиск родительского компонента атласной анимации, первого родительского аниматора или компонентов AATransform, который будет управлять цепочкой перемещений.

        private AABase GetParentAATransform()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                AATransform cmp = t.GetComponent<AATransform>();
                if (cmp)
                    return cmp;
                AtlasAnimator an = t.GetComponent<AtlasAnimator>();
                if (an)
                    return an;
            }
            return null;
        }
        #endregion

        public override bool Initialize(AtlasAnimator rootAnimator)
        {
            // sets: RootAnimator
            base.Initialize(rootAnimator);

            Duration = AATime.ToInt(PlayTime);

            if (!ResetComponent())
                return false;

            // sets: ParentAATransform

            ParentAATransform = GetParentAATransform();

            if (ParentAATransform == null)
                return RaiseError("Atlas Animator or parent AATransform not found.");


            // sets: _spawnPointInfoCache, _spawnPointCacheLastUpdate
            CreateSpawnPointInfoCache();

            // sets: _aash, _shadowTrans, _shadowRend, _shadowOffsets
            FindShadowTransform();

            return true;
        }

        public override bool ResetComponent()
        {
            // Сбрасываем на угол обзора, взятый на сцене, чтобы ориентировать компонент корректно относительно Атласа-Аниматора.
            _currentAngle = 0f; _currentDirIdx = 0;
            return base.ResetComponent();
        }

        public override bool Play()
        {
            if (!base.Play())
                return false;

            Time = LastTime = Animator.StartTimeForComponents;

            AnimationUpdate();

            return true;
        }

        internal override void AnimationUpdate()
        {
            Angle = Animator.angle;
            int idxDir = direction;

            float t = (float)(Time % Duration) / Duration;

            // Позиция: смещение относительно родителя, 
            // с учётом анимации изменения высоты

            // Если гейм-обжект не подвижен (PathCount == 0), значит 
            // позиции articleMainPosition достаточно.

            _localPosition = MainTransformData.position;

            // сразу ораничиваем масштаб, чтобы позиция соответствовала ограниченному масштабу
            transform.localScale = MainTransformData.scale;

            if (PathCount > 0) {

                if (PathCount == 1) { 
                    _localPosition += Points[idxDir].positions[firstPathIdx];
                } else {
                    float normalizedPosition = t;
                    if (UsePathCurve)
                        normalizedPosition = Mathf.Clamp01(PathCurve.Evaluate(t));

                    if (PathCount == 2) {
                        _localPosition += Vector3.Lerp(Points[idxDir].positions[firstPathIdx], Points[idxDir].positions[lastPathIdx], normalizedPosition);
                    }
                    else {
                        float scaled = normalizedPosition * lastPathIdx;
                        int intPart = (int)scaled;
                        if (intPart == lastPathIdx) {
                            _localPosition += Points[idxDir].positions[intPart];
                        }
                        else {
                            normalizedPosition = scaled - intPart;
                            _localPosition += Vector3.Lerp(Points[idxDir].positions[intPart], Points[idxDir].positions[intPart + 1], normalizedPosition);
                        }
                    }
                }
            }

            // Высота

            if (Altitude == 0f) {
                LocalAltitude = LocalAltitudeToX = 0;
            } else {
                LocalAltitude = Altitude * AAMap.CellSizeA;

                if (UseAltitudeCurve)
                    LocalAltitude *= Mathf.Clamp01(AltitudeCurve.Evaluate(t));

                _localPosition.y += LocalAltitude;

                LocalAltitudeToX = .6f * LocalAltitude;
            }

            ActualAltitude = LocalAltitude + ParentAATransform.ActualAltitude;
            LocalAltitude += ParentAATransform.LocalAltitude;

            if (_lastActualAltitude != ActualAltitude) {
                _lastActualAltitude = ActualAltitude;
                Animator.forceUpdatePaused = true;
            }

            if (LocalAltitude > 0f) {

                LocalAltitudeToX += ParentAATransform.LocalAltitudeToX;
                LocalAltitudeScale = ParentAATransform.LocalAltitudeScale;

                if (ParentAATransform == Animator) {

                    _localPosition.y += ParentAATransform.LocalAltitude;

                    if (Animator.UseAltitudeScaling) {
                        LocalAltitudeScale = 1f + LocalAltitude * AASettings.altitudeScaleFactor;
                        transform.localScale *= LocalAltitudeScale;
                    }
                }
                else if (LocalAltitudeScale != 1f) {

                    LocalOffsetForShadow = (_localPosition / LocalAltitudeScale - _localPosition);
                    LocalOffsetForShadow.x /= MainTransformData.scale.x;
                    LocalOffsetForShadow.y /= MainTransformData.scale.y;

                    LocalOffsetForShadow += ParentAATransform.LocalOffsetForShadow;
                }

                LocalAltitude         /= MainTransformData.scale.y;
                LocalAltitudeToX      /= MainTransformData.scale.x;

            }

            transform.localPosition = _localPosition;

            // Тень следует расположить на том же логическом уровне, что и текущий объект, но со смещением

            if (_shadowTrans != null)
            {
                _tmpPosition = _aash.ShadowTransformData.position + _shadowOffsets[idxDir];

                if (LocalAltitude > 0f)
                {
                    _tmpPosition -= new Vector3(LocalAltitudeToX, LocalAltitude, 0f);

                    if (Animator.UseShadowFading) {
                        Color clr = _aash.ActualColor;
                        float k = 1f - Mathf.Clamp01((ActualAltitude - Animator.fadeStartAltitude) / AASettings.shadowFadeLimit);
                        clr.a *= k * k; // fade by square of k
                        _shadowRend.color = clr;
                    }

                    if (LocalAltitudeScale != 1f) {
                        _tmpPosition /= LocalAltitudeScale;
                        _tmpPosition += LocalOffsetForShadow;
                        _shadowTrans.localScale = _aash.ShadowTransformData.scale / LocalAltitudeScale;
                    }

                }
                else
                {
                    _shadowTrans.localScale = _aash.ShadowTransformData.scale;

                    if (Animator.UseShadowFading)
                        _shadowRend.color = _aash.ActualColor;
                }

                _shadowTrans.localPosition = _tmpPosition;
            }
        }
    }

    [Serializable]
    public class Positions
    {
        public Vector3[] positions;
    }
}
