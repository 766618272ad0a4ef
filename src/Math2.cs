// Named by `using Math2;` in Track.cs, Track3D.cs and TrackMesh.cs; nothing in src uses a type from it.
namespace Math2
{
}
