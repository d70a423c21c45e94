/*
 * Extension helpers over the Player model for counters and daily tasks, plus a wrapper that turns
 * a task's progress into cells the UI can use. GetCounterWithId creates and stores any counter it
 * cannot find, so the lookups that use it can add to p.counters.
 */
using System;
using System.Linq;
using GeneratedModel;
using ZergRush;

public static class PlayerExtensions
{
	/// <summary>
	/// Two descriptors match when both type and auxNumber are equal.
	/// </summary>
	public static bool CounterEquals(this CounterDescriptor id1, CounterDescriptor id2)
	{
		return id1.type == id2.type && id1.auxNumber == id2.auxNumber;
	}
	
	public static Counter GetCounterWithId(this Player p, CounterDescriptor id)
	{
		return p.GetCounterWithId(id.type, id.auxNumber);
	}
	
	public static Counter GetCounterWithId(this Player p, CounterType type, uint aux)
	{
		// A linear search. If nothing matches, a new counter is appended, so later calls with the
		// same id return that same instance.
		foreach (var counter in p.counters)
			if (counter.id.type == type && counter.id.auxNumber == aux)
				return counter;
		var result = new Counter() { id = {type = type, auxNumber = aux}};
		p.counters.Add(result);
		return result;
	}
	
	public static Reward GetMeaningfulReward(this DailyTask task)
	{
		// Returns the first reward with a non-zero count, or the default when there is none.
		return task.rewards.FirstOrDefault(r => r.count != 0);
	}

	public static bool EnoughProgressToBeReady(this DailyTaskUIWrapper task)
	{
		return task.goal <= task.progress.value;
	}
	
	public static DailyTask TaskWithIndex(this Player p, byte taskIdx)
	{
		return p.dailyTasks.FirstOrDefault(t => t.taskIdx == taskIdx);
	}
	
	public static bool TaskIsReady(this Player p, byte taskIdx)
	{
		var task = p.TaskWithIndex(taskIdx);
		var counter = p.GetCounterWithId(task.counterId);
		// The task counts as ready once the counter reaches the target, or when the state is
		// already Ready.
		return counter.value.value >= task.targetValue || task.state.value == DailyTaskState.Ready;
	}

	public static ICell<bool> TaskIsReadyCell(this Player p, DailyTask task)
	{
		Counter counter = p.GetCounterWithId(task.counterId);
		// The cell follows the counter's value. task.state is read inside the mapping rather than
		// being used as a second source.
		return counter.value.Select((int v) => v >= task.targetValue || task.state.value == DailyTaskState.Ready);
	}
	
	public static ICell<bool> TaskCanBeCompleted(this Player p, DailyTask task)
	{
		return task.state.Select((DailyTaskState st) => st == DailyTaskState.Ready);
	}

	public static int RealTaskIndex(this Player p, byte taskIdx)
	{
		// Gives the task's position in the list, which may differ from its taskIdx.
		return p.dailyTasks.IndexOf((t) => t.taskIdx == taskIdx);
	}

	public static string Print(this CounterDescriptor id)
	{
		return "(type: " + id.type + " aux: " + id.auxNumber + ")";
	}

	public static bool IsRealGoalOfTaskIsHidden(this DailyTask task)
	{
		// True only for ReachLeague tasks.
		return task.type == DailyTaskType.ReachLeague;
	}
}

public class DailyTaskUIWrapper
{
	public DailyTask task;
	public ICell<int> progress;
	public int goal;
	
	public ICell<float> relativeProgress
	{
		get
		{
			// Any non-default state shows as full. Otherwise the value is progress over goal, for
			// example 3 of 4 gives 0.75.
			return this.progress.Map((p) => task.state.value != default(DailyTaskState) ? 1.0f : (float) p / this.goal);
		}
	}

	public ICell<bool> ready
	{
		get
		{
			// Ready once the state leaves its default or progress reaches goal.
			return progress.Map((p) => task.state.value != default(DailyTaskState) || p >= goal);
		}
	}
}
