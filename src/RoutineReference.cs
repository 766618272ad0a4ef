using System;
using UnityEngine;

/// <summary>
/// Inspector handle to a routine file.
/// </summary>
[Serializable]
public class RoutineReference
{
    public TextAsset Asset;
}
