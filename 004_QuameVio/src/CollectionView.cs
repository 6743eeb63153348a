/*
 * Drives the collection screen's full-screen background and a black overlay used to fade between
 * states. The view model raises three events (new background, fade to black, fade from black), and
 * BindToView hooks each one to a handler here that starts the work and invokes the supplied
 * callback when it ends. A background change first drops the current texture and, on the
 * non-instant path, waits for unused assets to unload. It then loads the location's texture from
 * Resources or, failing that, from a downloaded platform-specific asset bundle.
 * CurrentBackgroundTexture holds the texture now shown on the RawImage, and it is unloaded when
 * the view is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using QuameVio.Lannodex;
using QuameVio.ServerService;

public class CollectionView : BaseView<ICollectionViewModel>
{
	/// <summary>
	/// Base name of the downloaded bundle that holds backgrounds not found under Resources; the
	/// active platform is appended, so platform P gives "cdn-collection-bg-textures.P".
	/// </summary>
	private const string COLLECTION_BG_ASSET_BUNDLE_NAME = "cdn-collection-bg-textures";

	[SerializeField]
	private CollectionViewModel m_viewModel;

	[SerializeField]
	private RawImage m_backgroundRawImage;

	[SerializeField]
	private Image m_blackoutImage;
	/// <summary>
	/// Duration of each fade in seconds, measured with Time.time; with the default 0.25, the loop
	/// updates alpha on every frame within a quarter second of its start.
	/// </summary>
	[SerializeField]
	private float m_blackoutFadeSeconds = 0.25f;

	/// <summary>
	/// The texture currently on m_backgroundRawImage, set by both load paths and cleared before
	/// each change; it is null when nothing is loaded or loading failed.
	/// </summary>
	private Texture2D CurrentBackgroundTexture;

	private void Start()
	{
		ViewModel = m_viewModel;
		// The overlay starts disabled and fully transparent, so the screen stays visible until a
		// fade is requested.
		m_blackoutImage.enabled = false;
		m_blackoutImage.color = new Color(0f, 0f, 0f, 0f);
	}

	private void OnDestroy()
	{
		// Only the last loaded texture is released here; earlier ones were dropped when the
		// background changed.
		if (CurrentBackgroundTexture != null)
			Resources.UnloadAsset(CurrentBackgroundTexture);
	}

	protected override void RefreshView()
	{

	}

	protected override void RefreshProperty(string key)
	{

	}

	protected override void BindToView(ICollectionViewModel viewModel)
	{
		base.BindToView(viewModel);
		if (null != viewModel)
		{
			// Removing each handler before adding it keeps a second bind to the same view model
			// from subscribing twice, which would run every load or fade twice.
			viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
			viewModel.NewBackgroundAction += HandleNewBackgroundRequest;

			viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
			viewModel.FadeToBlackRequested += HandleFadeToBlackRequested;

			viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
			viewModel.FadeFromBlackRequested += HandleFadeFromBlackRequested;
		}
	}

	private void HandleFadeFromBlackRequested(Action finishedCallback)
	{
		StartCoroutine(FadeFromBlack(finishedCallback));
	}

	private void HandleFadeToBlackRequested(Action finishedCallback)
	{
		StartCoroutine(FadeToBlack(finishedCallback));
	}

	/// <summary>
	/// Mirrors BindToView, so an unbound view model no longer drives this view.
	/// </summary>
	protected override void UnbindFromView(ICollectionViewModel viewModel)
	{
		if (null != viewModel)
		{
			viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
			viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
			viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
		}
	}

	private void HandleNewBackgroundRequest(string newLocationId, bool isInstant, Action finishedCallback)
	{
		// The instant path loads synchronously in this frame, skips the unload wait and calls back
		// right away; the other path spreads the work over frames. Only this path checks the
		// callback for null.
		if (isInstant)
		{
			ChangeBackground(newLocationId);
			if (null != finishedCallback)
				finishedCallback.Dispatch();
		}
		else
			StartCoroutine(BackgroundChangeRoutine(newLocationId, isInstant, finishedCallback));
	}

	private IEnumerator BackgroundChangeRoutine(string newLocationId, bool isInstant, Action finishedCallback)
	{
		// Each early exit still dispatches the callback, so whoever waits on it is released even
		// when no background could be shown.
		if (null == m_backgroundRawImage)
		{
			LogIt.Error(this, "null m_backgroundRawImage");
			finishedCallback.Dispatch();
			yield break;
		}

		CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(newLocationId);
		if (!locationData.HasValue)
		{
			LogIt.Error(this, "Cannot find CollectionLocationData for newLocationId " + newLocationId);
			finishedCallback.Dispatch();
			yield break;
		}

		CollectionLocationData lData = locationData.Value;

		// The old texture is detached from the RawImage and the reference dropped before loading,
		// so nothing points at it when unused assets are unloaded.
		if (null != CurrentBackgroundTexture && null != m_backgroundRawImage.texture)
		{
			if (m_backgroundRawImage.texture != CurrentBackgroundTexture)
				LogIt.Error(this, "How are we showing a background texture that isn't CurrentBackgroundTexture?");

			m_backgroundRawImage.texture = null;

			LogIt.Garth(this, "Destroying CurrentBackgroundTexture. Did this unload memory?");
			CurrentBackgroundTexture = null;

			// HandleNewBackgroundRequest starts this routine only with isInstant false, so on that
			// path the unload is always awaited.
			if (!isInstant)
			{
				AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();

				yield return unloadOperation;
			}
		}

		string textureFilename = lData.TextureFilename;

		if (string.IsNullOrEmpty(textureFilename))
		{
			LogIt.Error(this, "null or empty textureFilename");
			finishedCallback.Dispatch();
			yield break;
		}

		// The callback fires only after loading finishes, whether or not a texture was found.
		if (!isInstant)
			yield return AsyncLoadBackground(textureFilename);
		else
			LoadBackground(textureFilename);

		finishedCallback.Dispatch();
	}

	/// <summary>
	/// Synchronous counterpart of BackgroundChangeRoutine for the instant path: it does the same
	/// lookup and release of the old texture, but has no unload wait and no empty-filename check.
	/// </summary>
	private void ChangeBackground(string newLocationId)
	{
		CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(newLocationId);
		if (!locationData.HasValue)
		{
			LogIt.Error(this, "Cannot find CollectionLocationData for newLocationId " + newLocationId);
			return;
		}

		CollectionLocationData lData = locationData.Value;

		if (null != CurrentBackgroundTexture && null != m_backgroundRawImage.texture)
		{
			m_backgroundRawImage.texture = null;
			CurrentBackgroundTexture = null;
		}

		string textureFilename = lData.TextureFilename;

		LoadBackground(textureFilename);
	}

	private IEnumerator AsyncLoadBackground(string textureFileName)
	{
		// Resources is tried first with the path "CollectionBackgrounds/<name>"; the bundle below
		// is consulted only when that yields no Texture2D.
		ResourceRequest textureRequest = Resources.LoadAsync<Texture2D>("CollectionBackgrounds/" + textureFileName);
		yield return textureRequest;
		CurrentBackgroundTexture = textureRequest.asset as Texture2D;

		if (null == CurrentBackgroundTexture)
		{
			string platform = AssetBundleUtility.GetActivePlatform();
			string platformSpecificFileName = COLLECTION_BG_ASSET_BUNDLE_NAME + "." + platform;

			// The bundle file comes from DownloadManager's downloaded-file path; if loading it
			// yields null, the texture stays null and the error below is logged.
			string assetBundlePath = DownloadManager.Instance.GetDownloadedFilePath(platformSpecificFileName);

			var assetBundle = AssetBundleManager.LoadFromFile(assetBundlePath);

			if (null != assetBundle)
			{
				var asyncOpLoadTexture = assetBundle.LoadAssetAsync<Texture2D>(textureFileName);

				yield return asyncOpLoadTexture;
				CurrentBackgroundTexture = asyncOpLoadTexture.asset as Texture2D;
			}
		}

		if (null == CurrentBackgroundTexture)
			LogIt.Error(this, "null CurrentBackgroundTexture");

		// This assignment happens even when the texture is null, which leaves the RawImage with no
		// texture.
		m_backgroundRawImage.texture = CurrentBackgroundTexture;
	}

	private void LoadBackground(string textureFileName)
	{
		CurrentBackgroundTexture = Resources.Load<Texture2D>("CollectionBackgrounds/" + textureFileName);

		if (null == CurrentBackgroundTexture)
		{
			string platform = AssetBundleUtility.GetActivePlatform();
			string platformSpecificFileName = COLLECTION_BG_ASSET_BUNDLE_NAME + "." + platform;

			string assetBundlePath = DownloadManager.Instance.GetDownloadedFilePath(platformSpecificFileName);

			var assetBundle = AssetBundleManager.LoadFromFile(assetBundlePath);

			if (null != assetBundle)
				CurrentBackgroundTexture = assetBundle.LoadAsset<Texture2D>(textureFileName);
		}

		if (null == CurrentBackgroundTexture)
			LogIt.Error(this, "null CurrentBackgroundTexture");

		m_backgroundRawImage.texture = CurrentBackgroundTexture;
	}

	public IEnumerator FadeToBlack(Action finishedCallback)
	{
		// The overlay is enabled at alpha 0 and shown for one frame before timing starts, so the
		// fade begins from a transparent but active overlay.
		float alpha = 0f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
		m_blackoutImage.enabled = true;

		yield return null;

		float startTime = Time.time;
		// Alpha is recomputed each frame from elapsed time rather than accumulated, so the frame
		// rate changes only the smoothness of the fade, not its duration.
		while (Time.time < startTime + m_blackoutFadeSeconds)
		{
			float elapsedTime = Time.time - startTime;

			alpha = Interpolate.EaseInOutSine(0f, 1f, elapsedTime, m_blackoutFadeSeconds);
			m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);

			yield return null;
		}

		// The last loop frame can end short of full opacity, so alpha is forced to 1 and held for
		// one frame before the callback.
		alpha = 1f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);

		yield return null;

		finishedCallback.Dispatch();
	}

	public IEnumerator FadeFromBlack(Action finishedCallback)
	{
		float alpha = 1f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
		m_blackoutImage.enabled = true;

		yield return null;

		float startTime = Time.time;
		while (Time.time < startTime + m_blackoutFadeSeconds)
		{
			float elapsedTime = Time.time - startTime;

			alpha = Interpolate.EaseInOutSine(1f, -1f, elapsedTime, m_blackoutFadeSeconds);
			m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);

			yield return null;
		}

		// Alpha is forced to 0 after the loop, and then the overlay is disabled so it no longer
		// draws over the screen.
		alpha = 0f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);

		m_blackoutImage.enabled = false;
		yield return null;

		finishedCallback.Dispatch();
	}
}
