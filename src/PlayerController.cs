/*
 * Keeps the client's daily tasks and counters in step with the server. Init builds a fresh Player,
 * installs message handlers that fill counters and tasks, and starts a per-tick countdown. When
 * the countdown hits zero, a coroutine asks the server for new tasks until a reply resets the
 * countdown through timeToUpdateTasks. Once three or more tasks arrive, tracking is set up: ready
 * detection, persisted per-slot attention flags and the countdown binding. SwapTask and
 * CompleteTask only send requests; their results arrive as messages that update the tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using static ClientPersistentStorage.Data;

using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.UI_new.Popups;


using GeneratedModel;
using RewardType = GeneratedModel.RewardType;
using ModelTools;
using ZergRush;

using UnityEngine;

public class PlayerController : IDisposable
{
	public Player player;
	/// <summary>
	/// Lazily built UI mapping of player.dailyTasks; cleared in Reset so a new Player gets a fresh
	/// mapping.
	/// </summary>
	IReactiveCollection<DailyTaskUIWrapper> dailyTaskMapped_ = null;
	public Cell<uint> secondsLeftTillUpdate = new Cell<uint>();

	/// <summary>
	/// Counter values that arrived while counters were already filled; applied after the next
	/// current-tasks message.
	/// </summary>
	byte[] countersData;


	public void FillTestPlayer()
	{
	}

	public void Init(GameCore core)
	{
		Reset(true);
		ListenCounters(core);
		ListenDailyTasks(core);
		ListenAppTicks();
	}


	public void Reset(bool newUser)
	{
		DynamicCollection<Counter> counters = null;
		// Counters carry over only for a returning user whose player already has tasks; otherwise
		// they start empty.
		if (!newUser && player != null && player.dailyTasks.Count > 0)
		{
			counters = player.counters;
		}
		player = new Player();
		if (counters != null)
		{
			player.counters.Reset(counters.current);
		}

		// PlayerInitialized runs once, the first time the task list holds three or more tasks.
		player.dailyTasks.AsCell().WhenOnce(tasks => tasks.Count >= 3).Listen(PlayerInitialized);

		dailyTaskMapped_ = null;
		// Any non-zero value keeps a refresh from firing right away; SetupDailyTaskTracking later
		// binds this cell to the server's timeToUpdateTasks.
		secondsLeftTillUpdate.value = 10000;
	}
	public void ListenAppTicks()
	{
		connections.collect = ApplicationEvents.secondsPassed.Listen((int val) =>
		{
			if (secondsLeftTillUpdate.value == 0) return;
			// Subtraction is done in int so it can go negative and be clamped: 5 left minus 8
			// passed gives -3, stored as 0, instead of wrapping around as uint.
			secondsLeftTillUpdate.value = (uint) Mathf.Max(0, (int)secondsLeftTillUpdate.value - val);
		});
		connections.collect = secondsLeftTillUpdate.When(sec => sec == 0).Listen(RefreshDailyTasks);
	}

	public void SwapTask(byte taskIdx)
	{
		// Only a task that is still in progress and not yet ready may be swapped.
		if (PlayerExtensions.TaskIsReady(player, taskIdx) || PlayerExtensions.TaskWithIndex(player, taskIdx).state.value != DailyTaskState.InProgress)
		{
			Debug.LogError("task state is not valid for swap");
			return;
		}
		if (!player.canSwapTask.value)
		{
			Debug.LogError("you cant swap task, may be it is some kind of UI error");
			return;
		}
		MessageManager.Instance.SendRawMessage(OpcodeTypeEnum.DailyTasks_SwapTaskFe2Ba, new byte[]{taskIdx});
	}

	public void CompleteTask(byte taskIdx)
	{
		if (!PlayerExtensions.TaskIsReady(player, taskIdx))
		{
			Debug.LogError("task is not ready");
			return;
		}
		// Besides TaskIsReady, the stored state must be Ready, so a task that is already Completed
		// is refused.
		if (PlayerExtensions.TaskWithIndex(player, taskIdx).state.value != DailyTaskState.Ready)
		{
			Debug.LogError("task is already completed");
			return;
		}
		MessageManager.Instance.SendRawMessage(OpcodeTypeEnum.DailyTasks_CompleteTaskFe2Ba, new byte[]{taskIdx});
	}

	void RefreshDailyTasks()
	{
		GameCore.Instance.StartCoroutine(TryRefresh());
	}

	IEnumerator TryRefresh()
	{
		while (player == null)
		{
			yield return new WaitForSeconds(1);
		}
		// Resends the refresh request every 10 seconds while the countdown stays at zero, first
		// waiting until the app is in the menu; a reply that updates timeToUpdateTasks ends the
		// loop.
		while (secondsLeftTillUpdate.value == 0)
		{
			while (!GameCore.IsAppInitializedAndInMenu())
			{
				yield return new WaitForSeconds(1);
			}

			// Rechecked because the countdown may have been reset during the wait.
			if (secondsLeftTillUpdate.value == 0)
			{
				MessageManager.Instance.SendRawMessage(OpcodeTypeEnum.DailyTasks_RefreshDailyTasksFe2Ba, new byte[0]);
			}

			yield return new WaitForSeconds(10);
		}
	}

	public IReactiveCollection<DailyTaskUIWrapper> dailyTasks => dailyTaskMapped_ ?? (dailyTaskMapped_ = player.dailyTasks.Map(CreateNormalWrapper));

	DailyTaskUIWrapper CreateNormalWrapper(DailyTask task)
	{
		// Example: start 10 and target 30 give goal 20; a counter value of 45 gives 35, capped at
		// 20, so progress never exceeds the goal.
		var goal = task.targetValue - task.startValue;
		return new DailyTaskUIWrapper()
		{
			task = task,
			goal = goal,
			progress = task.state.value == DailyTaskState.Completed
				? (ICell<int>) new StaticCell<int>(goal)
				: player.GetCounterWithId(task.counterId).value.Map(v =>
				{
					var p = v - task.startValue;
					return p > goal ? goal : p;
				}),
		};
	}

	// not used anymore
	DailyTaskUIWrapper CreateSingleGoalWrapper(DailyTask task)
	{
		return new DailyTaskUIWrapper()
		{
			task = task,
			goal = 1,
			progress = player.GetCounterWithId(task.counterId).value.Map(v => v < task.targetValue ? 0 : 1),
		};
	}

	public ICell<int> tasksReadyCount
	{
		get
		{
			// Builds a new cell on each call; it counts tasks whose TaskCanBeCompleted is true and
			// follows both list changes and each task's readiness.
			return player.dailyTasks.AsCell().Map(list => list.Select(t => player.TaskCanBeCompleted(t)).ToCellOfCollection().Select(coll => coll.Count(b => b))).Join();
		}
	}

	void ListenCounters(GameCore core)
	{
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.Counters_ValuesBa2Fe, (h, data) =>
		{
			// Counters are already filled, so the data is kept and applied after the next
			// current-tasks message instead of being read now.
			if (player.counters.Count > 0)
			{
				countersData = data;
				return;
			}
			player.counters.ReadFromStream(data.ToArray().ToReader());
			countersData = null;
			foreach (var counter in player.counters)
			{
			}
		});
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.Counters_UpdateBa2Fe, (h, data) =>
		{
			UpdateCountersWithData(data);
		});
	}

	private void UpdateCountersWithData(byte[] data)
	{
		var reader = data.ToArray().ToReader();
		// Layout: a ushort count, then that many Counter records; each record's value is copied
		// into the player's counter with the same id.
		var counterCount = reader.ReadUInt16();
		for (int i = 0; i < counterCount; i++)
		{
			var c = new Counter(reader);
			var counter = player.GetCounterWithId(c.id);
			counter.value.value = c.value.value;
		}
	}

	void ListenDailyTasks(GameCore core)
	{
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.DailyTasks_CurrentTasksBa2Fe, (h, data) =>
		{
			var reader = data.ToReader();

			player.timeToUpdateTasks.ReadFromStream(reader);
			player.canSwapTask.ReadFromStream(reader);
			var tasks = reader.ReadList<DailyTask>();
			// Sorting by taskGroup makes index i refer to the same slot across messages, which the
			// comparison below relies on.
			tasks.Sort((t1, t2) => Comparer<byte>.Default.Compare(t1.taskGroup, t2.taskGroup));

			if (player.dailyTasks.Count == 0)
			{
				player.dailyTasks.Reset(tasks);
			}
			else
			{
				// Expects the new list to hold at least as many tasks as the current one. An
				// unfinished task with the same counter and taskIdx keeps its object, so its
				// bindings survive; any other task is replaced.
				for (int i = 0; i < player.dailyTasks.Count; i++)
				{
					var currTask = player.dailyTasks[i];
					var newTask = tasks[i];
					if (currTask.state.value != DailyTaskState.Completed && currTask.counterId.CounterEquals(newTask.counterId) && currTask.taskIdx == newTask.taskIdx)
					{
						continue;
					}

					player.dailyTasks[i] = newTask;
				}
			}

			// Counters buffered while tasks were present are applied now that the task list is
			// current.
			if (countersData != null)
			{
				UpdateCountersWithData(countersData);
				countersData = null;
			}
		});
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.DailyTasks_TaskSwapedBa2Fe, (h, data) =>
		{
			var reader = data.ToReader();
			var idx = reader.ReadByte();
			var task = DynamicModel.NewFromStream<DailyTask>(reader);
			var realIdx = player.RealTaskIndex(idx);
			player.canSwapTask.value = false;
			// Logged before the replacement so analytics see the old task's type and progress;
			// reading dailyTasks here may build the UI mapping.
			GameCore.Instance.Analytics.LogDailyTaskSwap(player.dailyTasks[realIdx].counterId.type.ToString(), dailyTasks.current[realIdx].relativeProgress.value);
			player.dailyTasks[realIdx] = task;
		});
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.DailyTasks_TaskSwapFailedBa2Fe, (h, data) =>
		{
			var reader = data.ToReader();
			var taskIdx = reader.ReadByte();
			var error = reader.ReadByte();
			Debug.LogError("Task swap failed (taskIdx:" + taskIdx + ") with error: " + error);
		});
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.DailyTasks_TaskCompleted, (h, data) =>
		{
			var reader = data.ToReader();
			var taskIdx = reader.ReadByte();
			var task = player.TaskWithIndex(taskIdx);
			task.state.value = DailyTaskState.Completed;

			task.rewards.ReadFromStream(reader);

			var r = task.GetMeaningfulReward();
			// Only card rewards open a popup here.
			if (r.type == RewardType.Card)
			{
				FinalizeReward(r);
			}

			GameCore.Instance.Analytics.LogDailyTaskCompleted(task.counterId.type.ToString());
		});
		core.InstallCustomMessageProcessor(OpcodeTypeEnum.DailyTasks_TaskCompletionFailedBa2Fe, (h, data) =>
		{
			var reader = data.ToReader();
			var taskIdx = reader.ReadByte();
			var error = reader.ReadByte();
			Debug.LogError("Task completion failed (taskIdx:" + taskIdx + ") with error: " + error);
		});
	}

	public void PlayerInitialized()
	{
		SetupDailyTaskTracking();
	}

	public void SetupDailyTaskTracking()
	{
		// Drops earlier player bindings so repeated calls do not stack them.
		playerConnections.DisconnectAll();

		player.dailyTasks.BindEach(task =>
		{
			// Only in-progress tasks are watched; when their ready cell first turns true, the
			// state becomes Ready.
			if (task.state.value == DailyTaskState.InProgress)
			{
				// This check is needed because may be task is already ready and we got him somehow in the bad state
				player.TaskIsReadyCell(task).WhenOnce().Listen(() => task.state.value = DailyTaskState.Ready);
			}
		});

		var discoveredStorage = ClientPersistentStorage.data.dailyTaskDiscoverState;
		// The persisted per-slot list grows to match the number of tasks and is never shrunk here.
		while (discoveredStorage.Count < player.dailyTasks.Count)
		{
			discoveredStorage.Add(new DailyTaskAttenstionRequiredState(){currState = DailyTaskState.InProgress, needAttension = new Cell<bool>()});
		}

		for (int i = 0; i < player.dailyTasks.Count; i++)
		{
			var iCapture = i;
			player.dailyTasks.AtIndex(i).Select(t=>t.state).Join().Bind(state =>
			{
				// A slot that leaves Completed, as when a new task replaces a finished one, is
				// flagged for attention.
				if (state != DailyTaskState.Completed && discoveredStorage[iCapture].currState == DailyTaskState.Completed)
				{
					discoveredStorage[iCapture].needAttension.value = true;
				}

				discoveredStorage[iCapture].currState = state;
			});
		}

		// True while any slot is flagged; DiscoverCurrentTasks clears the flags.
		playerConnections.collect = discoveredStorage.Select(d => d.needAttension).ToCellOfCollection().Select(coll => coll.Any(val => val))
			.Bind(result => hasTasksThatRequiresAttention.value = result);
		// The server's time to update drives the countdown, which resets it and ends the refresh
		// loop.
		player.timeToUpdateTasks.Bind(val => secondsLeftTillUpdate.value = val);
	}

	public void DiscoverCurrentTasks()
	{
		var state = ClientPersistentStorage.data.dailyTaskDiscoverState;
		foreach (var taskState in state)
		{
			taskState.needAttension.value = false;
		}
	}

	public Cell<bool> hasTasksThatRequiresAttention = new Cell<bool>();

	Connections playerConnections = new Connections();
	Connections connections = new Connections();

	void FinalizeReward(Reward r)
	{
		GameCore.Instance.PopupManager.CreatePopup<PopupDailyTaskCardReward>(new PopupDailyTaskCardRewardInitArgs()
		{
			reward = r,
		});
	}


	/// <summary>
	/// Both connections and playerConnections are disconnected here.
	/// </summary>
	public void Dispose()
	{
		connections.DisconnectAll();
		playerConnections.DisconnectAll();
	}
}
