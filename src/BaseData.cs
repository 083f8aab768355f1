/*
 * Base asset type that adds a Name field, which defaults to an empty string.
 */
using FullInspector;
using UnityEngine;

public class BaseData : BaseScriptableObject
{
    public string Name = string.Empty;
}
