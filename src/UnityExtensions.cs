// Named by `using UnityExtensions;` in Repeater.cs; nothing in src uses a type from it.
namespace UnityExtensions
{
}
