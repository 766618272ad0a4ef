/*
 * Each frame, grows the background's top edge by the gap between the text's preferred and current
 * height.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechSizer : MonoBehaviour
{
	public Text Text;

	public void Update()
	{
		RectTransform bg = (RectTransform)transform;
		RectTransform txt = (RectTransform)Text.transform;
		Vector2 add = new Vector2(0, Text.preferredHeight - txt.rect.height);
		bg.offsetMax += add;
	}
}
