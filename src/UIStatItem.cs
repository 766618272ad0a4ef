/*
 * Shades each row by position: even sibling index white, odd black, keeping the image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStatItem : MonoBehaviour
{
    public Text TXT_Label;
    public Text TXT_Value;

    public void Awake()
    {
        Image img = GetComponent<Image>();
        img.color = (transform.GetSiblingIndex() % 2 == 0 ? Color.white : Color.black).SetA(img.color.a);
    }
}
