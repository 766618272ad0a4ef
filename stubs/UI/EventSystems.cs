// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, pointer handler interfaces, event data).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's UIBehaviour also has virtual Awake, OnDisable and OnDestroy; here only OnEnable.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }
}
