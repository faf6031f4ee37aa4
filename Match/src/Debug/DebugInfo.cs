/*
 * Builds a vertical overlay frame, attaches it to the given root and fills it with text lines,
 * per-frame graphs and self-resizing lists. Text fields re-check their mode flag on every update,
 * while graphs and lists get their visibility from a change-watching task. Window Updating
 * handlers registered in the constructor feed shared state: a ring buffer of frame deltas with its
 * min and max in milliseconds, ring buffers of Android thread and VM violation types, the fading
 * sound lines, and a copy of the input scope stack. Presenters and list components read that state
 * when drawing. Graph handlers return early while their flag is off, so their buffers freeze.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lime;
using Match.BFGServices;

namespace Match.Debug
{
	/// <summary>
	/// Debug overlay built under the given root; each field, graph and list shows only while its
	/// mode bit is set in Cheats.DebugInfoMode.
	/// </summary>
	public class DebugInfo
	{
		/// <summary>
		/// Used both as the font size of every style and as the fixed height of each text row.
		/// </summary>
		private const float LineHeight = 17f;
		private const float LeftBgMargin = 3f;
		private const float RightBgMargin = 4f;
		/// <summary>
		/// History sizes match the graph widths set in the Create*Graph methods, so each sample
		/// gets one pixel column.
		/// </summary>
		private const int frameTimeHistorySize = 120;
		private const int violationsHistorySize = 120;
		private const int frameTimeHistoryGraphHeight = 40;
		private const int violationsHistoryGraphHeight = 40;
		/// <summary>
		/// Frame times are clamped to the range from 1/60 s to about 66.7 ms before being mapped
		/// onto the palette.
		/// </summary>
		private const float paletteMin = 1 / 60f;
		private const float paletteMax = 0.06666667f;
		private const float paletteDist = paletteMax - paletteMin;
		
		private static Color4 DataColor = Color4.White;
		private static Color4 TitleColor = new Color4(255, 143, 68, 255);
		private static Color4 WidgetNamesColor = new Color4(127, 255, 127, 255);
		private static Color4 RemarksColor = new Color4(189, 135, 255, 255);
		private static Color4 BgColor = new Color4(0, 0, 0, 210);
		
		private float line;
		private float posText;
		private float posBg;

		/// <summary>
		/// Lets the Screens and Input Scope Stack lists filter out this overlay's own container.
		/// </summary>
		private static readonly string DebugContainerId = "<DebugContainer>";
		
		public Frame Container { get; }
		
		/// <summary>
		/// Advances once per update while the delta graph is on; modulo the history length it gives
		/// the next ring slot. It is reset to 0 at int.MaxValue before the increment, so it never
		/// overflows.
		/// </summary>
		private int frameCounter;
		private int violationFrameCounter;
		private readonly Dictionary<AndroidViolationsListener.ViolationType, Color4> violationsPalette =
			new Dictionary<AndroidViolationsListener.ViolationType, Color4>
			{
				{ AndroidViolationsListener.ViolationType.DiskRead, Color4.Red },
				{ AndroidViolationsListener.ViolationType.DiskWrite, Color4.Yellow },
				{ AndroidViolationsListener.ViolationType.SqliteObjectLeaked, Color4.Orange },
				{ AndroidViolationsListener.ViolationType.Network, Color4.Blue },
				{ AndroidViolationsListener.ViolationType.Unknown, Color4.Gray },
			};
		
		/// <summary>
		/// Each slot holds the first violation type seen in one update, or 0 when none was seen;
		/// the graphs skip 0 slots.
		/// </summary>
		private readonly AndroidViolationsListener.ViolationType[] threadViolationsHistory =
			new AndroidViolationsListener.ViolationType[violationsHistorySize];
		private readonly AndroidViolationsListener.ViolationType[] vmViolationsHistory =
			new AndroidViolationsListener.ViolationType[violationsHistorySize];
		
		private readonly float[] frameTimeHistory = new float[frameTimeHistorySize];
		/// <summary>
		/// Recomputed from the whole buffer on every update. Unwritten slots are 0, so the minimum
		/// reads 0 ms until 120 frames have been recorded.
		/// </summary>
		private int minFrameDelta = int.MaxValue;
		private int maxFrameDelta = int.MinValue;
		
		/// <summary>
		/// Filled in the constructor with 40 fully saturated hues running evenly from 0° up to 117°
		/// (index 39: 120*39/40), which is red through to green.
		/// </summary>
		private Color4[] palette = new Color4[frameTimeHistoryGraphHeight];

		private Widget Root;
		
		/// <summary>
		/// Copied from WidgetInput.InputScopeStack on every update, so the list field reads a
		/// snapshot rather than the live stack.
		/// </summary>
		private readonly List<Widget> inputScopeStack = new List<Widget>();
		
		private static readonly SerializableFont font = new SerializableFont("Debug");
		
		/// <summary>
		/// Mutated under a lock in UpdateFadingLines and read by index from the Sounds list
		/// updater.
		/// </summary>
		private List<FadingLine> fadingLines = new List<FadingLine>();
		
		/// <summary>
		/// H is in degrees within [0, 360); S, V and A are fractions from 0 to 1.
		/// </summary>
		private struct ColorHSVA
		{
			public float H;
			public float S;
			public float V;
			public float A;

			public ColorHSVA(float hue, float saturation, float value, float alpha = 1)
			{
				H = hue;
				S = saturation;
				V = value;
				A = alpha;
			}

			/// <summary>
			/// Treats the channels as 0–255 values: S = 1 − min/max and V = max/255, with S forced
			/// to 0 for black to avoid dividing by zero.
			/// </summary>
			public static ColorHSVA FromRGBA(Color4 rgb)
			{
				var consequence = new ColorHSVA();
				
				var max = Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
				var min = Math.Min(rgb.R, Math.Min(rgb.G, rgb.B));
				consequence.H = GetHue(rgb);
				consequence.S = max == 0 ? 0 : 1f - (1f * min / max);
				consequence.V = max / 255f;
				consequence.A = rgb.A / 255f;
				
				return consequence;
			}

			private static float GetHue(Color4 rgb)
			{
				var R = (int)rgb.R;
				var G = (int)rgb.G;
				var B = (int)rgb.B;
			
				var min = (byte)Math.Min(R, Math.Min(G, B));
				var max = (byte)Math.Max(R, Math.Max(G, B));

				// already gray
				if (max == min)
					return 0;
			
				// Worked example for (255, 128, 0): delta = 255, greenDelta ≈ 0.498, blueDelta =
				// 1. Red is the max, so hue = 60*(6 + 1 − 0.498) ≈ 390.1, and wrapping gives ≈
				// 30.1°.
				float delta = max - min;
				var redDelta = (max - R)/delta;
				var greenDelta = (max - G)/delta;
				var blueDelta = (max - B)/delta;
			
				float hue = 0;
			
				// The branches are not exclusive: when two channels tie for the max, the later
				// branch wins. The +6 in the red case keeps the result positive, and the wrap
				// below brings it back under 360.
				if (R == max)
					hue = 60*(6+blueDelta-greenDelta);
				if (G == max )
					hue = 60*(2+redDelta-blueDelta);
				if (B == max)
					hue = 60*(4+greenDelta-redDelta);

				if (hue >= 360)
					hue -= 360;
			
				return hue;
			}

			/// <summary>
			/// Picks one of six 60° sectors and the fraction f within it; p, q and t are the
			/// falling, rising and minimum channel levels, rounded to bytes. Example: H = 117 with
			/// S = V = 1 gives sector 1 and f = 0.95, so q = 13 and the result is (13, 255, 0).
			/// </summary>
			public Color4 ToRGBA()
			{
				var alpha = (byte)(A * 255);
				var hueRangeIndex = Convert.ToInt32(Math.Floor(H / 60)) % 6;
				var f = H / 60 - (float)Math.Floor(H / 60);
				byte v = Convert.ToByte(V * 255);
				var p = Convert.ToByte(v * (1 - S));
				var q = Convert.ToByte(v * (1 - f * S));
				var t = Convert.ToByte(v * (1 - (1 - f) * S));
				switch (hueRangeIndex)
				{
					case 0:
						return new Color4(v, t, p, alpha);
					case 1:
						return new Color4(q, v, p, alpha);
					case 2:
						return new Color4(p, v, t, alpha);
					case 3:
						return new Color4(p, q, v, alpha);
					case 4:
						return new Color4(t, p, v, alpha);
					default:
						return new Color4(v, p, q, alpha);
				}
			}
		}

		/// <summary>
		/// One playing sound name. When IsFading flips either way, the timer restarts and the
		/// colour returns to white. While fading, the accumulated delta drives Transparentify, and
		/// the line counts as gone once one second has passed.
		/// </summary>
		private class FadingLine
		{
			public string Text;

			private float timer;
			
			private bool isFading;
			
			public bool IsFading
			{
				get => isFading;
				set
				{
					if (isFading != value)
					{
						isFading = value;
						SetFading(value);
					}
				}
			}

			public bool IsGone => timer >= 1;
			
			public Color4 Color { get; private set; } = Color4.White;

			private void SetFading(bool value)
			{
				timer = 0;
				Color = Color4.White;
			}

			public void Update(float delta)
			{
				if (IsFading)
				{
					timer += delta;
					var startColor = Color4.White;
					Color = startColor.Transparentify(Mathf.Clamp(timer, 0, 1));
				}
			}
		}
		
		/// <summary>
		/// Draws a rectangle behind the RichText content, sized by the measured text and tinted by
		/// the widget's global colour. It never reports a hit.
		/// </summary>
		public class TextBackgroundPresenter : IPresenter
		{
			public Color4 Color { get; set; }

			public TextBackgroundPresenter(Color4 color)
			{
				Color = color;
			}
			
			private class RenderObject : WidgetRenderObject
			{
				public Vector2 Position;
				public Vector2 Size;
				public Color4 Color;

				public override void Render()
				{					
					PrepareRenderState();
					Renderer.DrawRect(Position, Size, Color);
				}
			}
			
			/// <summary>
			/// The node must be a RichText; any other node makes the cast throw. Render objects
			/// come from a pool rather than being allocated per frame.
			/// </summary>
			public Lime.RenderObject GetRenderObject(Node node)
			{
				var w = (RichText)node;
				var consequence = RenderObjectPool<RenderObject>.Acquire();
				consequence.CaptureRenderState(w);
				consequence.Color = Color * w.GlobalColor;
				consequence.Position = w.ContentPosition;
				consequence.Size = w.MeasureText().Size;
				return consequence;
			}

			public bool PartialHitTest(Node node, ref HitTestArgs args)
			{
				return false;
			}

			public IPresenter Clone()
			{
				return (IPresenter)MemberwiseClone();
			}
		}
		
		/// <summary>
		/// Children stack top to bottom in the order they are added here, so the order of these
		/// calls sets the on-screen order. The container is attached to Root only after every field
		/// exists.
		/// </summary>
		public DebugInfo(Widget Root)
		{
			Container = new Frame
			{
				Id = DebugContainerId,
				Layout = new LinearLayout(LayoutDirection.TopToBottom) {
					Spacing = 2,
				},
				Layer = 41
			};
			
			CreateDebugField(DebugInfoMode.FPS, () => $"<C>FPS:</C> {(int)The.Window.FPS}");
			CreateDebugField(DebugInfoMode.FPS, () => $"<C>Draw Calls:</C>: {Application.Instance.DrawCalls}");
			
			CreateDebugField(DebugInfoMode.FrameDeltaGraph, () => $"<C>Min:</C> {minFrameDelta}<C>ms Max:</C> {maxFrameDelta}<C>ms</C>");
			CreateDeltaGraph();
			
			// The violation graphs and their update handler are created only on Android API 28 or
			// later; older devices get a single notice line instead.
			if (Toolbox.GetAndroidSdkVersion() >= 28)
			{
				CreateDebugField(DebugInfoMode.AndroidViolations, () => "<C>Thread violations:</C>");
				CreateThreadViolationsGraph();

				CreateDebugField(DebugInfoMode.AndroidViolations, () => "<C>VM violations:</C>");
				CreateVmViolationsGraph();
			}
			else
			{
				CreateDebugField(DebugInfoMode.AndroidViolations, () => 
					"<C>Android violations exploring isn't supported on this device</C>");
			}

			// Integer division floors the byte count to whole megabytes, for example 52,428,800
			// bytes → 50.
			CreateDebugField(DebugInfoMode.Memory, () => $"<C>Mem:</C> {GC.GetTotalMemory(false) / 1024 / 1024}<C>Mb</C>");
			CreateDebugField(DebugInfoMode.Memory, () => $"<C>VMem:</C> {CommonTexture.TotalMemoryUsedMb}<C>Mb</C>");
			
			CreateDebugField(DebugInfoMode.Widgets, () => $"<C>Focused Widget:</C> <W>{GetNodeName(Widget.Focused)}</W>");
			CreateDebugField(DebugInfoMode.Widgets, () => $"<C>Node under cursor:</C> {GetNodeName(WidgetContext.Current.NodeUnderMouse)}");
			CreateDebugField(DebugInfoMode.Widgets, () => $"<C>Node mouse pressed on:</C> {GetNodeName(WidgetContext.Current.NodeCapturedByMouse)}");
			
			CreateListField("Screens", DebugInfoMode.Widgets, The.World.Nodes, n => n.Id != DebugContainerId, v => GetNodeName(v),
				(i, rt, v) => rt.Text = v);
			
			CreateListField("Input Scope Stack", DebugInfoMode.Widgets, inputScopeStack, (n) => n.Id != DebugContainerId, 
				(v) => GetNodeName(v),
				(i, rt, v) => rt.Text = v);
			
			CreateDebugField(DebugInfoMode.Time, () =>
			{
				DateTime time = TimeServer.GetTime().ToLocalTime();
				return $"<C>Time:</C> {time.ToLongTimeString()} {time.ToLongDateString()}";
			});
			
			CreateDebugField(DebugInfoMode.Screen, () => $"<C>Resolution:</C> {The.Window.Title}");

			// No filter is passed, so the displayed lines correspond index for index with
			// fadingLines, and the updater can read each line's fade colour at the same index.
			CreateListField("Sounds", DebugInfoMode.Sounds, fadingLines, null, v => v.Text,
				(index, widget, value) =>
				{
					widget.Text = value;
					widget.Color = fadingLines[index].Color;
				});
			
			Root.AddNode(Container);
			
			for (int i = 0; i < palette.Length; i++)
			{
				palette[i] = new ColorHSVA(120f * i / palette.Length, 1, 1).ToRGBA();
			}

			// Writes the unclamped delta into the ring slot, then rescans all slots for min and
			// max truncated to whole milliseconds: 0.0167 s becomes 16.
			Lime.Window.Current.Updating += delta =>
			{
				if ((Cheats.DebugInfoMode & DebugInfoMode.FrameDeltaGraph) != DebugInfoMode.FrameDeltaGraph)
				{
					return;
				}
				
				var deltaTime = Lime.Window.Current.UnclampedDelta;
				frameTimeHistory[frameCounter % frameTimeHistory.Length] = deltaTime;
				minFrameDelta = int.MaxValue;
				maxFrameDelta = int.MinValue;
				for (var i = 0; i < frameTimeHistory.Length; i++)
				{
					var x = (int)(frameTimeHistory[i] * 1000);
					if (x < minFrameDelta)
					{
						minFrameDelta = x;
					}
					if (x > maxFrameDelta)
					{
						maxFrameDelta = x;
					}
				}
				if (frameCounter == int.MaxValue)
				{
					frameCounter = 0;
				}
				frameCounter++;
			};

			if (Toolbox.GetAndroidSdkVersion() >= 28)
			{
				Lime.Window.Current.Updating += delta =>
				{
					if ((Cheats.DebugInfoMode & DebugInfoMode.AndroidViolations) != DebugInfoMode.AndroidViolations)
					{
						return;
					}

					// Only the first entry of each listener history counts per frame, and 0 is
					// stored when the history is empty. Clearing afterwards means the next frame
					// sees only new violations.
					var threadViolation = Enumerable.FirstOrDefault(AndroidViolationsListener.Instance.GetThreadViolationHistory())?.Type ?? 0;
					var vmViolation = Enumerable.FirstOrDefault(AndroidViolationsListener.Instance.GetVmViolationHistory())?.Type ?? 0;
					
					threadViolationsHistory[violationFrameCounter % threadViolationsHistory.Length] = threadViolation;
					vmViolationsHistory[violationFrameCounter % vmViolationsHistory.Length] = vmViolation;
					
					if (violationFrameCounter == int.MaxValue)
					{
						violationFrameCounter = 0;
					}
					
					violationFrameCounter++;
					
					AndroidViolationsListener.Instance.ClearHistory();
				};
			}

			Lime.Window.Current.Updating += UpdateFadingLines;

			Lime.Window.Current.Updating += delta =>
			{
				inputScopeStack.Clear();
				inputScopeStack.AddRange(WidgetInput.InputScopeStack);
			};
		}

		/// <summary>
		/// Uses a log scale: height2 = 1/ln(max/min), so a sample at the max reaches the full 40 px
		/// and one at the min sits at 0. Example: min 16 ms, max 64 ms gives height2 ≈ 0.721, and a
		/// 32 ms sample gets y ≈ 0.721*ln 2*40 ≈ 20 px. When max ≤ min, every bar has zero height.
		/// </summary>
		private void CreateDeltaGraph()
		{
			var graphWidget = new Frame {
				MinMaxHeight = frameTimeHistoryGraphHeight,
				MinMaxWidth = frameTimeHistorySize,
				ClipChildren = ClipMethod.ScissorTest,
				PostPresenter = new DelegatePresenter<Widget>(w => 
				{
					MigrationExtension.PrepareRendererState(w);
					Lime.RendererWrapper.Current.DrawRect(Vector2.Zero, w.Size, Color4.Black);
					var width = frameTimeHistory.Length;
					var seconds = maxFrameDelta * 1e-3f;
					// A 0 ms minimum, which is normal before the buffer fills, is replaced by 1 ms
					// so the division and logarithm stay finite.
					var acceptableSeconds = minFrameDelta == 0 ? 1e-3f : minFrameDelta * 1e-3f;
					var f2at0dot1sec = 1 / acceptableSeconds;
					var height2 = seconds > acceptableSeconds ? 1 / Mathf.Log(seconds / acceptableSeconds) : 0f;
					for (var i = 0; i < width; i++) {
						var index = ((frameCounter - 1 - i) % width);
						var y = height2 == 0 ? 0 : height2 * Mathf.Log(frameTimeHistory[i] * f2at0dot1sec) * frameTimeHistoryGraphHeight;

						// Maps a clamped time onto the palette inversely: 1/60 s gives (0.05 −
						// 0.0167)/0.05*40 ≈ 26, while times of about 66.7 ms and above go negative
						// and clamp to 0 (red).
						var palleteIndex = Mathf.Clamp((int)(((paletteDist) - Mathf.Clamp(frameTimeHistory[i], paletteMin, paletteMax)) / (paletteDist) * palette.Length), 0, palette.Length - 1);

						Toolbox.DrawQuad(
							(width - index),
							line + frameTimeHistoryGraphHeight - y,
							(width - (index + 1)),
							line + frameTimeHistoryGraphHeight,
							palette[palleteIndex]
						);
					}
				})
			};

			// Sets visibility now, then lets the watcher task keep it in step whenever
			// Cheats.DebugInfoMode changes.
			graphWidget.Visible = IsCheatVisible(DebugInfoMode.FrameDeltaGraph);
			
			graphWidget.Tasks.Add(ChangeWatcherTask(
				() => Cheats.DebugInfoMode, 
				v => graphWidget.Visible = IsCheatVisible(DebugInfoMode.FrameDeltaGraph)));

			Container.AddNode(graphWidget);
		}
		
		/// <summary>
		/// Draws a full-height bar in the type's palette colour for every non-zero slot and leaves
		/// 0 slots black. Each stored type must be a key of violationsPalette, or the indexer
		/// throws.
		/// </summary>
		private void CreateThreadViolationsGraph()
		{
			var threadViolationGraph = new Frame
			{
				MinMaxHeight = frameTimeHistoryGraphHeight,
				MinMaxWidth = frameTimeHistorySize,
				ClipChildren = ClipMethod.ScissorTest,
				PostPresenter = new DelegatePresenter<Widget>(w =>
				{
					MigrationExtension.PrepareRendererState(w);
					
					Lime.RendererWrapper.Current.DrawRect(Vector2.Zero, w.Size, Color4.Black);
					
					var width = threadViolationsHistory.Length;

					for (var i = 0; i < width; i++)
					{
						if (threadViolationsHistory[i] == 0)
						{
							continue;
						}
						
						var index = ((violationFrameCounter - 1 - i) % width);

						var violationHeight = violationsHistoryGraphHeight;

						Toolbox.DrawQuad(
							(width - index),
							line + frameTimeHistoryGraphHeight - violationHeight,
							(width - (index + 1)),
							line + frameTimeHistoryGraphHeight,
							violationsPalette[threadViolationsHistory[i]]
						);
					}
				})
			};
			
			threadViolationGraph.Visible = IsCheatVisible(DebugInfoMode.AndroidViolations);
			
			threadViolationGraph.Tasks.Add(ChangeWatcherTask(
				() => Cheats.DebugInfoMode, 
				v => threadViolationGraph.Visible = IsCheatVisible(DebugInfoMode.AndroidViolations)));
			
			Container.AddNode(threadViolationGraph);
		}
		
		/// <summary>
		/// Same drawing as the thread graph, but it reads the VM history buffer.
		/// </summary>
		private void CreateVmViolationsGraph()
		{
			var vmViolationGraph = new Frame
			{
				MinMaxHeight = frameTimeHistoryGraphHeight,
				MinMaxWidth = frameTimeHistorySize,
				ClipChildren = ClipMethod.ScissorTest,
				PostPresenter = new DelegatePresenter<Widget>(w =>
				{
					MigrationExtension.PrepareRendererState(w);
					
					Lime.RendererWrapper.Current.DrawRect(Vector2.Zero, w.Size, Color4.Black);

					var width = vmViolationsHistory.Length;

					for (var i = 0; i < width; i++)
					{
						if (vmViolationsHistory[i] == 0)
						{
							continue;
						}
						
						var index = ((violationFrameCounter - 1 - i) % width);

						var violationHeight = violationsHistoryGraphHeight;

						Toolbox.DrawQuad(
							(width - index),
							line + frameTimeHistoryGraphHeight - violationHeight,
							(width - (index + 1)),
							line + frameTimeHistoryGraphHeight,
							violationsPalette[vmViolationsHistory[i]]
						);
					}
				})
			};
			
			vmViolationGraph.Visible = IsCheatVisible(DebugInfoMode.AndroidViolations);
			
			vmViolationGraph.Tasks.Add(ChangeWatcherTask(
				() => Cheats.DebugInfoMode, 
				v => vmViolationGraph.Visible = IsCheatVisible(DebugInfoMode.AndroidViolations)));
			
			Container.AddNode(vmViolationGraph);
		}
		
		/// <summary>
		/// Visibility and text are refreshed on each update of the text widget. The provider is
		/// called only while the field is visible, so hidden fields cost no string formatting.
		/// </summary>
		private Widget CreateDebugField(DebugInfoMode cheat, Func<string> dataProvider)
		{
			var text = CreateRichText();

			Container.AddNode(text);

			text.Updating += f =>
			{
				text.Visible = IsCheatVisible(cheat);

				if (text.Visible)
				{
					text.Text = dataProvider();
					text.MinMaxHeight = LineHeight;
				}
			};
			
			return text;
		}
		
		/// <summary>
		/// The tags &lt;C&gt;, &lt;W&gt;, &lt;R&gt; and Value select the title, widget name, remark
		/// and data colours, all at LineHeight. A black background presenter keeps the text
		/// readable over the game.
		/// </summary>
		protected static RichText CreateRichText()
		{
			var normalStyle = new TextStyle {
				Font = font,
				Id = "C",
				TextColor = TitleColor,
				Size = LineHeight
			};

			var widgetStyle = new TextStyle {
				Font = font,
				Id = "W",
				TextColor = WidgetNamesColor,
				Size = LineHeight
			};

			var endWidgetStyle = new TextStyle {
				Font = font,
				Id = "R",
				TextColor = RemarksColor,
				Size = LineHeight
			};

			var dataStyle = new TextStyle {
				Font = font,
				Id = "Value",
				TextColor = DataColor,
				Size = LineHeight
			};
			
			var text = new RichText
			{
				Nodes = {
					dataStyle,
					normalStyle,
					widgetStyle,
					endWidgetStyle
				},
				MinMaxHeight = LineHeight,
				MinMaxWidth = 1000
			};
			
			text.CompoundPresenter.Add(new TextBackgroundPresenter(Color4.Black));
			
			return text;
		}
		
		/// <summary>
		/// Adds a caption line, then a child container whose rows are created, removed and updated
		/// by ListPropertyComponent on every late update.
		/// </summary>
		private void CreateListField<T>(string caption, DebugInfoMode cheat, IList<T> list, 
			Func<T, bool> checker = null, 
			Func<T, string> adapter = null, 
			Action<int, RichText, string> updater = null)
		{
			CreateDebugField(cheat, () => $"<C>{caption}:</C>");

			var container = new Widget {
				Layout = new LinearLayout(LayoutDirection.TopToBottom)
			};

			container.Visible = IsCheatVisible(cheat);
			
			container.Tasks.Add(ChangeWatcherTask(
				() => Cheats.DebugInfoMode, 
				v => container.Visible = IsCheatVisible(cheat)));
			
			container.Components.Add(
				new ListPropertyComponent<T>(list, adapter, checker, updater));
            
			Container.AddNode(container);
		}

		/// <summary>
		/// On each LateUpdate it rebuilds the strings from the list, keeping the items that pass
		/// checker and mapping them through adapter, or ToString when adapter is null. It resizes
		/// the owner's RichText children when the invalidation check fails, then passes each child
		/// with its string to updater. Without an updater, the rows are created but never filled.
		/// </summary>
		private class ListPropertyComponent<T> : NodeBehavior
		{
			private IList<T> list;
			private readonly Func<T, string> adapter;
			private readonly Func<T, bool> checker;
			private readonly Action<int, RichText, string> updater;
			
			readonly List<string> newValues = new List<string>();
			
			public ListPropertyComponent(IList<T> list, Func<T, string> adapter, Func<T, bool> checker, Action<int, RichText, string> updater)
			{
				this.list = list;
				this.adapter = adapter;
				this.checker = checker;
				// A null checker is replaced by one that accepts every item.
				this.checker ??= v => true;
				this.updater = updater;
			}

			public override void LateUpdate(float delta)
			{
				base.LateUpdate(delta);
				
				newValues.Clear();
				newValues.AddRange(list
					.Where(checker)
					.Select(v => adapter?.Invoke(v) ?? v.ToString()));

				if (IsInvalidateRequired(list, newValues))
				{
					FixNodeCount();	
				}
				
				for (var i = 0; i < Owner.Nodes.Count; i++)
				{
					Update(i, Owner.Nodes[i] as RichText, newValues[i]);
				}
			}

			private void Update(int i, RichText richText, string value)
			{
				updater?.Invoke(i, richText, value);
			}

			private void FixNodeCount()
			{
				// Removes rows from the end or appends fresh RichTexts until the row count equals
				// the number of new strings.
				if (Owner.Nodes.Count > newValues.Count)
				{
					while (Owner.Nodes.Count != newValues.Count)
					{
						Owner.Nodes.RemoveAt(Owner.Nodes.Count - 1);
					}
				}
				else if (Owner.Nodes.Count < newValues.Count)
				{
					while (Owner.Nodes.Count != newValues.Count)
					{
						Owner.Nodes.Add(CreateRichText());
					}	
				}
			}

			/// <summary>
			/// Compares the concatenated GetNodeName of the current rows with the concatenated new
			/// strings.
			/// </summary>
			private bool IsInvalidateRequired(IList<T> values, IEnumerable<string> newValues)
			{
				return string.Join("", Owner.Nodes.OfType<RichText>().Select(n => GetNodeName(n))) != String.Join("", newValues);
			}
		}
		
		/// <summary>
		/// Requires every bit of the given flag to be set, so a combined flag shows only when all
		/// its parts are on.
		/// </summary>
		private bool IsCheatVisible(DebugInfoMode cheat) 
		{
			return (Cheats.DebugInfoMode & cheat) == cheat;
		}

		/// <summary>
		/// Runs once per task tick and calls the setter only when the value changes. It starts from
		/// default(T), so a getter that still returns the default never triggers the setter; that
		/// is why callers set visibility once before adding the task.
		/// </summary>
		public IEnumerator<object> ChangeWatcherTask<T>(Func<T> getter, Action<T> setter) {
			var value = default(T);

			while (true)
			{
				var nextValue = getter();
				if (!EqualityComparer<T>.Default.Equals(value, nextValue))
				{
					value = nextValue;
					setter(value);
				}

				yield return null;
			}
		}
		
		/// <summary>
		/// Matches lines to the names of playing sounds. Each match removes one occurrence from
		/// allPlaying, so a sound playing twice gets a second line. Lines whose sound stopped fade
		/// out and are dropped after a second, and any names left over become new lines. The loop
		/// iterates a copy so lines can be removed during it.
		/// </summary>
		private void UpdateFadingLines(float delta)
		{
			if ((Cheats.DebugInfoMode & DebugInfoMode.Sounds) == DebugInfoMode.Sounds)
			{
				var allPlaying = SoundManager.GetAllPlayingSounds().ToList();

				lock (fadingLines)
				{
					foreach (var line in fadingLines.ToList())
					{
						if (allPlaying.Contains(line.Text))
						{
							allPlaying.Remove(line.Text);
							line.IsFading = false;
						}
						else
						{
							line.IsFading = true;
						}

						line.Update(delta);

						if (line.IsGone)
						{
							fadingLines.Remove(line);
						}
					}

					foreach (var v in allPlaying)
					{
						fadingLines.Add(new FadingLine { Text = v });
					}
				}
			}
		}
		
		/// <summary>
		/// Placeholder names are escaped so their angle brackets show as text instead of being
		/// parsed as tags. Dialog frames also get remarks when hidden or skipping updates,
		/// including while in the background.
		/// </summary>
		public static string GetNodeName(Node node)
		{
			string result;

			if (node is null)
			{
				result = RichText.Escape("<null>");
			}
			else if (node == The.World)
			{
				result = RichText.Escape("<The.World>");
			}
			else
			{
				var goodNodeName = node.GetGoodNodeName();
				if (string.IsNullOrWhiteSpace(goodNodeName))
				{
					result = RichText.Escape("<empty id>");
				}
				else
				{
					result = $"<W>{goodNodeName}</W>";
				}
			}

			if (node is Dialog.DialogFrame dialogFrame)
			{
				if (dialogFrame.Hidden || dialogFrame.HiddenOnBackground)
				{
					result += " <R>[no draw]</R>";
				}

				if (dialogFrame.IsSkipUpdate || dialogFrame.IsSkipUpdateOnBackground)
				{
					result += " <R>[no update]</R>";
				}
			}

			return result;
		}
	}
}
