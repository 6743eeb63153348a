using System;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The small UI components scenes and prefabs hold, each with its fields set as the scene sets them.</summary>
    public class UiComponentTests : MetaTest
    {
        static readonly byte[] s_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAAAAADRSSBWAAAAC0lEQVR4nGNgYAAAAAMAAbitOmMAAAAASUVORK5CYII=");

        static RectTransform Rect(string name, float width, float height = 100f, Transform parent = null)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        [Fact]
        public void PlacedPrefabsSitAtTheirHoldersOriginAndTheResourcesOneComesWithEachEnableAndGoesWithEachDisable()
        {
            ResourcesFolder("Ui/Badge.json", "{\"components\":[{\"$type\":\"UnityEngine.UI.Image\"}]}");
            var prefab = new GameObject("Sparkle");
            // The prefab's position (5,6,7) and scale 3 are not carried over: the placed copy sits
            // at zero with scale one.
            prefab.transform.localPosition = new Vector3(5, 6, 7);
            prefab.transform.localScale = Vector3.one * 3;
            var holder = SceneObject<PrefabPlacement>("Holder", "m_prefab", prefab);
            var placed = holder.transform.GetChild(0);
            Assert.Equal((Vector3.zero, Vector3.one), (placed.localPosition, placed.localScale));

            var target = Rect("Target", 100);
            // The target is scaled by 2, yet the badge keeps a local scale of one.
            target.localScale = Vector3.one * 2;
            var loader = SceneObject<UIPrefabLoader>("Loader", "targetRect", target, "prefabPathToInstantiate", "Ui/Badge");
            var badge = Assert.Single(target.Cast<Transform>());
            Assert.NotNull(badge.GetComponent<Image>());
            Assert.Equal((Vector3.zero, Vector3.one), (badge.localPosition, badge.localScale));
            // Disabling removes the badge by the next frame; enabling adds a new one at once.
            loader.enabled = false;
            PlayerLoop.Frame();
            Assert.Empty(target.Cast<Transform>());
            loader.enabled = true;
            Assert.Single(target.Cast<Transform>());
        }

        [Fact]
        public void ADelayedSpriteLoadsIntoItsImageOrElseItsRendererAndIsLetGoOnDisableOrOnDestroyAsSet()
        {
            ResourcesFolder("Art/Leaf.png", s_png);
            DelayedAsset Leaf() { var asset = new DelayedAsset(); Set(asset, "m_resourcePath", "Art/Leaf"); Set(asset, "m_assetTypeName", "UnityEngine.Sprite"); return asset; }
            var image = Wired<Image>("Image");
            var renderer = new GameObject("Renderer").AddComponent<SpriteRenderer>();
            // Both an image and a renderer are given: the image wins, and the renderer is filled
            // by the second loader.
            var intoImage = SceneObject<DelayedSpriteLoader>("IntoImage", "spriteReference", Leaf(), "m_imageToLoadSpriteIn", image, "m_spriteRendererToLoadSpriteIn", renderer);
            // With m_unloadOnDestroy set, disabling keeps the sprite; only destroying lets it go.
            var intoRenderer = SceneObject<DelayedSpriteLoader>("IntoRenderer", "spriteReference", Leaf(), "m_spriteRendererToLoadSpriteIn", renderer, "m_unloadOnDestroy", true);
            Assert.Equal((2, 1), ((int)image.sprite.rect.width, (int)image.sprite.rect.height));
            // Both loads of "Art/Leaf" hand back the same sprite object.
            Assert.Same(image.sprite, renderer.sprite);

            var first = image.sprite;
            intoImage.enabled = false;
            intoImage.enabled = true;
            Assert.NotSame(first, image.sprite); // let go on disable, loaded again
            var kept = renderer.sprite;
            intoRenderer.enabled = false;
            intoRenderer.enabled = true;
            Assert.Same(kept, renderer.sprite);
        }

        static (PageButtonHorizontalScroll, ScrollRect, Button, Button) Pages<T>(int pages, params object[] fieldThenValue) where T : PageButtonHorizontalScroll
        {
            var viewport = Rect("Viewport", 1000);
            // The content is pages × 1000 wide in a 1000 viewport, so it scrolls 1000 × (pages −
            // 1), and each page is 1/(pages − 1) of the normalized range.
            var content = Rect("Content", 1000 * pages, 100, viewport);
            content.pivot = new Vector2(0, 0.5f);
            content.anchoredPosition = new Vector2(-500, 0);
            for (int i = 0; i < pages; i++) Rect("Page" + i, 1000, 100, content);
            var scroll = SceneObject<ScrollRect>("Scroll");
            scroll.content = content;
            scroll.viewport = viewport;
            Button left = Wired<Button>("Left"), right = Wired<Button>("Right");
            var fields = new object[] { "m_scrollRect", scroll, "m_leftButton", left, "m_rightButton", right }.Concat(fieldThenValue).ToArray();
            var paging = Wired<T>("Paging", fields);
            // One frame lets the paging set its buttons for the first page.
            PlayerLoop.Frame();
            return (paging, scroll, left, right);
        }

        [Fact]
        public void PageButtonsScrollOnePageEachWayAndTheButtonAtAnEndIsOff()
        {
            var (paging, scroll, left, right) = Pages<PageButtonHorizontalScroll>(3);
            var pages = new System.Collections.Generic.List<int>();
            paging.OnPageScrollChanged += pages.Add;
            // The paging takes over the scrolling and leaves the ScrollRect disabled.
            Assert.Equal((false, true, false), (left.interactable, right.interactable, scroll.enabled));

            right.onClick.Invoke();
            // A predicate that never holds just runs the loop for that many frames.
            PlayerLoop.RunUntil(() => false, 20);
            // With three pages, one page right is 1000 of a 2000 range, or 0.5.
            Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 3);
            right.onClick.Invoke();
            // This second tap is made on the last page. It moves nothing and raises no page event,
            // so the events are 1, 2, 1.
            right.onClick.Invoke();
            PlayerLoop.RunUntil(() => false, 20);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 3);
            Assert.Equal((true, false), (left.interactable, right.interactable));
            left.onClick.Invoke();
            Assert.Equal(new[] { 1, 2, 1 }, pages);
        }

        [Fact]
        public void TheCarouselWrapsRoundItsItemsShowingItsFocusedOneLargerInTheMiddleAndHidingTheRest()
        {
            var items = Enumerable.Range(0, 5).Select(i => Rect("Item" + i, 100)).ToArray();
            // Slots sit at x −300, 0 and 300, and the middle one holds the focused item.
            var slots = Enumerable.Range(0, 3).Select(i => { var slot = Rect("Slot" + i, 100); slot.anchoredPosition = new Vector2(300 * (i - 1), 0); return slot; }).ToArray();
            var hidden = Rect("Hidden", 100);
            hidden.anchoredPosition = new Vector2(0, -1000);
            var (carousel, _, left, right) = Pages<PageButtonHorizontalScrollCarousel>(1, "m_Items", items, "m_Containers", slots, "m_HiddenContainer", hidden);
            Assert.True(left.interactable && right.interactable);

            // Left from item 0 wraps to item 4. Items 3, 4 and 0 fill the slots at −300, 0 and
            // 300, with item 4 at scale 1 and its neighbours at 0.6. Items 1 and 2 go to the
            // hidden container at y −1000.
            left.onClick.Invoke();
            PlayerLoop.RunUntil(() => false, 20);
            Assert.Equal(new[] { true, false, false, true, true }, items.Select(i => i.gameObject.activeSelf));
            Assert.Equal(new[] { 300f, 0f, 0f, -300f, 0f }, items.Select(i => i.anchoredPosition.x));
            Assert.Equal(new[] { 0.6f, 1f }, new[] { items[3].localScale.x, items[4].localScale.x });
            Assert.Equal(-1000f, items[1].anchoredPosition.y);

            right.onClick.Invoke();
            // Two steps right from item 4 wrap past 0 and focus item 1, showing items 0, 1 and 2.
            right.onClick.Invoke();
            PlayerLoop.RunUntil(() => false, 20);
            Assert.Equal(new[] { true, true, true, false, false }, items.Select(i => i.gameObject.activeSelf));
            Assert.Equal(1f, items[1].localScale.x);
        }

        [Fact]
        public void AScaledLabelTakesThePreferredWidthOverItsOwnWithinItsLimitsEachFrame()
        {
            var label = Rect("Label", 100);
            // The label is inactive while m_preferredWidth is set, so the component first runs
            // with that value.
            label.gameObject.SetActive(false);
            Set(label.gameObject.AddComponent<ScaleToPreferredWidth>(), "m_preferredWidth", 110f);
            label.gameObject.SetActive(true);
            PlayerLoop.Frame();
            // A preferred width of 110 over its own width of 100 gives 1.1.
            Assert.Equal(1.1f, label.localScale.x, 4);
            label.sizeDelta = new Vector2(200, 100);
            PlayerLoop.Frame();
            // 110 / 200 = 0.55, raised to the lower limit of 0.8 on both axes.
            Assert.Equal((0.8f, 0.8f), (label.localScale.x, label.localScale.y));
            label.sizeDelta = new Vector2(50, 100);
            PlayerLoop.Frame();
            // 110 / 50 = 2.2, cut to the upper limit of 1.2.
            Assert.Equal(1.2f, label.localScale.x);
        }

        [Fact]
        public void ASortingLayerSetsItsRendererOrEveryActiveRendererBelowAndKeepsThemSoWhenToldTo()
        {
            var figure = new GameObject("Figure");
            figure.SetActive(false);
            var renderer = figure.AddComponent<SpriteRenderer>();
            renderer.sortingLayerName = "Background";
            renderer.sortingOrder = 9;
            var layer = figure.AddComponent<SortingLayer>();
            // Only the order is set, and the renderer's 9 becomes 2.
            Set(layer, "m_sortingOrder", 2);
            figure.SetActive(true);
            Assert.Equal(("Background", 2), (renderer.sortingLayerName, renderer.sortingOrder)); // no layer named: the renderer keeps its own
            layer.sortingLayerName = "OnTop";
            Assert.Equal("OnTop", renderer.sortingLayerName);

            var group = new GameObject("Group");
            group.SetActive(false);
            MeshRenderer Child(string name, bool active)
            {
                var child = new GameObject(name);
                child.transform.SetParent(group.transform, false);
                child.SetActive(active);
                var meshRenderer = child.AddComponent<MeshRenderer>();
                meshRenderer.sortingLayerName = "Background";
                return meshRenderer;
            }
            MeshRenderer shown = Child("Shown", true), off = Child("Off", false);
            var all = group.AddComponent<SortingLayer>();
            Set(all, "m_sortingLayerName", "Foreground");
            all.applyToHierarchy = true;
            group.SetActive(true);
            // Only renderers that are active when the component starts are changed, so the
            // inactive child keeps Background.
            Assert.Equal(("Foreground", "Background"), (shown.sortingLayerName, off.sortingLayerName));
            shown.sortingLayerName = "Default";
            // Without executeOnUpdate, a change made after start stays.
            PlayerLoop.Frame();
            Assert.Equal("Default", shown.sortingLayerName);
            all.executeOnUpdate = true;
            PlayerLoop.Frame();
            Assert.Equal("Foreground", shown.sortingLayerName);
        }

        [Fact]
        public void AShakeMovesEveryShakingCameraAfterItsDelayPunchesItsViewThenDiesAwayBackToRest()
        {
            var camera = MainCamera();
            camera.fieldOfView = 60;
            camera.transform.position = new Vector3(1, 2, -10);
            var shake = camera.gameObject.AddComponent<ScreenShake>();
            PlayerLoop.Frame();
            // A zero-strength shake comes before a real one; the checks follow only the second.
            ScreenShake.Screenshake(0);
            ScreenShake.Screenshake(0.5f, 0.2f);
            // Nothing moves for the first ten frames; by frame fifteen the shake has begun.
            PlayerLoop.RunUntil(() => false, 10);
            Assert.Equal((new Vector3(1, 2, -10), 60f), (camera.transform.position, camera.fieldOfView));

            PlayerLoop.RunUntil(() => false, 5);
            Assert.NotEqual(new Vector3(1, 2, -10), camera.transform.position);
            // While shaking, the view widens from 60 to between 61 and 62.5.
            Assert.InRange(camera.fieldOfView, 61f, 62.5f);
            // The component disables itself when the shake dies away, with position, view and
            // rotation back at rest.
            Assert.True(PlayerLoop.RunUntil(() => !shake.enabled, 40));
            Assert.Equal((new Vector3(1, 2, -10), 60f), (camera.transform.position, camera.fieldOfView));
            Assert.Equal(Quaternion.identity, camera.transform.rotation);
        }

        [Fact]
        public void APooledEffectGoesBackToItsPoolAfterItsTimeAndIsUsedAgain()
        {
            var prefab = new GameObject("Burst");
            prefab.SetActive(false);
            Set(prefab.AddComponent<PoolObjectAfterTime>(), "m_timeToDestroy", 0.5f);
            var burst = PoolManager.GetInstance(prefab);
            Assert.True(burst.activeSelf);
            // Its 0.5 s ends between frame 25 and frame 35 of the loop.
            Assert.False(PlayerLoop.RunUntil(() => !burst.activeSelf, 25));
            Assert.True(PlayerLoop.RunUntil(() => !burst.activeSelf, 10));
            // The pool hands back the same object, and its timer starts again.
            Assert.Same(burst, PoolManager.GetInstance(prefab));
            Assert.True(PlayerLoop.RunUntil(() => !burst.activeSelf, 35));
        }

        [Fact]
        public void TheVillageHudSlidesAwayWhileTheViewIsDraggedOrHeldAndComesBackASecondAfterUnlessKeptShown()
        {
            RectTransform top = Rect("Top", 100), bottom = Rect("Bottom", 100);
            var group = new GameObject("Fading").AddComponent<CanvasGroup>();
            var hider = Wired<CollectionHudHider>("HudHider", "m_topHud", new[] { top }, "m_bottomHud", new[] { bottom }, "m_canvasGroups", new[] { group });
            PlayerLoop.RunUntil(() => false, 5);
            Assert.Equal((0f, 0f, 1f), (top.anchoredPosition.y, bottom.anchoredPosition.y, group.alpha));

            hider.BeginDragOfCollectionScreen();
            PlayerLoop.RunUntil(() => false, 60);
            // Dragging slides the top HUD up by 235 and the bottom HUD down by 235, while the
            // groups fade to 0.
            Assert.Equal(235f, top.anchoredPosition.y, 0);
            Assert.Equal(-235f, bottom.anchoredPosition.y, 0);
            Assert.Equal(0f, group.alpha, 2);
            hider.EndDragOfCollectionScreen();
            // After the drag ends, the HUD stays away for at least 55 frames and is back within 60
            // more.
            PlayerLoop.RunUntil(() => false, 55);
            Assert.Equal(235f, top.anchoredPosition.y, 0);
            PlayerLoop.RunUntil(() => false, 60);
            Assert.Equal((0f, 1f), ((float)Math.Round(top.anchoredPosition.y), (float)Math.Round(group.alpha, 2)));

            hider.OnPointerDown();
            // A press starts hiding only after a delay: the HUD is still at 0 after 10 frames and
            // on its way out 30 frames later.
            PlayerLoop.RunUntil(() => false, 10);
            Assert.Equal(0f, top.anchoredPosition.y, 0);
            PlayerLoop.RunUntil(() => false, 30);
            Assert.InRange(top.anchoredPosition.y, 100f, 235f);
            hider.OnPointerUp();

            CollectionHudHider.IsForceActive = true;
            hider.BeginDragOfCollectionScreen();
            PlayerLoop.RunUntil(() => false, 60);
            // While IsForceActive is set, a drag leaves the HUD in place.
            Assert.Equal(0f, top.anchoredPosition.y, 0);
        }
    }
}
