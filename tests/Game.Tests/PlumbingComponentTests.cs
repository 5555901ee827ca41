/*
 * Checks single components on bare GameObjects, driving Unity's updates with FrameDriver. The
 * constructor and Dispose both reset FrameDriver so frames and state from one case do not carry
 * into the next. Covered are data binders following a BindableObject and the non-breaking-space
 * text components. So are the rectangular raycast filter, ear-clipping triangulation and
 * breadcrumbs read from a ring. The rest are camera, map and label placement, tab pages, and the
 * log line left by a failed dictionary read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DuloGames.UI;
using Hope.Client;
using Peppermint.DataBinding;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The plumbing's components and helpers, each set up as a scene would hold it.</summary>
    public class PlumbingComponentTests : IDisposable
    {
        public PlumbingComponentTests()
        {
            FrameDriver.Reset();
        }

        public void Dispose()
        {
            FrameDriver.Reset();
        }

        /// <summary>
        /// SetProperty raises change notifications, which let the binders update as soon as a
        /// property is assigned.
        /// </summary>
        private class Source : BindableObject
        {
            private float _fill;
            public float Fill { get => _fill; set => SetProperty(ref _fill, value); }
            private Color _tint;
            public Color Tint { get => _tint; set => SetProperty(ref _tint, value); }
            private bool _on;
            public bool On { get => _on; set => SetProperty(ref _on, value); }
        }

        [Fact]
        public void BindersFollowTheirSource()
        {
            var source = new Source { Fill = 0.25f, Tint = Color.red };
            var root = new GameObject("root");
            root.AddComponent<DataContext>().Source = source;
            var bar = new GameObject("bar");
            bar.transform.SetParent(root.transform);
            var image = bar.AddComponent<Image>();
            bar.AddComponent<FillAmountBinder>().path = "Fill";
            bar.AddComponent<ColorBinder>().path = "Tint";
            var buttons = new[] { new GameObject("a").AddComponent<Button>(), new GameObject("b").AddComponent<Button>() };
            var interactable = bar.AddComponent<InteractableBinder>();
            interactable.path = "On";
            interactable.targets = buttons;
            // One frame lets the binders find the parent's DataContext and apply the first values.
            FrameDriver.RunFrames(1);
            Assert.Equal(0.25f, image.fillAmount);
            Assert.Equal(Color.red, image.color);
            Assert.All(buttons, p => Assert.False(p.interactable));

            source.Fill = 1.4f;
            source.Tint = Color.white;
            source.On = true;
            // The 1.4 fill reads back as 1, and all three changes apply without running another
            // frame.
            Assert.Equal(1f, image.fillAmount);
            Assert.Equal(Color.white, image.color);
            Assert.All(buttons, p => Assert.True(p.interactable));

            // The later source replaces the first under the same name.
            BindingHelper.AddSource("Source", new Source());
            BindingHelper.AddSource("Source", source);
            Assert.Same(source, BindingManager.Instance.GetSource("Source"));
        }

        [Fact]
        public void TextsKeepTheirWordsTogether()
        {
            var text = new GameObject("text").AddComponent<Text>();
            text.gameObject.AddComponent<NonBreakingSpaceTextComponent>();
            var tmp = new GameObject("tmp").AddComponent<TMP_Text>();
            tmp.gameObject.AddComponent<NonBreakingSpaceTextMeshProComponent>();
            // Ordinary spaces are swapped for U+00A0 as the text is assigned, for both Text and
            // TMP_Text.
            text.text = "长安 城 外";
            tmp.text = "a b";
            Assert.Equal("长安\u00A0城\u00A0外", text.text);
            Assert.Equal("a\u00A0b", tmp.text);
        }

        [Fact]
        public void TheRaycastFilterAcceptsOnlyItsScaledBorderedRectangle()
        {
            // A RectTransform is needed because the filter works from its size.
            var go = new GameObject("filter", typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
            var filter = go.AddComponent<UIRectangularRaycastFilter>();
            filter.scaleX = 0.5f;
            filter.borders = new RectOffset { left = 10, right = 10 };
            // Width 200 scaled to 100 and less 20 of borders: x from -40 to 40.
            Assert.Equal(new Rect(-40, -50, 80, 100), filter.scaledRect);
            Assert.True(filter.IsRaycastLocationValid(new Vector2(39, 0), null));
            // 45 lies beyond the right edge at 40.
            Assert.False(filter.IsRaycastLocationValid(new Vector2(45, 0), null));
            filter.enabled = false;
            // A disabled filter accepts any point.
            Assert.True(filter.IsRaycastLocationValid(new Vector2(90, 0), null));
        }

        [Fact]
        public void TheTriangulatorClipsEarsInEitherWinding()
        {
            var square = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            var triangles = new Triangulator(square).Triangulate();
            // The unit square yields two triangles, six indices that use all four corners.
            Assert.Equal(6, triangles.Length);
            Assert.Equal(new[] { 0, 1, 2, 3 }, triangles.Distinct().OrderBy(p => p));
            // The reversed, opposite winding also yields two triangles.
            Assert.Equal(6, new Triangulator(square.Reverse().ToArray()).Triangulate().Length);
            // Two points cannot form a triangle, so nothing is returned.
            Assert.Empty(new Triangulator(square.Take(2).ToArray()).Triangulate());
        }

        [Fact]
        public void BreadcrumbsAreReadFromTheRingOldestFirst()
        {
            // Each breadcrumb's timestamp field holds its ring index, so the read order can be
            // checked by value.
            var ring = Enumerable.Range(0, Breadcrumb.MaxBreadcrumbs).Select(p => new Breadcrumb(p.ToString(), "")).ToArray();
            var crumbs = Breadcrumb.CombineBreadcrumbs(ring, 5, 10);
            // Reading 10 entries with index 5 starts 10 slots back, wrapping to 95, and runs
            // oldest first up to 4.
            Assert.Equal(new[] { "95", "96", "97", "98", "99", "0", "1", "2", "3", "4" }, crumbs.Select(p => p.timestamp));
            var report = new SentryExceptionEvent("NullReferenceException", "boom", crumbs, new List<StackTraceSpec>());
            // The report wraps the message as its one exception value.
            Assert.Equal("boom", report.exception.values.Single().value);
        }

        [Fact]
        public void SceneHoldersPlaceTheMapTheLabelAndTheCameras()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            var ui = new GameObject("ui camera").AddComponent<Camera>();
            ui.gameObject.tag = "UI Camera";
            // Creating CameraManager finds both cameras by their tags.
            new GameObject("cameras").AddComponent<CameraManager>();
            Assert.Same(camera, CameraManager.MainCamera);
            Assert.Same(ui, CameraManager.UiCamera);

            var map = new GameObject("map");
            var sprite = map.AddComponent<SpriteRenderer>();
            // The sprite is 2050 by 1020 pixels with a centre pivot, 20.5 by 10.2 units at the
            // default 100 pixels per unit.
            sprite.sprite = Sprite.Create(new Texture2D(0, 0), new Rect(0, 0, 2050, 1020), new Vector2(0.5f, 0.5f));
            var clientMap = map.AddComponent<ClientMap>();
            clientMap.SpriteRenderer = sprite;
            clientMap.Init();
            Assert.Equal(new Vector2(20, 10), clientMap.Size);
            // Size comes out in whole units, 20 by 10, while the position is half of 20.5 by 10.2,
            // putting the map's lower-left corner at the origin.
            Assert.Equal(new Vector3(10.25f, 5.1f, 0), map.transform.position);

            var clamp = new GameObject("hero").AddComponent<ClampText>();
            clamp.nameLable = new GameObject("name").AddComponent<Text>();
            clamp.transform.position = new Vector3(1.004f, 0, 0);
            // After a frame the label is moved to a screen position worked out from the hero's
            // world position.
            FrameDriver.RunFrames(1);
            Assert.Equal(new Vector3(1068, 540, 50), clamp.nameLable.transform.position);
        }

        [Fact]
        public void TabsShowOnlyTheChosenPage()
        {
            var panel = new GameObject("tabs").AddComponent<PanelTab>();
            panel.TitleText = new GameObject("title").AddComponent<Text>();
            PanelTab.Page Page(string name)
            {
                var button = new GameObject(name).AddComponent<Button>();
                button.transform.SetParent(panel.transform);
                return new PanelTab.Page { PageName = name, Btn = button, ItemList = new List<GameObject> { new GameObject(name + " items") } };
            }
            panel.Pages = new List<PanelTab.Page> { Page("加点"), Page("属性") };
            var changed = new List<string>();
            panel.OnPageChanged = p => changed.Add(p.PageName);
            // The first frame selects the first page and shows its name as the title.
            FrameDriver.RunFrames(1);
            Assert.Equal("加点", panel.TitleText.text);

            panel.Pages[1].Btn.onClick.Invoke();
            // OnPageChanged fires for the first page at start and again for the click.
            Assert.Equal(new[] { "加点", "属性" }, changed);
            Assert.Equal("属性", panel.TitleText.text);
            Assert.Equal(new[] { false, true }, panel.Pages.Select(p => p.ItemList[0].activeSelf));
            // Only the chosen page's items are active, and its own button is made
            // non-interactable.
            Assert.Equal(new[] { true, false }, panel.Pages.Select(p => p.Btn.interactable));
        }

        [Fact]
        public void AFailedReadLogsTheStoredType()
        {
            var log = new List<string>();
            Application.LogCallback onLog = (condition, stack, type) => log.Add(condition);
            Application.logMessageReceived += onLog;
            try
            {
                var dic = new Dictionary<byte, object> { { 1, "12" } };
                // "12" is stored as a string, so reading it as int fails and logs the key and the
                // stored type.
                Assert.False(dic.TryReadDic(1, out int value));
                Assert.False(dic.TryReadDic(2, out string missing));
                Assert.Contains(log, p => p.Contains("key=1,ValueType=System.String"));
                // A missing key fails without logging, so the single line comes from the type
                // mismatch.
                Assert.Single(log);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
