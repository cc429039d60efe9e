// Stand-in for the FPTools library: the namespace the game imports; it uses nothing from it.
namespace FPTools
{
}
