/*
 * Holds only a public Action field, onCollectCallback, and has no behavior of its own.
 */
using System;
using UnityEngine.UI;

public class CoinItem
{
    public Action onCollectCallback;
}
