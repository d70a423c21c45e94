/// <summary>
/// Static set of named timers for battle loading, setup, updates and logic. Each Measure adds up
/// real time between Begin and End, and Reset zeroes all six. IsEnabled returns false, so Begin and
/// End record nothing; only AddTime changes a total.
/// </summary>
public static class Benchmark
{
 public static bool IsEnabled()
 {
  return false;
 }

 public static Measure BattleSceneLoading = new Measure();
 public static Measure BattleManagerInit = new Measure();
 public static Measure BattleManagerPrepare = new Measure();
 public static Measure BattleManagerUpdate = new Measure();
 public static Measure Recalculation = new Measure();
 public static Measure GameLogic = new Measure();

 public static void Reset()
 {
  BattleSceneLoading.Reset();
  BattleManagerInit.Reset();
  BattleManagerPrepare.Reset();
  BattleManagerUpdate.Reset();
  GameLogic.Reset();
  Recalculation.Reset();
 }

 public class Measure
 {
  float _temp;

  public float time { get; private set; }

  public void Reset()
  {
   time = 0f;
  }

  public void AddTime(float t)
  {
   time += t;
  }

  public void Begin()
  {
   if (IsEnabled())
    _temp = UnityEngine.Time.realtimeSinceStartup;
  }

  public void End()
  {
   // Uses the _temp stored by the last Begin, so End without its own Begin adds time measured
   // since that earlier Begin.
   if (IsEnabled())
    time += UnityEngine.Time.realtimeSinceStartup - _temp;
  }

  public override string ToString()
  {
   return time.ToString("F3");
  }
 }
}
