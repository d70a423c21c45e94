/*
 * Coroutine yield instructions that pause until an event stream fires once, optionally with a time
 * limit or with the event's value captured in a WaitResult holder.
 */
using ZergRush;
using UnityEngine;
using System;


public class WaitResult<T> {
  public T value;
}

public class WaitForEvent : CustomYieldInstruction {
  IDisposable connection;
  bool ready;
  float timeout;

  /// <summary>
  /// timeout is in seconds, and zero or negative means no limit. If the stream fires during Listen,
  /// the callback runs before connection is assigned, so the handle that Listen returns is disposed
  /// right after.
  /// </summary>
  public WaitForEvent(IEventStream stream, float timeout = -1) {
    this.timeout = timeout;
    connection = stream.Listen(() => {
      ConnectionCollection.DisconnectSafe(connection);
      ready = true;
      connection = null;
    });
    if (ready)
      connection.Dispose();
  }


  /// <summary>
  /// Each poll subtracts the frame time, and expiry ends the wait even without an event.
  /// </summary>
  public override bool keepWaiting {
    get {
      if (timeout > 0) {
        timeout -= Time.deltaTime;
        if (timeout <= 0) {
          return false;
        }
      }

      return !ready;
    }
  }
}

public class WaitForEvent<T> : CustomYieldInstruction {
  IDisposable connection;
  bool ready;

  /// <summary>
  /// The event's value lands in result.value before the wait ends, so the coroutine reads it from
  /// the holder after resuming.
  /// </summary>
  public WaitForEvent(IEventStream<T> eventStream, WaitResult<T> result) {
    connection = eventStream.Listen(t => {
      ready = true;
      result.value = t;
      ConnectionCollection.DisconnectSafe(connection);
      connection = null;
    });
    if (ready)
      connection.Dispose();
  }


  public override bool keepWaiting { get { return !ready; } }
}
