/*
 * Holds the simulation state shared by battle units and spells: card data, owner side, fixed-point
 * position and rotation, a state machine, and an array of components indexed by kind. Activate
 * re-reads data from DataStorage by CardId and Level and activates each component present.
 * Per-tick work comes from the subclass Tick and from TickComponent, which the caller invokes once
 * per kind. State, position, rotation and listener changes are reported to a
 * LogicGameObjectListener together with the linked GameObjectBase, so SetGameObjectBase must run
 * before any call that notifies a listener. Most getters forward to the data object and need it to
 * be non-null.
 */
using System;
using Assets.Scripts.Logic.Component;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;
using Logic_FixedPoint = Mathfp.FixedPoint;

namespace Assets.Scripts.Logic {
    public abstract class LogicGameObject {
        [Flags]
        public enum State {
            Unknown,
            Summon,
            Prepare,
            Idle,
            Aim,
            Attack,
            Move,
            Push,
            Fear,
            Stasis,
            Death,
            GameOver,

            /// <summary>
            /// Before the object is placed: it is not yet in the collision grid.
            /// </summary>
            Start = Unknown,
            /// <summary>
            /// The state a spawned object enters when it is not summoned: it deploys.
            /// </summary>
            Active = Prepare
        }

        /// <summary>
        /// Card data for this object. It may be null after construction, but most getters below
        /// dereference it without a check.
        /// </summary>
        private LogicGameObjectData _data;
        /// <summary>
        /// _spawnTick is the battle tick at which Activate ran. _localTick counts ticks from there,
        /// and the spell subclasses treat 0 as the signal to run their one-time setup.
        /// </summary>
        protected int _spawnTick;
        protected int _localTick;
        /// <summary>
        /// Taken from BattleManager.UnitNumber on Activate and reset to 0 when the listener is
        /// cleared. The chain lightning spell compares it to tell a removed or replaced target from
        /// the one it picked.
        /// </summary>
        public ushort Number;
        public ushort Level;
        public CardIdEnum CardId;
        private int _id;
        private LogicPlayerType _playerType;
        private State _state;
        /// <summary>
        /// Written only by SetState, and only when the state really changes.
        /// </summary>
        private State _previousState;
        private FixedPointVector2 _position;
        /// <summary>
        /// Position before the last non-preview SetPosition. A preview sets both fields to the same
        /// value, so the movement delta is zero.
        /// </summary>
        private FixedPointVector2 _oldPosition;
        protected FixedPoint _currentRotation;
        protected LogicGameObjectListener _listener;
        /// <summary>
        /// A WeakReference does not keep the GameObjectBase from being garbage-collected; once it
        /// is collected, GetGameObjectBase returns null.
        /// </summary>
        private WeakReference _gameObjectBaseRef;
        private SummonOptions _summonOptionsForProducedCharacters;

        /// <summary>
        /// One slot per component kind, indexed by GetKind(), so the object holds at most one
        /// component of each kind.
        /// </summary>
        private readonly LogicComponent[] _components = new LogicComponent[Kind.ComponentCount];

        /// <summary>
        /// Null data is accepted; CardId then keeps its default value until SetData receives real
        /// data.
        /// </summary>
        protected LogicGameObject(LogicGameObjectData data) {
            _data = data;
            if (data != null) {
                CardId = data.GetCardId();
            }
        }

        public virtual void SetData(LogicGameObjectData data) {
            _data = data;
            if (data != null) {
                CardId = data.GetCardId();
            }
        }

        public abstract void Tick();

        /// <summary>
        /// Resets both ticks and both states, then reloads data by CardId and Level, with Level
        /// narrowed to byte for the lookup. Components are activated after SetData, so anything
        /// they read during Activate is the reloaded data. Copying _position into _oldPosition
        /// makes the first movement delta zero.
        /// </summary>
        public virtual void Activate() {
            _spawnTick = GameCore.Instance.BattleManager.CurrentTick;
            _localTick = 0;

            Number = GameCore.Instance.BattleManager.UnitNumber;
            _previousState = State.Unknown;
            _state = State.Unknown;

            SetData(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicGameObjectData>(CardId, (byte)Level));

            for (var i = 0; i < _components.Length; i++) {
                if (_components[i] != null) {
                    _components[i].Activate();
                }
            }

            _oldPosition = _position;
            _currentRotation = FixedPoint.Zero;
        }

        /// <summary>
        /// Dead objects skip all component ticks, and a kind with no component is simply ignored.
        /// </summary>
        public void TickComponent(int kind) {
            if (_state == State.Death) {
                return;
            }

            var component = GetComponent(kind);
            if (component != null) {
                component.Tick();
            }
        }

        // Data sugar-functions:

        public bool IsCharacter() {
            return _data.isCharacter;
        }

        public bool IsSpell() {
            return _data.isSpell;
        }

        // Instance methods:

        public void SetGlobalId(int id) {
            _id = id;
        }

        public int GetGlobalId() {
            return _id;
        }

        public CardIdEnum GetCardId() {
            return _data.GetCardId();
        }

        public void SetPlayerType(LogicPlayerType playerType) {
            _playerType = playerType;
        }

        public LogicPlayerType GetPlayerType() {
            return _playerType;
        }

        /// <summary>
        /// Black returns Red, and every other value returns Black.
        /// </summary>
        public LogicPlayerType GetEnemyType() {
            return _playerType == LogicPlayerType.Black ? LogicPlayerType.Red : LogicPlayerType.Black;
        }

        public GameObjectTypeEnum GetObjectType() {
            return _data.GetGameObjectType();
        }

        public int GetDeploySize() {
            return _data.GetDeploySize();
        }

        // Deploy time
        public int GetDeployInterval() {
            return _data.DeployInterval;
        }

        public ushort GetCost() {
            return _data.GetCost();
        }

        public ushort GetReward() {
            return _data.Reward;
        }

        public GameObjectTypeEnum GetGameObjectType() {
            return _data.GetGameObjectType();
        }

        /// <summary>
        /// Only a real change records the previous state and notifies the listener, so setting the
        /// same state twice fires StateChanged once.
        /// </summary>
        public virtual void SetState(State state) {
            if (_state != state) {
                _previousState = _state;
                _state = state;

                if (_listener != null) {
                    _listener.StateChanged(GetGameObjectBase());
                }
            }
        }

        public State GetState() {
            return _state;
        }

        /// <summary>
        /// Both aiming and attacking count as attack states.
        /// </summary>
        public bool IsInAttackState() {
            return GetState() == State.Aim || GetState() == State.Attack;
        }

        public State GetPreviousState() {
            return _previousState;
        }

        /// <summary>
        /// Non-preview calls keep the old position and tell the listener either to move linearly or
        /// to jump to the new spot. Preview calls set both positions to the new value and notify
        /// nobody.
        /// </summary>
        public virtual void SetPosition(FixedPointVector2 position, bool linearMoveTo = false, bool isPreview = false) {
            if (!isPreview) {

                _oldPosition = _position;
                _position = position;
                if (_listener != null) {
                    if (linearMoveTo) {
                        _listener.LinearMove(GetGameObjectBase());
                    } else {
                        _listener.SetPosition(GetGameObjectBase());
                    }
                }

            } else {
                _oldPosition = position;
                _position = position;
            }
        }

        public FixedPointVector2 GetPosition() {
            return _position;
        }

        public FixedPointVector2 GetOldPosition() {
            return _oldPosition;
        }

        public virtual FixedPoint GetAltitude() {
            return FixedPoint.Zero;
        }

        /// <summary>
        /// d is a relative offset applied through a linear-move notification. When forced is true,
        /// the move component's path is cleared through ResetPath.
        /// </summary>
        public void Move(FixedPointVector2 d, bool forced = true) {
            SetPosition(_position + d, true);
            if (forced && MoveComponent != null) {
                MoveComponent.ResetPath();
            }
        }

        /// <summary>
        /// The angle is normalised by ConstrainAngle before it is stored. Unlike SetState and
        /// SetPosition, this method always calls the listener, so a listener must be set first.
        /// </summary>
        public virtual void SetRotation(FixedPoint rotation) {
            _currentRotation = FixedPoint.ConstrainAngle(rotation);
            
            _listener.RotationChanged(GetGameObjectBase());
        }

        public FixedPoint GetRotation() {
            return _currentRotation;
        }

        public virtual FixedPoint GetRadius() {
            return FixedPoint.Zero;
        }

        /// <summary>
        /// Replaces any component already in the same kind slot. RemoveComponent clears the slot of
        /// the given component's kind, whichever instance currently sits in it.
        /// </summary>
        public void AddComponent(LogicComponent component) {
            _components[component.GetKind()] = component;
        }

        public void RemoveComponent(LogicComponent component) {
            _components[component.GetKind()] = null;
        }

        public LogicComponent GetComponent(int kind) {
            return _components[kind];
        }

        /// <summary>
        /// These typed accessors cast the slot contents and return null when no component of that
        /// kind is attached.
        /// </summary>
        public MoveComponent MoveComponent { get { return (MoveComponent)GetComponent(Kind.Move); } }
        public BuffComponent BuffComponent { get { return (BuffComponent)GetComponent(Kind.Buff); } }
        public HealthComponent HealthComponent { get { return (HealthComponent)GetComponent(Kind.Health); } }
        public CombatComponent CombatComponent { get { return (CombatComponent)GetComponent(Kind.Combat); } }

        /// <summary>
        /// A non-null listener is told the player type right away. Passing null resets Number to 0,
        /// which the chain lightning spell reads as "target removed".
        /// </summary>
        public void SetListener(LogicGameObjectListener listener) {
            _listener = listener;

            if (_listener != null) {
                _listener.PlayerTypeChanged(GetGameObjectBase());
            } else {
                Number = 0;
            }
        }

        public LogicGameObjectListener GetListener() {
            return _listener;
        }

        /// <summary>
        /// Throws NullReferenceException if SetGameObjectBase was never called, and returns null
        /// once the referenced object has been collected.
        /// </summary>
        public GameObjectBase GetGameObjectBase() {
            return (GameObjectBase)_gameObjectBaseRef.Target;
        }

        public void SetGameObjectBase(GameObjectBase obj) {
            _gameObjectBaseRef = new WeakReference(obj);
        }

        public LogicSummonCondition GetSummonCondition() {
            return _data.SummonCondition;
        }

        public CardIdEnum GetSummonCardId() {
            return _data.SummonCardId;
        }

        public int GetSummonInterval() {
            return _data.SummonInterval;
        }

        public int GetSummonCount() {
            return _data.SummonCount;
        }

        /// <summary>
        /// A SummonLevel of 0 falls back to this object's own Level; for example, SummonLevel 0
        /// with Level 5 gives 5.
        /// </summary>
        public ushort GetSummonLevel() {
            return _data.SummonLevel != 0 ? _data.SummonLevel : Level;
        }

        /// <summary>
        /// Only for the Troop_36_WhiteBear_HIDDEN summon card: a Black owner shifts the position by
        /// -3 in Y and -FixedPoint.Float05 in X, and any other owner shifts it by the same amounts
        /// in the positive direction.
        /// </summary>
        public FixedPointVector2 GetSummonPosition() {
            var position = _position;
            if (_data.SummonCardId == CardIdEnum.Troop_36_WhiteBear_HIDDEN) {
                var offset_y = (FixedPoint)3;
                var offset_x = FixedPoint.Float05;
                if (_playerType == LogicPlayerType.Black) {
                    position.Y -= offset_y;
                    position.X -= offset_x;
                } else {
                    position.Y += offset_y;
                    position.X += offset_x;
                }
            }

            return position;
        }

        /// <summary>
        /// Created and filled on first request, then reused for every later call.
        /// </summary>
        public SummonOptions GetSummonOptionsForProducedCharacters() {
            if (_summonOptionsForProducedCharacters == null) {
                _summonOptionsForProducedCharacters = new SummonOptions();
                _summonOptionsForProducedCharacters.FillOptionsForProducedCharacters();
            }

            return _summonOptionsForProducedCharacters;
        }

        // Buff
        public FixedPoint GetPushImpulse() {
            return _data.PushImpulse;
        }

        public LogicAttackType GetAttackType() {
            return _data.AttackType;
        }

        public LogicBuffCondition GetBuffCondition() {
            return _data.BuffCondition;
        }

        public LogicBuffType GetBuffType() {
            return _data.BuffType;
        }

        // Buff time
        public int GetBuffInterval() {
            return _data.BuffInterval;
        }

        public FixedPoint GetBuffModifier() {
            return _data.BuffModifier;
        }

        /// <summary>
        /// These direct casts throw InvalidCastException when the object is not of that subclass.
        /// </summary>
        public LogicSpell AsSpell() {
            return (LogicSpell)this;
        }

        public LogicCharacter AsCharacter() {
            return (LogicCharacter)this;
        }
    }
}
