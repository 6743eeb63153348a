/*
 * Small interfaces for reaching Spine parts through a component: its animation state, skeleton
 * data asset, renderer, or skeleton component. ISkeletonAnimation adds three bone-update events,
 * each an UpdateBonesDelegate.
 */
using Spine;

namespace Spine.Unity {
	public interface IAnimationStateComponent {
		AnimationState AnimationState { get; }
	}

	public interface IHasSkeletonDataAsset {
		SkeletonDataAsset SkeletonDataAsset { get; }
	}

	public interface IHasSkeletonRenderer {
		SkeletonRenderer SkeletonRenderer { get; }
	}

	public interface IHasSkeletonComponent {
		ISkeletonComponent SkeletonComponent { get; }
	}

	/// <summary>
	/// Interface to indirectly reference animatable Spine components.</summary>
	public interface ISkeletonComponent {
		SkeletonDataAsset SkeletonDataAsset { get; }
		Skeleton Skeleton { get; }
	}

	/// <summary>
	/// Interface to indirectly reference animated Spine components.</summary>
	public interface ISkeletonAnimation {
		event UpdateBonesDelegate UpdateLocal;
		event UpdateBonesDelegate UpdateWorld;
		event UpdateBonesDelegate UpdateComplete;
		Skeleton Skeleton { get; }
	}

	/// <summary>
	/// Handlers receive the ISkeletonAnimation that raised the event, so one handler can serve
	/// several components.
	/// </summary>
	public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);
}
