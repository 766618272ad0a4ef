// Stand-in for the Unity engine: UnityEngine.Playables (PlayableDirector, inert, storing what is set).
namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        None = 2,
    }

    public class PlayableDirector : Behaviour
    {
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
    }
}
