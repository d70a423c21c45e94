/*
 * Extension helpers that bridge Unity UI events to the ZergRush reactive types. A button's clicks
 * become an event stream, pointer down and up become a bool cell, and a bool cell can start and
 * stop a coroutine. The nested disposables detach a listener from a UnityEvent when a subscription
 * ends.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZergRush;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public static class UnityCorrupted {
  /// <summary>
  /// A null button logs an error and returns an AbandonedStream instead of throwing. Each Listen
  /// adds its own listener and keeps that exact delegate instance, so Dispose can remove it.
  /// </summary>
  public static IEventStream ClickStream(this Button button) {
    if (button == null) {
      Debug.LogError("button is null!!!");
      return new AbandonedStream();
    }

    return new AnonymousEventStream(reaction => {
      UnityAction action = reaction.Invoke;
      button.onClick.AddListener(action);
      return new UnityActionDisposable {action = action, e = button.onClick};
    });
  }

  /// <summary>
  /// Appends a new entry on each call, so repeated calls for the same event type stack callbacks;
  /// the event data is ignored.
  /// </summary>
  public static void SetPointerEventListener(this EventTrigger trigger, EventTriggerType eventType, Action action) {
    var entry = new EventTrigger.Entry {eventID = eventType};
    entry.callback.AddListener(eventData => { action(); });
    trigger.triggers.Add(entry);
  }

  /// <summary>
  /// Reuses an existing EventTrigger or adds one, then adds three entries: pointer down sets true,
  /// and pointer up or cancel sets false. Each call adds three more entries and a separate cell.
  /// </summary>
  public static ICell<bool> IsPressed(this GameObject go) {
    var isDown = new Cell<bool>();
    var trigger = go.GetOrAddComponent<EventTrigger>();
    trigger.SetPointerEventListener(EventTriggerType.PointerDown, () => isDown.value = true);
    trigger.SetPointerEventListener(EventTriggerType.PointerUp, () => isDown.value = false);
    trigger.SetPointerEventListener(EventTriggerType.Cancel, () => isDown.value = false);
    return isDown;
  }

  /// <summary>
  /// Starts the coroutine when the cell becomes true and stops the tracked one when it becomes
  /// false; the returned handle ends the binding.
  /// </summary>
  public static IDisposable RunCoroutineWhile(this MonoBehaviour self, Func<IEnumerator> coro, ICell<bool> value) {
    Coroutine currentCoro = null;
    return value.Bind(val => {
      if (val) {
        currentCoro = self.StartCoroutine(coro());
      } else if (currentCoro != null) {
        self.StopCoroutine(currentCoro);
        currentCoro = null;
      }
    });
  }

  class UnityActionDisposable : IDisposable {
    public UnityEvent e;
    public UnityAction action;

    /// <summary>
    /// Clearing the fields makes a second Dispose do nothing.
    /// </summary>
    public void Dispose() {
      if (e != null) {
        e.RemoveListener(action);
        e = null;
        action = null;
      }
    }
  }

  class UnityActionDisposable<T> : IDisposable {
    public UnityEvent<T> e;
    public UnityAction<T> action;

    public void Dispose() {
      if (e != null) {
        e.RemoveListener(action);
        e = null;
        action = null;
      }
    }
  }
}
