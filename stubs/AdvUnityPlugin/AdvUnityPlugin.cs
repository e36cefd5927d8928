// Stand-in for the AdvUnityPlugin plug-in. FriendApprovalBanner imports AdvUnityPlugin.Safety and
// uses nothing from it; this only makes the namespace exist.
namespace AdvUnityPlugin.Safety
{
	internal static class Namespace { }
}
