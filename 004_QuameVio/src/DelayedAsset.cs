using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A reference to an asset under Resources that is loaded only when asked for, so it takes no
/// memory until then, and can be unloaded again.
/// </summary>
[Serializable]
public class DelayedAsset
{
	[SerializeField]
	private string m_resourcePath;

	/// <summary>
	/// The asset's type, recorded from the field's DelayedAssetTypeAttribute.
	/// </summary>
	[SerializeField]
	private string m_assetTypeName;

	private Object m_asset;

	public Object Load()
	{
		if (m_asset == null && !string.IsNullOrEmpty(m_resourcePath))
		{
			Type assetType = string.IsNullOrEmpty(m_assetTypeName) ? null : Type.GetType(m_assetTypeName);
			m_asset = Resources.Load(m_resourcePath, assetType ?? typeof(Object));
		}

		return m_asset;
	}

	public void Unload()
	{
		if (m_asset != null)
		{
			Resources.UnloadAsset(m_asset);
			m_asset = null;
		}
	}
}
