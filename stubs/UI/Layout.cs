// Stand-in for the Unity engine: UI layout (LayoutGroup, GridLayoutGroup, LayoutElement); no layout pass is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
    }

    // The tower shop's grid; no layout pass is run, so its children stay where they are.
    public class GridLayoutGroup : LayoutGroup
    {
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;

        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public float flexibleHeight { get { return m_FlexibleHeight; } }
    }
}
