using UnityEngine;

/// <summary>
/// A tower effect that can be aimed at an entity.
/// </summary>
public interface ITE_Target
{
    MonoBehaviour Target { get; set; }
}
