/*
 * Tests of the SpaceRanger scene components, each built by hand inside a scene frame placed on the
 * running game's root. InScene builds that 400×400 frame and confines input to it, Frames runs a
 * given number of game frames, and AddAnimation adds a marker plus a stopping end marker so that
 * animations finish by themselves. The tests cover tap-triggered animations, render sorting by
 * height, descendant visibility and tilt parallax. They drive the components through taps, frames,
 * the render chain or the accelerometer input, then read node state.
 */
using System;
using System.Collections.Generic;
using Lime;
using SpaceRanger;
using SpaceRanger.Components;
using Xunit;

namespace Match.Tests
{
	/// <summary>
	/// The scene components of SpaceRanger, in a scene laid in the running game's world (on top,
	/// taking the input as a dialog does) and driven by its frames and taps.
	/// </summary>
	[Collection(Game.Collection)]
	public class SpaceRangerComponentTests
	{
		static void Frames(int count)
		{
			var left = count;
			// The condition turns true on its count+1-th evaluation: for a count of 2 it reads 2,
			// then 1, then 0.
			Game.RunUntil(() => left-- <= 0, 10);
		}

		static void InScene(Action<Frame> steps)
		{
			var scene = new Frame { Id = "SpaceRangerScene", Size = new Vector2(400, 400) };
			WidgetContext.Current.Root.AddNode(scene);
			// Restricting the input scope makes the scene take input the way a top dialog does, so
			// the taps reach its widgets.
			scene.Input.RestrictScope();
			steps(scene);
		}

		static void AddAnimation(Node node, string marker, int frame)
		{
			node.Markers.Add(new Marker(marker, frame));
			// The Stop marker ten frames later ends the animation on its own, which lets tests
			// wait for IsRunning to turn false.
			node.Markers.Add(new Marker(marker + "End", frame + 10, MarkerAction.Stop));
		}

		[Fact]
		public void TapOnAPropPlaysItsAnimationOnTheNamedNode() => Game.Play(() => InScene(scene => {
			var dog = new Frame { Id = "Dog" };
			AddAnimation(dog, "Wag", 0);
			var prop = new Button { Id = "Prop" };
			var tap = new TapSingleAnimationComponent { NodeId = "Dog", NodeAnimation = "Wag" };
			var clicks = 0;
			tap.Clicked += () => clicks++;
			prop.Components.Add(tap);
			scene.AddNode(prop);
			scene.AddNode(dog);
			// One frame lets the added components start before the tap.
			Frames(1);

			prop.Tap();
			Frames(2);

			Assert.True(dog.IsRunning);
			Assert.Equal("Wag", dog.CurrentAnimation);
			// The scene itself must stay still; only the node named by NodeId plays.
			Assert.False(scene.IsRunning);
			Assert.Equal(1, clicks);
		}));

		[Fact]
		public void TapsPlayTheAnimationsInTurnAndATapWhileOneRunsIsIgnored() => Game.Play(() => InScene(scene => {
			var toy = new Frame { Id = "Toy" };
			AddAnimation(toy, "Spin", 0);
			// Jump starts at frame 20, after Spin's end marker at frame 10, so the two animations
			// do not overlap.
			AddAnimation(toy, "Jump", 20);
			var prop = new Button { Id = "Prop" };
			var tap = new TapSeveralAnimationsComponent { NodeAnimations = { "Spin", "Jump" } };
			prop.Components.Add(tap);
			toy.AddNode(prop);
			scene.AddNode(toy);
			Frames(1);

			var played = new List<string>();
			for (var i = 0; i < 3; i++) {
				prop.Tap();
				Frames(1);
				// This second tap comes one frame in, while the animation runs, so it must not
				// move on to the next animation.
				prop.Tap();
				Frames(1);
				played.Add(toy.CurrentAnimation);
				Assert.True(Game.RunUntil(() => !toy.IsRunning, 2), "the animation did not end");
			}

			// The third round comes back to Spin, so the list cycles after its last entry.
			Assert.Equal(new[] { "Spin", "Jump", "Spin" }, played);
		}));

		[Fact]
		public void ElementsLowerInTheContainerAreDrawnLaterAfterTheOffset() => Game.Play(() => InScene(scene => {
			var drawn = new List<string>();
			var container = new Frame { Id = "Street", Size = new Vector2(400, 400) };
			container.Components.Add(new RenderSortContainerComponent());
			// Each added frame records its Id when drawn; with sorted false it gets no sort
			// element and keeps its place in the container.
			void Add(string id, float y, float offset, bool sorted = true)
			{
				var w = new Frame { Id = id, Y = y, Presenter = new DrawnAs(drawn) };
				if (sorted) {
					w.Components.Add(new RenderSortElementComponent { WeightOffset = offset });
				}
				container.AddNode(w);
			}
			Add("Near", 300, 0);
			Add("Tree", 350, -250);
			Add("Ground", 0, 0, sorted: false);
			Add("Far", 50, 0);
			Add("Middle", 200, 0);
			scene.AddNode(container);

			var chain = new RenderChain();
			scene.AddToRenderChain(chain);
			var objects = new RenderObjectList();
			chain.GetRenderObjects(objects);
			objects.Render();

			// Sorted frames order by Y plus WeightOffset: Far 50, Tree 350 − 250 = 100, Middle
			// 200, Near 300. The unsorted Ground comes first.
			Assert.Equal(new[] { "Ground", "Far", "Tree", "Middle", "Near" }, drawn);
		}));

		[Fact]
		public void ListedDescendantsTakeTheirVisibilityOnceTheSceneRuns() => Game.Play(() => InScene(scene => {
			var visibility = new DescendantsVisibilityComponent();
			var hatElement = new DescendantsVisibilityComponent.Element { Id = "Evil_Hat", Visible = false };
			visibility.Elements.Add(hatElement);
			visibility.Elements.Add(new DescendantsVisibilityComponent.Element { Id = "Cowboy_Hat", Visible = true });
			var viewport = new Frame { Id = "Viewport" };
			viewport.Components.Add(visibility);
			var shelf = new Frame { Id = "Shelf" };
			var evilHat = new Frame { Id = "Evil_Hat" };
			var cowboyHat = new Frame { Id = "Cowboy_Hat", Visible = false };
			shelf.AddNode(evilHat);
			shelf.AddNode(cowboyHat);
			viewport.AddNode(shelf);
			scene.AddNode(viewport);
			Frames(1);

			Assert.False(evilHat.Visible);
			Assert.True(cowboyHat.Visible);
			// No frame runs before the next check, so setting an element's Visible applies to its
			// node at once.
			hatElement.Visible = true;
			Assert.True(evilHat.Visible);
		}));

		[Fact]
		public void TiltShiftsTheLayerAgainstItAndSpikesAreIgnored() => Game.Play(() => InScene(scene => {
			var clouds = new Frame { Id = "Clouds", Position = new Vector2(200, 300) };
			clouds.Components.Add(new ParallaxLayerComponent { RightPositionOffset = 40 });
			scene.AddNode(clouds);
			var input = Lime.Application.Input;
			void Tilt(float x, int frames)
			{
				input.Acceleration = new Vector3(x, -0.4f, 0);
				Frames(frames);
			}
			try {
				// After 12 frames at a tilt of 0.1 the layer sits 100·0.1·2.35 = 23.5 to the left,
				// at X 176.5, with Y unchanged.
				Tilt(0.1f, 12);
				Assert.Equal(200 - 100 * 0.1f * 2.35f, clouds.X, 2);
				Assert.Equal(300, clouds.Y, 2);

				// A one-frame jump to a tilt of 1 leaves X where it was.
				Tilt(1, 1);
				Assert.Equal(200 - 100 * 0.1f * 2.35f, clouds.X, 2);

				Tilt(-0.2f, 11);
				// Tilted the other way at −0.2, the RightPositionOffset of 40 applies: 40·0.2·2.35
				// = 18.8, so X is 218.8.
				Assert.Equal(200 + 40 * 0.2f * 2.35f, clouds.X, 2);
			} finally {
				// The input is the application's own, so the tilt is reset for later tests.
				input.Acceleration = Vector3.Zero;
			}
		}));

		/// <summary>
		/// A presenter whose render objects append their node's Id to a shared list, recording draw
		/// order. It never reports a hit, and Clone returns itself so clones write to the same
		/// list.
		/// </summary>
		class DrawnAs : IPresenter
		{
			readonly List<string> drawn;

			public DrawnAs(List<string> drawn) => this.drawn = drawn;

			public RenderObject GetRenderObject(Node node) => new Drawing { Drawn = drawn, Id = node.Id };
			public bool PartialHitTest(Node node, ref HitTestArgs args) => false;
			public IPresenter Clone() => this;

			class Drawing : RenderObject
			{
				public List<string> Drawn;
				public string Id;

				public override void Render() => Drawn.Add(Id);
			}
		}
	}
}
