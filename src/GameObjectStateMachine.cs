/*
 * Extension methods that tie a component's GameObject active state to a cell: active when the
 * value equals, or differs from, a given state, or when a bool cell is true or false. The result
 * of Bind is not kept, so these bindings can't be disconnected through these methods.
 */
using UnityEngine;
using UnityEngine.UI;
using ZergRush;
using ZergRush.ReactiveUI;
using System.Collections.Generic;

public static class GameObjectStateMachine
{
    public static void VisibleOnlyIfCellValueIs<TState>(this Component obj, Cell<TState> cell, TState v)
    {
        cell.Bind(val => { obj.gameObject.SetActiveSafe(EqualityComparer<TState>.Default.Equals(v, val)); });
    }    
    public static void VisibleOnlyIfCellValueIsNot<TState>(this Component obj, Cell<TState> cell, TState v)
    {
        cell.Bind(val => { obj.gameObject.SetActiveSafe(!EqualityComparer<TState>.Default.Equals(v, val)); });
    }

    public static void VisibleOnlyIf(this Component obj, ICell<bool> cell)
    {
        cell.Bind(val => { obj.gameObject.SetActiveSafe(val); });
    }

    public static void VisibleOnlyIfNot(this Component obj, ICell<bool> cell)
    {
        cell.Bind(val => { obj.gameObject.SetActiveSafe(!val); });
    }
}
