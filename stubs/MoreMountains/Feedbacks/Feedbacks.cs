// Stand-in for the MoreMountains Feedbacks library (MoreMountains.Feedbacks): only imported by the game, nothing in it is used.
namespace MoreMountains.Feedbacks
{
}
