// Stand-in for the publisher's SDK (TabTale PSDK): the ads plugin namespace, imported by the game with nothing used from it.
namespace TabTale.Plugins.Ads
{
}
