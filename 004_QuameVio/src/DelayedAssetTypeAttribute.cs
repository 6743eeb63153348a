using System;
using UnityEngine;

/// <summary>
/// Names the asset type a DelayedAsset field refers to.
/// </summary>
public class DelayedAssetTypeAttribute : PropertyAttribute
{
	public readonly Type assetType;

	public DelayedAssetTypeAttribute(Type assetType)
	{
		this.assetType = assetType;
	}
}
