// Named by `using Stage_Interfaces;` in UIGame.cs; nothing in src uses a type from it.
namespace Stage_Interfaces
{
}
