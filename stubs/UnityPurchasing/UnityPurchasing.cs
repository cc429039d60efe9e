// Stand-in for Unity IAP (UnityEngine.Purchasing): the namespace the game imports; it uses nothing from it.
namespace UnityEngine.Purchasing
{
}
