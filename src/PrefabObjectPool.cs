using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of instances of a prefab, handed out as their T component. New instances are made when
/// the pool is empty; released ones are kept as they are for the next Get.
/// </summary>
public class PrefabObjectPool<T> where T : Component
{
    private readonly GameObject prefab;
    private readonly Action<T> onGet;
    private readonly Action<T> onRelease;
    private readonly Action<T> onCreated;
    private readonly Stack<T> released = new Stack<T>();

    /// <param name="prefab">The object instantiated for each new instance.</param>
    /// <param name="onGet">Runs on every instance handed out.</param>
    /// <param name="onRelease">Runs on every instance given back.</param>
    /// <param name="onCreated">Runs once on each new instance, before its first onGet.</param>
    public PrefabObjectPool(GameObject prefab, Action<T> onGet = null, Action<T> onRelease = null, Action<T> onCreated = null)
    {
        this.prefab = prefab;
        this.onGet = onGet;
        this.onRelease = onRelease;
        this.onCreated = onCreated;
    }

    /// <summary>
    /// Hands out an active instance: a released one, or a new one. Released instances destroyed
    /// since (e.g. with their parent) are skipped.
    /// </summary>
    public T Get()
    {
        T item = null;
        while (item == null && released.Count > 0)
        {
            item = released.Pop();
        }

        if (item == null)
        {
            item = UnityEngine.Object.Instantiate(prefab).GetComponent<T>();
            if (onCreated != null)
            {
                onCreated(item);
            }
        }

        item.gameObject.SetActive(true);
        if (onGet != null)
        {
            onGet(item);
        }

        return item;
    }

    /// <summary>
    /// Takes the instance back for a later Get; hiding or moving it is left to onRelease.
    /// </summary>
    public void Release(T item)
    {
        if (onRelease != null)
        {
            onRelease(item);
        }

        released.Push(item);
    }
}
