// AtlasAnimator

using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{

#region AAState

/// <summary>
/// Named animation state with separate component sets for a player object and an optional enemy
/// object. Initialize builds both sets, SetOwner copies one of them into the active fields, and
/// Play and Stop work only on those active fields. A state can therefore switch owner without being
/// rebuilt.
/// </summary>
[Serializable]
public class AAState
{
	[Tooltip("Название (идентификатор) анимационного состояния.")]
	public string Name;

	[Tooltip("Анимационный геймобжект.")]
	[UnityEngine.Serialization.FormerlySerializedAs("GameObject")]
	public GameObject PlayerObject;

	[Tooltip("Опциональный геймобжект, который будет отображаться для противника.")]
	public GameObject EnemyObject;

	[Tooltip("Не перезапускать анимацию при переходе в данное анимационное состояние, если в предыдущем состоянии проигрывался тот же геймобжект.")]
	public bool DoNotRestart;

	[Tooltip("Автономная анимация после запуска проигрывается параллельно другим и для остановки требует вызова отдельного метода Stop(\"ИМЯ\"). Обычные анимации автоматически останавливаются при запуске другого анимационного состояния.")]
	public bool Autonomous;

	[Tooltip("Не показывать Health Bar в данном анимационном состоянии.")]
	public bool HideHealthBar;

	/// <summary>
	/// Set by Play and cleared by Stop. It is also cleared when the next non-autonomous state's
	/// Play takes over from this one, and by AtlasAnimator.StopAll.
	/// </summary>
	[NonSerialized]
	public bool isPlaying;
	/// <summary>
	/// For the active owner, the top-level component with the greatest Duration. AtlasAnimator
	/// reads it to decide when ATTACK has finished.
	/// </summary>
	[NonSerialized]
	public AABase DurationComponent;
	AABase _playerDurationComponent;
	AABase _enemyDurationComponent;
	/// <summary>
	/// Every game object visited by FindComponents: the state object and each object reached
	/// through tracker tracks. It is used to reject an object that appears twice.
	/// </summary>
	[NonSerialized]
	public List<GameObject> PlayerUsedObjects;
	[NonSerialized]
	public List<GameObject> EnemyUsedObjects;

	/// <summary>
	/// True when some visited object carries an AATracker. Play then leaves running any
	/// previous-state component that this state's trackers also use.
	/// </summary>
	bool _hasTracker;
	bool _playerHasTracker;
	bool _enemyHasTracker;
	
	[NonSerialized]
	public GameObject ActualObject;
	/// <summary>
	/// Top components sit on the state object itself and are started by Play. The all-components
	/// lists also hold components reached through trackers, and Stop stops every one of them.
	/// </summary>
	List<AABase> _topComponents;
	List<AABase> _playerTopComponents;
	List<AABase> _enemyTopComponents;
	List<AABase> _allComponents;
	List<AABase> _playerAllComponents;
	List<AABase> _enemyAllComponents;
	/// <summary>
	/// Indexed by AABase.globalIndex, the position in RootAnimator.GlobalComponents. An entry is
	/// true when a tracker of this state drives that component.
	/// </summary>
	bool[] _isUsedInTracker;
	bool[] _playerIsUsedInTracker;
	bool[] _enemyIsUsedInTracker;
	AASprite[] _AASprites;
	AASprite[] _playerAASprites;
	AASprite[] _enemyAASprites;
	/// <summary>
	/// Renderers of sprites without fixedOrderInLayer only, so sortingOrder leaves fixed-order
	/// sprites alone.
	/// </summary>
	SpriteRenderer[] _SpriteRenderers;
	SpriteRenderer[] _playerSpriteRenderers;
	SpriteRenderer[] _enemySpriteRenderers;
	AtlasAnimator RootAnimator;

	public AASprite[] AASprites { get { return _AASprites; } }
	// predefinedID устанавливается снаружи перед передачей объекта в AtlasAnimator.AddState()
	public AtlasAnimator.PredefinedStateIDs predefinedID { get; set; }

	public int sortingOrder
	{
		set
		{
			// Null before Initialize has run, or when the active side has no object.
			if (_SpriteRenderers == null)
				return;
			int cnt = _SpriteRenderers.Length;
			for (int i = 0; i < cnt; ++i)
				_SpriteRenderers[i].sortingOrder = value;
		}
	}

//--------

public bool Initialize(AtlasAnimator rootAnimator)
{
	// Every cached list is cleared first, so a repeated Initialize does not keep sets built for
	// old objects.
	isPlaying = false;
	RootAnimator = rootAnimator;
	ActualObject = null;
	_hasTracker = _playerHasTracker = _enemyHasTracker = false;
	_allComponents = _playerAllComponents = _enemyAllComponents = null;
	_topComponents = _playerTopComponents = _enemyTopComponents = null;
	_isUsedInTracker = _playerIsUsedInTracker = _enemyIsUsedInTracker = null;
	_AASprites = _playerAASprites = _enemyAASprites = null;
	_SpriteRenderers = _playerSpriteRenderers = _enemySpriteRenderers = null;
	PlayerUsedObjects = EnemyUsedObjects = null;

	if (PlayerObject == null && EnemyObject == null)
		return RootAnimator.RaiseError(Name + ": Player or Enemy game object must be specified.");
	// When the same object is given for both sides, only the player set is built. SetOwner then
	// falls back to it for an enemy owner as well.
	if (EnemyObject == PlayerObject)
		EnemyObject = null;

	List<AABase> globalComponents = RootAnimator.GlobalComponents;

	if (PlayerObject)
	{
		PlayerUsedObjects = new List<GameObject>();
		_playerAllComponents = new List<AABase>();
		_playerTopComponents = new List<AABase>();
		// Sized to the global component count because it is indexed by globalIndex.
		_playerIsUsedInTracker = new bool[globalComponents.Count];
		// The top-level call passes false, so the state's own components are not marked as
		// tracker-driven. Only components reached through tracks are marked.
		if (!FindComponents(PlayerObject, PlayerUsedObjects, _playerAllComponents, globalComponents, ref _playerHasTracker, _playerIsUsedInTracker, false, _playerTopComponents))
			return false;
	}

	if (EnemyObject)
	{
		EnemyUsedObjects = new List<GameObject>();
		_enemyAllComponents = new List<AABase>();
		_enemyTopComponents = new List<AABase>();
		_enemyIsUsedInTracker = new bool[globalComponents.Count];
		if (!FindComponents(EnemyObject, EnemyUsedObjects, _enemyAllComponents, globalComponents, ref _enemyHasTracker, _enemyIsUsedInTracker, false, _enemyTopComponents))
			return false;
	}

	// Определяем Duration по умолчанию
	if (PlayerObject)
	{
		// On equal durations the earlier component is kept. For example, durations 30, 50, 50
		// select index 1.
		_playerDurationComponent = _playerTopComponents[0];
		for (int i = 1; i < _playerTopComponents.Count; ++i) // каждый трекер - это компонент верхнего уровня
		{
			AABase cmp = _playerTopComponents[i];
			if (cmp.Duration > _playerDurationComponent.Duration)
				_playerDurationComponent = cmp;
		}
	}
	if (EnemyObject)
	{
		_enemyDurationComponent = _enemyTopComponents[0];
		for (int i = 1; i < _enemyTopComponents.Count; ++i)
		{
			AABase cmp = _enemyTopComponents[i];
			if (cmp.Duration > _enemyDurationComponent.Duration)
				_enemyDurationComponent = cmp;
		}
	}

	// The lists are reused for the enemy side. ToArray copies them first, so the Clear calls below
	// do not touch the player arrays.
	List<AASprite> aaSpr = new List<AASprite>(16);
	List<SpriteRenderer> rSpr = new List<SpriteRenderer>(16);

	if (PlayerObject)
	{
		for (int i = 0; i < _playerAllComponents.Count; ++i)
		{
			AASprite spr = _playerAllComponents[i] as AASprite;
			if (spr != null)
			{
				aaSpr.Add(spr);
				if (!spr.fixedOrderInLayer)
					rSpr.Add(spr.MainRend);
			}
		}
		_playerAASprites = aaSpr.ToArray();
		_playerSpriteRenderers = rSpr.ToArray();
	}
	if (EnemyObject)
	{
		aaSpr.Clear();
		rSpr.Clear();
		for (int i = 0; i < _enemyAllComponents.Count; ++i)
		{
			AASprite spr = _enemyAllComponents[i] as AASprite;
			if (spr != null)
			{
				aaSpr.Add(spr);
				if (!spr.fixedOrderInLayer)
					rSpr.Add(spr.MainRend);
			}
		}
		_enemyAASprites = aaSpr.ToArray();
		_enemySpriteRenderers = rSpr.ToArray();
	}
	
	// Selects the set matching the animator's current owner, so the state is usable immediately.
	SetOwner(rootAnimator.owner);
	
	return true;
}

/// <summary>
/// Recursive walk from a state object through AATracker tracks, including nested trackers. The
/// object is added to usedObjects before recursing, so a cycle ends in a duplicate error rather
/// than unbounded recursion. On the first failure the walk returns false and the caller's
/// Initialize fails.
/// </summary>
bool FindComponents(
	GameObject go,
	List<GameObject> usedObjects,
	List<AABase> allComponents,
	List<AABase> globalComponents,
	ref bool hasTracker,
	bool[] usedInTracker,
	bool isObjectUsedInTracker,
	List<AABase> topComponents = null)
{
	if (usedObjects.IndexOf(go) >= 0)
		return RootAnimator.RaiseError(Name + ": Duplicate usage of game object: " + go.name);
	usedObjects.Add(go);
	List<AABase> components = new List<AABase>();
	if (!RootAnimator.GetAnimationComponents(go, components, Name, true))
		return false;
	foreach (AABase cmp in components)
	{
		// Components reached through a tracker must already be in the animator's global list;
		// their global slot is marked as tracker-driven.
		if (isObjectUsedInTracker)
		{
			int globIdx = globalComponents.IndexOf(cmp);
			if (globIdx < 0)
				return RootAnimator.RaiseError(Name + ": Game object is out of scope of the animator: " + go.name);
			usedInTracker[globIdx] = true;
		}
		// Устанавливаем признак Autonomous для самого компонента; у одного и того же компонента проблем из-за этого возникнуть не должно
		cmp.isAutonomous = Autonomous;
	}
	// Only the top-level call passes topComponents. Components found through tracks go into
	// allComponents only.
	if (topComponents != null)
		topComponents.AddRange(components);
	allComponents.AddRange(components);
	AATracker tracker = go.GetComponent<AATracker>();
	if (tracker)
	{
		hasTracker = true;
		foreach (Track track in tracker.Tracks)
		{
			if (!FindComponents(track.GameObject, usedObjects, allComponents, globalComponents, ref hasTracker, usedInTracker, true))
				return false;
		}
	}
	return true;
}

/// <summary>
/// The enemy set is used only when owner is ENEMY and an enemy object exists. Every other case,
/// including an ENEMY owner without an enemy object, uses the player set.
/// </summary>
public void SetOwner(OwnerTypes owner)
{
	if (owner == OwnerTypes.ENEMY && EnemyObject != null)
	{
		ActualObject = EnemyObject;
		_allComponents = _enemyAllComponents;
		_topComponents = _enemyTopComponents;
		_hasTracker = _enemyHasTracker;
		_isUsedInTracker = _enemyIsUsedInTracker;
		_AASprites = _enemyAASprites;
		_SpriteRenderers = _enemySpriteRenderers;
		DurationComponent = _enemyDurationComponent;
	}
	else
	{
		ActualObject = PlayerObject;
		_allComponents = _playerAllComponents;
		_topComponents = _playerTopComponents;
		_hasTracker = _playerHasTracker;
		_isUsedInTracker = _playerIsUsedInTracker;
		_AASprites = _playerAASprites;
		_SpriteRenderers = _playerSpriteRenderers;
		DurationComponent = _playerDurationComponent;
	}
}
	
//--------

public bool Play(AAState previousState, ref int _playingStateCount)
{
	// An autonomous state never stops the previous one. Otherwise each running, non-autonomous
	// component of the previous state is unsubscribed from updates. It is also stopped, unless
	// this state has trackers and one of them drives that component, in which case it keeps its
	// current animation.
	if (!Autonomous && previousState != null)
	{
		int previousAllCount = previousState._allComponents.Count;
		for (int i = 0; i < previousAllCount; ++i)
		{
			AABase cmp = previousState._allComponents[i];
			if (cmp.State != PlayStates.STOPPED && !cmp.isAutonomous)
			{
				if (!_hasTracker || !_isUsedInTracker[cmp.globalIndex])
				{
					if (!cmp.Stop())
						return false;
				}
				RootAnimator.AnimationUpdate_subscription -= cmp.UpdateAnimationState;
			}
		}
		// The previous state stops counting as playing, so the animator's count stays equal to the
		// number of playing states.
		previousState.isPlaying = false;
		--_playingStateCount;
	}
	
	// Guarded because the active lists are null when the active side has no object.
	int topCount = _topComponents != null ? _topComponents.Count : 0;
	for (int i = 0; i < topCount; ++i)
	{
		AABase cmp = _topComponents[i];
		// A single failing component stops the whole animator and reports the error. No partial
		// start is left behind.
		if (!cmp.Play())
		{
			RootAnimator.Stop();
			return RootAnimator.RaiseError("Play failed.");
		}
		// Only top components are subscribed to the root update. Tracked components are advanced
		// by their AATracker's AnimationUpdate.
		RootAnimator.AnimationUpdate_subscription += cmp.UpdateAnimationState;
	}
		
	isPlaying = true;
	++_playingStateCount;
	
	return true;
}

public bool Stop(ref int _playingStateCount)
{
	// Returns true without touching the count when the state is not playing, so a repeated Stop
	// does not decrement the count twice.
	if (!isPlaying)
		return true;
	int allCount = _allComponents != null ? _allComponents.Count : 0;
	for (int i = 0; i < allCount; ++i)
	{
		AABase cmp = _allComponents[i];
		if (cmp.State != PlayStates.STOPPED)
		{
			// Unlike Play, Stop also covers tracked components. It returns false on the first
			// failing Stop and leaves isPlaying and the count unchanged.
			if (!cmp.Stop())
				return false;
			RootAnimator.AnimationUpdate_subscription -= cmp.UpdateAnimationState;
		}
	}
	isPlaying = false;
	--_playingStateCount;
	return true;
}
	
} // class AAState
#endregion

#region Track

/// <summary>
/// Timed command on a track, chosen by the state of the track's first component when the event's
/// time is reached in the tracker loop.
/// </summary>
[Serializable]
public class TrackEvent
{
	[Tooltip("Можно задать любое имя команды. Необходимо лишь для удобства настройки и вывода отладочных сообщений.")]
	public string Name;

	[Tooltip("Задержка запуска команды в секундах (в пределах Play Time). Отрицательные значения задают задержку с конца.")]
	public float Delay;

	[Tooltip("Задает новое состояние анимации, если она уже проигрывается.")]
	public PlayCommands ifPlaying;

	[Tooltip("Задает новое состояние анимации, если она на паузе.")]
	public PlayCommands ifPaused;

	[Tooltip("Задает новое состояние анимации, если она остановлена.")]
	public PlayCommands ifStopped;

	/// <summary>
	/// Integer time units within the tracker loop. The queue is sorted by this value.
	/// </summary>
	[Tooltip("Расчетное время выполнения команды в интервале [0..Duration).")]
	[ReadOnly]
	public int Time;

	[NonSerialized]
	public Track Track;

//--------

// lowTime - начало текущего диапазона времени (конец предыдущего интервала с накоплением DeltaTime), если используется Time = 0.
public bool ApplyCommand(int lowTime)
{
	// The first component is the anchor; its state alone selects one of the three commands for all
	// components of the track.
	AABase[] Components = Track.Components;
	AABase anchorCmp = Components[0];
	PlayStates anchorState = anchorCmp.State;
	PlayCommands newCommand;
	switch (anchorState)
	{
	case PlayStates.PLAYING:
		newCommand = ifPlaying;
		break;
	case PlayStates.STOPPED:
		newCommand = ifStopped;
		break;
	default:
		newCommand = ifPaused;
		break;
	}
	// A none command leaves the components as they are and does not update the track's timing
	// fields.
	if (newCommand == PlayCommands.none)
		return true;
	int time;
	// The handler receives how far into the current step the event lies. The first event of a
	// cycle is measured from lowTime, and later events from the previous event. Example: lowTime
	// 100 and events at 120 and 150 give 20 and then 30.
	if (Track.lastUpdateNumber != AATime.fixedUpdateNumber) // первая обработка события на данном конкретном цикле
	{
		Track.lastUpdateNumber = AATime.fixedUpdateNumber;
		time = Time - lowTime;
	}
	else
	{
		time = Time - Track.lastEventTime;
		// The previous event was before the loop end and this one is after it.
		if (time < 0)
			time += Track.Tracker.Duration;
	}
	// AATracker.AnimationUpdate later gives the track only the remaining time, hiTime −
	// lastEventTime, after its last event.
	Track.lastEventTime = Time; // последнее время на глобальном цикле - для правильной обработки последующих событий
	for (int i = 0; i < Components.Length; ++i)
	{
		AABase component = Components[i];
		component.Command = newCommand;
		// Every component uses the handler for the anchor's state, not its own. The first failing
		// handler aborts the remaining components.
		if (!component.StateUpdateHandlers[(int)newCommand, (int)anchorState](time))
			return false;
	}
	return true;
}

} // class TrackEvent

/// <summary>
/// One animated object inside a tracker, with commands applied at loop start and at event times.
/// </summary>
[Serializable]
public class Track
{
	[HideInInspector]
	public string Name;

	[Tooltip("Геймобжект, имеющий анимационные компоненты.")]
	public GameObject GameObject;

	[Tooltip("Используемые компоненты.")]
	[HideInInspector]
	[ReadOnly]
	public AABase[] Components;

	[Header("Команды, выполняющиеся при запуске трека")]
	[Tooltip("Задает новое состояние анимации, если она сейчас проигрывается.")]
	public PlayCommands ifPlaying;

	[Tooltip("Задает новое состояние анимации, если она на паузе.")]
	public PlayCommands ifPaused;

	[Tooltip("Задает новое состояние анимации, если она остановлена.")]
	public PlayCommands ifStopped;

	[Header("Команды, выполняющиеся по времени")]
	public List<TrackEvent> Events;

	/// <summary>
	/// Tie-breaker for events with equal Time: the lower level is applied first.
	/// </summary>
	[HideInInspector]
	public int goLevel;

	[NonSerialized]
	public AATracker Tracker;
	/// <summary>
	/// Shared with TrackEvent.ApplyCommand and AATracker.AnimationUpdate. Together with
	/// lastEventTime, it tells whether the track was already advanced in the current fixed update.
	/// </summary>
	[NonSerialized]
	public uint lastUpdateNumber;
	[NonSerialized]
	public int lastEventTime;

//--------

public bool ApplyCommandOnStart()
{
	lastUpdateNumber = AATime.fixedUpdateNumber; // пропускаем первое обновление трека (в котором будут только компоненты без событий)
	// Events in the first cycle are measured from loop time 0.
	lastEventTime = 0;
	AABase anchorCmp = Components[0];
	PlayCommands newCommand;
	switch (anchorCmp.State)
	{
	case PlayStates.PLAYING:
		newCommand = ifPlaying;
		break;
	case PlayStates.STOPPED:
		newCommand = ifStopped;
		break;
	default:
		newCommand = ifPaused;
		break;
	}
	if (newCommand == PlayCommands.none)
		return true;
	for (int i = 0; i < Components.Length; ++i)
	{
		AABase component = Components[i];
		component.Command = newCommand;
		// Command was just set to newCommand, so the handler is chosen by the new command and the
		// component's own state, with zero elapsed time.
		if (!component.StateUpdateHandlers[(int)component.Command, (int)component.State](0))
			return false;
	}
	return true;
}

} // class Track
#endregion

#region AATracker

/// <summary>
/// AABase component that plays several tracks on one loop of Duration, firing sorted track events
/// and advancing each track's components every update.
/// </summary>
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class AATracker : AABase
{
	// trackers group specific
	[Header("Треки с объектами анимации")]
	[Range(0.01f, 20f)]
	[Tooltip("Время проигрывания всей последовательности в секундах.")]
	public float PlayTime;
	[Tooltip("Треки")]
	public List<Track> Tracks; // собственно, набор треков, каждый из которых проигрывает свою анимацию

//--------

List<TrackEvent> _eventQueue; // очередь событий (команды запуска треков и анимации)
/// <summary>
/// Index of the last queued event, or −1 when no track has events.
/// </summary>
int _maxQueueIdx = 0;
/// <summary>
/// Next queue position to examine. It is greater than _maxQueueIdx once all events of the current
/// loop have fired.
/// </summary>
int _lastQueueIdx = 0;

//--------

override public bool ResetComponent()
{
	return base.ResetComponent();
}

public override bool Initialize(AtlasAnimator rootAnimator)
{
	base.Initialize(rootAnimator);
	ResetComponent();

	if (Tracks == null || Tracks.Count == 0)
		return RaiseError("No tracks found.");
	if (PlayTime <= 0)
		return RaiseError("Play Time not defined.");
	// Converted with AATime.ToInt, so every later time comparison uses integer units.
	Duration = AATime.ToInt(PlayTime);

	BuildEventQueue();

	return true;
}

/// <summary>
/// Tracks without events are skipped and get no Tracker reference. The events of the remaining
/// tracks are merged into one list that AnimationUpdate walks cyclically.
/// </summary>
void BuildEventQueue() // отсортированная по времени очередь событий трекера
{
	_eventQueue = new List<TrackEvent>();
	int trackCount = Tracks.Count;
	for (int i = 0; i < trackCount; ++i)
	{
		Track track = Tracks[i];
		int eventCount = track.Events.Count;
		if (eventCount == 0)
			continue; // трек без событий не интересует
		track.Tracker = this;
		for (int j = 0; j < eventCount; ++j)
			track.Events[j].Track = track;
		_eventQueue.AddRange(track.Events);
	}
	_maxQueueIdx = _eventQueue.Count - 1;
	// Sorts by Time, and for equal times puts the event whose track has the lower goLevel first.
	// List.Sort is not stable, so the order of events with equal time and level is not fixed.
	_eventQueue.Sort((x, y) =>
		{
			if (x.Time > y.Time)
				return 1;
			if (x.Time < y.Time)
				return -1;
			if (x.Track.goLevel < y.Track.goLevel)
				return -1;
			if (x.Track.goLevel > y.Track.goLevel)
				return 1;
			return 0;
		});
}

//--------

public override bool Play()
{
	if (!base.Play())
		return false;
	// Applies each track's start command before the first update, so events see the new component
	// states.
	for (int i = 0; i < Tracks.Count; ++i)
		Tracks[i].ApplyCommandOnStart();
	// Restarts the queue from its first event on every Play.
	_lastQueueIdx = 0;
	// обработка на тот же цикл (иначе анимации из state.GameObject.transform не добавляются в очередь AA)
	AnimationUpdate();
	return true;
}

internal override void AnimationUpdate()
{
	if (isError)
		return;

	// lowTime and hiTime bound this step within the loop, and hiTime may exceed Duration. Example:
	// Duration 1000, LastTime 2950, DeltaTime 100 give lowTime 950 and hiTime 1050.
	int lowTime = LastTime % Duration;
	int hiTime = lowTime + DeltaTime;

	// Events are examined only while some remain in this loop or when the step crosses the loop
	// end.
	if (_maxQueueIdx >= 0 && (_lastQueueIdx <= _maxQueueIdx || hiTime >= Duration))
	{
		// All of this loop's events already fired, so the step's times are moved into the next
		// loop. In the example above they become −50 and 50, and the queue restarts at 0.
		if (_lastQueueIdx > _maxQueueIdx)
		{
			_lastQueueIdx = 0;
			lowTime -= Duration;
			hiTime -= Duration;
		}
		int i = _lastQueueIdx;
		while (_eventQueue[i].Time <= hiTime)
		{
			_eventQueue[i].ApplyCommand(lowTime);
			// After the last event, a step that ends inside the loop stops there, leaving the
			// index past the end. A step that crosses the end wraps to event 0 with both bounds
			// shifted back by Duration.
			if (++i > _maxQueueIdx) // циклическое прохождение очереди команд
			{
				if (hiTime < Duration)
					break;
				i = 0;
				lowTime -= Duration;
				hiTime -= Duration;
			}
		}
		_lastQueueIdx = i;
	}

	int trackCount = Tracks.Count;
	for (int trackIdx = 0; trackIdx < trackCount; ++trackIdx)
	{
		Track track = Tracks[trackIdx];
		int time;
		// A track with no event in this cycle gets the whole DeltaTime. A track whose events ran
		// gets only the time after its last event, for example hiTime 50 − event 20 = 30, and
		// nothing when that is not positive.
		if (track.lastUpdateNumber != AATime.fixedUpdateNumber) // первая обработка трека на данном конкретном цикле
		{
			track.lastUpdateNumber = AATime.fixedUpdateNumber;
			time = DeltaTime;
		}
		else
		{
			time = hiTime - track.lastEventTime;
			if (time <= 0)
				continue;
		}
		int compCount = track.Components.Length;
		for (int compIdx = 0; compIdx < compCount; ++compIdx)
		{
			AABase component = track.Components[compIdx];
			// Stopped components are skipped; the others run the handler for their current command
			// and state.
			if (component.State == PlayStates.STOPPED)
				continue;
			component.StateUpdateHandlers[(int)component.Command, (int)component.State](time);
		}
	}
}

} // class AATracker
#endregion

} // namespace LorbeRen
