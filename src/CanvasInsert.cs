/*
 * Component whose only method, Start, is empty; it adds no behaviour.
 */
using UnityEngine;

public class CanvasInsert : MonoBehaviour
{
	public void Start()
	{
	}
}
