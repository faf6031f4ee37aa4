/*
 * Runs the game screen's scripted sequences as enumerator state machines and closures that a Lime
 * task runner drives. Each MoveNext does one step, puts what to wait on into current and stores
 * the next step in state, which is set to -1 while a step runs. A claw swap builds a shared
 * SwapItemsByClawClosure, starts one claw move task per occupied cell, waits until no claw task
 * runs and then unlocks the board. The Slinky sequence keeps match-around targets alive, queues
 * one hidden frame per hit and walks its character to each collectible, using up one queued frame
 * per pickup so a per-frame check can remove finished targets. The other closures hold state for a
 * match-around run-away, a cap flight to the goal view, and the dialog's menu and checkpoint
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		private sealed partial class SwapItemsByClawClosure
		{
			internal sealed partial class ClawMoveIterator : global::System.Collections.Generic.IEnumerator<object>, global::System.IDisposable, global::System.Collections.IEnumerator
			{
				/// <summary>
				/// Moves one item with one claw. State 0 grabs at from, state 1 pins the item to
				/// the grabber bone, state 2 lifts it out of its cell, state 3 carries it frame by
				/// frame, state 4 releases both cells, state 5 plays sounds and state 6 hides the
				/// claw. Any exception disposes the iterator before it is rethrown.
				/// </summary>
				bool global::System.Collections.IEnumerator.MoveNext()
				{
					try {
						switch (state) {
						case 0:
							state = -1;
							moveLocals.from = from;
							// moveOffset is the vector from the source centre to the target
							// centre; ClawPosOnBoard and ClawRotation read it through moveLocals.
							moveLocals.moveOffset = context.screen.board.CellCenter(to) - context.screen.board.CellCenter(moveLocals.from);
							fromCell = context.screen.board.GetCell(moveLocals.from);
							toCell = context.screen.board.GetCell(to);
							// Both cells are passed to TakeCell here and to ReleaseCell when the drop
							// completes, so every cell handled at the start of a move is also
							// handled when it finishes.
							context.TakeCell(moveLocals.from);
							context.TakeCell(to);
							claw.PosOnBoard = context.screen.board.CellCenter(moveLocals.from);
							claw.Rotation = context.ClawRotation(0.0f, ref moveLocals);
							claw.Height = 0.0f;
							claw.Visible = true;
							claw.Root.RunAnimation("GrabFull", context.animationId);
							claw.ShadowInnerRoot.RunAnimation("GrabFull", null);
							if (playSounds) {
								The.SoundManager.PlaySound("ToyCraneChainRatchet1", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
							}
							// takeTime is the time of the viewport's Take marker, read by
							// SwapItemsByClawIterator, and is passed to the task runner as the
							// wait before state 1.
							current = context.takeTime;
							state = 1;
							return true;
						case 1:
							state = -1;
							if (playSounds) {
								The.SoundManager.PlaySound("ToyCraneClawLong", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
							}
							Lime.Viewport3D clawAnimationViewport = context.vp;
							var itemToCraneSpaceOffsetTransform = context.screen.boardContainer.LocalToWorldTransform;
							// Maps the item's board position to world coordinates and casts a ray
							// from the 3D viewport through that point, so the flat item can be
							// placed in the claw's 3D scene.
							var itemRay = clawAnimationViewport.ScreenPointToRay(
								itemToCraneSpaceOffsetTransform.TransformVector(item.position)
							);
							// A plane with normal UnitY and distance 0 is y = 0. If the ray never
							// meets it, the fixed fallback vector is used instead of a hit point.
							var clawPlane = new Lime.Plane(Lime.Vector3.UnitY, 0);
							var intersection = itemRay.Intersects(clawPlane);
							var itemPositionInCraneSpace =
								intersection.HasValue
									? itemRay.Position + itemRay.Direction * intersection.Value
									: new Lime.Vector3 { X = -6666, Y = -6666, Z = -6666 };
							// Inverting the grabber bone's global transform puts the point in the
							// bone's local space, so the item keeps its place in the claw as the
							// bone moves.
							claw.ItemPositionInClaw = claw.GrabberBone.GlobalTransform.CalcInverted().TransformVector(
								itemPositionInCraneSpace
							);
							claw.ClawItem = item;
							current = null;
							state = 2;
							return true;
						case 2:
							state = -1;
							item.bobEffectAngle = 90;
							item.bobEffectTimer = context.screen.board.BobEffectTime;
							// The item leaves its source cell only if that cell still holds it;
							// otherwise the cell is left alone and no cornerstone is stashed.
							if (fromCell.Item == item) {
								fromCell.Item = null;
								item.cell = null;
								if (item.kind == ItemKind.ItemCornerstoneKind) {
									// While a cornerstone is carried, its goal's stash count is
									// raised by one (for example 0 to 1), and MoveClaw lowers it
									// again on the drop.
									context.screen.board.StashedCornerstones[item.GoalId] = Toolbox.GetValueOrDefault(context.screen.board.StashedCornerstones, item.GoalId) + 1;
									stashedCornerstone = true;
								}
							}
							// progress runs t from 0 to 1 over releaseTime minus takeTime; Take at
							// 0.5 and Release at 1.5 give a carry lasting one unit.
							progress = Lime.Task.LinearMotion(context.releaseTime - context.takeTime, 0.0f, 1.0f).GetEnumerator();
							// MoveClaw always sets state to 3 or 4 before it returns, so a later
							// MoveNext never sees -3.
							state = -3;
							return MoveClaw();
						case 3:
							state = -3;
							return MoveClaw();
						case 4:
							state = -1;
							// Runs after the 0.4 wait that MoveClaw yields once the item is in
							// toCell.
							context.ReleaseCell(moveLocals.from);
							context.ReleaseCell(to);
							// Without sounds, the ratchet and voice step is skipped and the
							// iterator goes straight to waiting on the claw animation.
							if (!playSounds) {
								return WaitClawAnimation();
							}
							current = 0.1f;
							state = 5;
							return true;
						case 5:
							state = -1;
							The.SoundManager.PlaySound("ToyCraneChainRatchet2", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
							// playedVoice lives in the shared closure and is reset per swap, so
							// the cheer plays at most once per swap even when both claws reach
							// this step.
							if (!context.playedVoice) {
								context.playedVoice = true;
								The.SoundManager.PlayVoice("Cheering/3Aliens_theClaw", false, 2.0f, 0.0f, false, 1.0f, 0.0f, 1.0f);
							}
							return WaitClawAnimation();
						case 6:
							state = -1;
							claw.Visible = false;
							return false;
						default:
							return false;
						}
					} catch {
						((global::System.IDisposable)this).Dispose();
						throw;
					}
				}
				/// <summary>
				/// Each call takes one t from progress. While t keeps coming, it updates position,
				/// rotation and height and waits a frame in state 3. When t runs out, it disposes
				/// progress, undoes the cornerstone stash, drops the item into toCell at the target
				/// centre, restarts the bob effect and waits 0.4 before state 4.
				/// </summary>
				bool MoveClaw()
				{
					if (progress.MoveNext()) {
						float t2 = progress.Current;
						claw.PosOnBoard = context.ClawPosOnBoard(t2, ref moveLocals);
						claw.Rotation = context.ClawRotation(t2, ref moveLocals);
						// Height follows a raised cosine: t = 0 gives cos(-π) = -1, so height 0; t
						// = 0.5 gives cos(0) = 1, so the full addMoveHeight; t = 1 gives 0 again.
						claw.Height = (Lime.Mathf.Cos(t2.Lerp(-(float)System.Math.PI, (float)System.Math.PI)) * 0.5f + 0.5f) * addMoveHeight;
						current = null;
						state = 3;
						return true;
					}
					DisposeProgress();
					progress = null;
					if (playSounds) {
						The.SoundManager.PlaySound("ToyCraneClaw", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
					}
					// The stashedCornerstone flag makes this decrement happen only after the
					// matching increment in state 2, so the count cannot drop below its value
					// before the move.
					if (item.kind == ItemKind.ItemCornerstoneKind && stashedCornerstone) {
						context.screen.board.StashedCornerstones[item.GoalId] = Toolbox.GetValueOrDefault(context.screen.board.StashedCornerstones, item.GoalId) - 1;
						stashedCornerstone = false;
					}
					toCell.Item = item;
					item.position = context.screen.board.CellCenter(to);
					claw.ClawItem = null;
					claw.Height = 0.0f;
					item.bobEffectAngle = 90;
					item.bobEffectTimer = context.screen.board.BobEffectTime;
					current = 0.4f;
					state = 4;
					return true;
				}
				/// <summary>
				/// Yields the claw's root as the thing to wait on; state 6 then hides the claw.
				/// </summary>
				bool WaitClawAnimation()
				{
					current = claw.Root;
					state = 6;
					return true;
				}
				private bool stashedCornerstone;
				/// <summary>
				/// Also sets state to -1, so a disposed iterator's MoveNext falls to the default
				/// case and returns false.
				/// </summary>
				void DisposeProgress()
				{
					state = -1;
					if (progress != null) {
						progress.Dispose();
					}
				}
				object System.Collections.Generic.IEnumerator<object>.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return (this.current); } }
				[global::System.Diagnostics.DebuggerHiddenAttribute]
				void global::System.Collections.IEnumerator.Reset()
				{
					// Reset is not supported; running the move again needs a new iterator.
					throw new global::System.NotSupportedException();
				}
				object global::System.Collections.IEnumerator.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return (this.current); } }
			}
		}
		
		/// <summary>
		/// Swaps the contents of the cells at pos1 and pos2 with two claws. The caller sets screen,
		/// pos1 and pos2 before the first MoveNext.
		/// </summary>
		private sealed class SwapItemsByClawIterator : global::System.Collections.Generic.IEnumerator<object>, global::System.IDisposable, global::System.Collections.IEnumerator
		{
			int state;
			object current;
			public GameScreen screen;
			public Lime.IntVector2 pos1;
			public Lime.IntVector2 pos2;
			GameScreen.SwapItemsByClawClosure context;
			Cell cell1;
			Cell cell2;
			bool separately;
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			public SwapItemsByClawIterator(int initialState)
			{
				this.state = initialState;
			}
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			void global::System.IDisposable.Dispose()
			{
			}
			bool global::System.Collections.IEnumerator.MoveNext()
			{
				var screen = this.screen;
				bool playSecondSounds;
				switch (this.state) {
				default:
					return false;
				case 0:
					state = -1;
					context = new GameScreen.SwapItemsByClawClosure();
					context.screen = screen;
					// Both claw moves use the animation id of the first claw's first animation,
					// shared through the closure.
					context.animationId = screen.claws[0].Root.FirstAnimation.Id;
					cell1 = screen.board.GetCell(pos1);
					cell2 = screen.board.GetCell(pos2);
					// bothItems is true only when both cells are occupied; with a single item,
					// that item moves alone.
					context.bothItems = cell1.Item != null && cell2.Item != null;
					context.playedVoice = false;
					current = 0.15;
					state = 1;
					return true;
				case 1:
					this.state = -1;
					context.vp = screen.Root.Find<Lime.Viewport3D>("ClawAni");
					context.takeTime = (float)context.vp.Markers["Take"].Time;
					context.releaseTime = (float)context.vp.Markers["Release"].Time;
					// Cells more than 2.5 apart are moved separately. For example, (0,0) and (2,1)
					// are √5 ≈ 2.24 apart, so two occupied cells there are moved together.
					var farApart = ((Lime.Vector2)pos1 - (Lime.Vector2)pos2).Length > 2.5f;
					separately = !context.bothItems || farApart;
					// Both positions start at zero tasks. If pos1 equals pos2, the second entry
					// overwrites the first and the dictionary holds one key.
					context.numTasks = new Dictionary<Lime.IntVector2, int> { [pos1] = 0, [pos2] = 0 };
					context.t1 = null;
					context.t2 = null;
					playSecondSounds = true;
					if (cell1.Item != null) {
						context.t1 = screen.pausable.Tasks.Add(context.ClawMoveTask(screen.claws[0], cell1.Item, pos1, pos2, separately ? 0 : -3, true));
						// When the first claw has started, the second claw plays no sounds if both
						// are launched at once, so only one set of sounds is heard.
						playSecondSounds = false;
					}
					// When the moves are not separate, the second claw starts 0.3 later in state 2
					// and plays its own sounds.
					if (!separately) {
						current = 0.3f;
						this.state = 2;
						return true;
					}
					break;
				case 2:
					this.state = -1;
					playSecondSounds = true;
					break;
				case 3:
					this.state = -1;
					screen.board.Locked = false;
					return false;
				}
				// Both the same-step path (break in state 1) and the delayed path (state 2) reach
				// here to start the second claw if its cell holds an item.
				if (cell2.Item != null) {
					context.t2 = screen.pausable.Tasks.Add(context.ClawMoveTask(screen.claws[1], cell2.Item, pos2, pos1, separately ? 0 : 7, playSecondSounds));
				}
				// Waits until AnyClawTaskRunning reports false, then state 3 unlocks the board and
				// ends the sequence.
				current = Lime.Task.WaitWhile(context.AnyClawTaskRunning);
				this.state = 3;
				return true;
			}
			object global::System.Collections.Generic.IEnumerator<object>.Current {
				[global::System.Diagnostics.DebuggerHiddenAttribute]
				get {
					return this.current;
				}
			}
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			void global::System.Collections.IEnumerator.Reset()
			{
				throw new global::System.NotSupportedException();
			}
			object global::System.Collections.IEnumerator.Current {
				[global::System.Diagnostics.DebuggerHiddenAttribute]
				get {
					return this.current;
				}
			}
		}
		private sealed class RunAwayMatchAroundClosure
		{
			public MatchAround ma;
			public GameScreen screen;
			public RunAwayMatchAroundClosure()
			{
			}
			/// <summary>
			/// After a 0.6 wait, it plays Run when this is the only match-around and Jump
			/// otherwise. It then enables auto removal, hits the target, and lastly runs the Remove
			/// animation through RunAnimationAndDie.
			/// </summary>
			internal System.Collections.Generic.IEnumerator<object> RunAwayMatchAroundTask()
			{
				yield return 0.6;
				this.ma.Visual["Item"].Layer = 43;
				if (screen.board.MatchArounds.Count == 1) {
					yield return this.ma.Visual.RunAnimation("Run");
				} else {
					yield return this.ma.Visual.RunAnimation("Jump");
				}
				screen.board.DisableParallelMovesInThisAreaOnly = true;
				this.ma.DontAutoRemove = false;
				this.ma.Hit(
					screen.board,
					new DamageReason("Renrolin", null),
					false
				);
				yield return this.ma.Visual.RunAnimationAndDie("Remove");
			}
		}
		private sealed class StartFlyingCapsAnimationClosure
		{
			public GameScreen screen;
			public Lime.Widget anim;
			public Lime.Widget w;
			public Action waitAnimationCallback;
			public StartFlyingCapsAnimationClosure()
			{
			}
			/// <summary>
			/// Flies widget w from its place on the board into the first MatchAround goal's view;
			/// First throws InvalidOperationException if there is none.
			/// </summary>
			internal void StartFlight()
			{
				Lime.Widget target = (
					screen.Goals.First(g => g.Type == GoalType.MatchAround).View as Lime.Widget
				);
		
				Lime.Vector2 targetPositionInitial = this.screen.PrepareFlyingSpline(
					this.anim,
					this.w.CalcTransitionToSpaceOf(screen.boardContainer) * (w.Size * Lime.Vector2.Half),
					target
				);
		
				var containerFrom = anim["Container"];
				// Empties the anim's Container before moving w in, so w is its only child, centred
				// and scaled by the vector PrepareFlyingSpline returns.
				containerFrom.Nodes.Clear();
				w.Unlink();
				containerFrom.AddNode(w);
				w.CenterOnParent();
				w.Scale *= targetPositionInitial;
				anim.RunAnimationAndDie("Start");
			}
			/// <summary>
			/// Makes anim visible and runs the callback before the flight starts.
			/// </summary>
			internal void OnWidgetAnimationStopped()
			{
				anim.Visible = true;
				waitAnimationCallback();
				StartFlight();
			}
		}
		private sealed class SlinkyKB2Closure
		{
			public GameScreen screen;
			public MatchAround[] matchArounds;
			public List<Lime.Widget>[] fakeFlyingAnims;
			public Tuple<Lime.Widget, int>[] collectibles;
			public int currentTarget;
			public SlinkyKB2Closure()
			{
			}
			/// <summary>
			/// Runs on every update of the screen root and removes each completed target once none
			/// of its queued flying frames remain.
			/// </summary>
			internal void RemoveCollectedTargets(float delta)
			{
				for (int i = 0; i < this.matchArounds.Length; i++) {
					if (this.matchArounds[i] != null && this.matchArounds[i].IsCompleted && fakeFlyingAnims[i].Count == 0) {
						var ma = this.matchArounds[i];
						// Clearing the slot before the hit makes each target get hit and removed
						// only once.
						this.matchArounds[i] = null;
						ma.DontAutoRemove = false;
						ma.Hit(
							screen.board,
							new DamageReason("Renrolin", null),
							false
						);
						ma.Visual.RunAnimation("Remove");
						ma
							.Visual
							.AnimationStopped += ma.Visual.Unlink;
					}
				}
			}
			/// <summary>
			/// Picks the lowest collectible index whose target still has queued frames, or -1 if
			/// there is none.
			/// </summary>
			internal void FindTarget()
			{
				for (int i = 0; i < this.collectibles.Length; i++) {
					var arr = this.collectibles[i];
					if (arr != null && fakeFlyingAnims[arr.Item2].Count > 0) {
						currentTarget = i;
						return;
					}
				}
				currentTarget = -1;
			}
		}
		private sealed class SlinkyKB2HitClosure
		{
			public List<Lime.Widget> ffa;
			public GameScreen.SlinkyKB2Closure context;
			public SlinkyKB2HitClosure()
			{
			}
			/// <summary>
			/// Each hit queues one hidden frame for the Slinky to use up on a pickup. Bot runs
			/// queue nothing, so their targets are removed as soon as they complete.
			/// </summary>
			internal void OnHit()
			{
				if (Match.Testing.Bot.Running) {
					return;
				}
				var anim = new Lime.Frame {
					Id = GoalType.MatchAround.ToString(),
					Visible = false,
				};
				this.context.screen.flyingAnimsContainer.AddNode(anim);
				this.ffa.Add(anim);
			}
		}
		private sealed class SlinkyKB2Iterator : global::System.Collections.Generic.IEnumerator<object>, global::System.IDisposable, global::System.Collections.IEnumerator
		{
			int state;
			object current;
			public GameScreen screen;
			public int numPieces;
			public string piecePrefix;
			GameScreen.SlinkyKB2Closure context;
			KBCharSlot slinkySlot;
			bool slotShown;
			Lime.Widget placeholder;
			Lime.Widget character;
			Lime.Widget collectible;
			int matchAroundIndex;
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			public SlinkyKB2Iterator(int initialState)
			{
				this.state = initialState;
			}
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			void global::System.IDisposable.Dispose()
			{
			}
			/// <summary>
			/// Setup happens in state 0, and states 1 to 2 poll for a target, showing the slot
			/// while idle. States 3 to 6 hide the slot, grab, hide the collectible, wait, and use
			/// up one queued frame. No state returns false, so it keeps cycling.
			/// </summary>
			bool global::System.Collections.IEnumerator.MoveNext()
			{
				var screen = this.screen;
				switch (this.state) {
				default:
					return false;
				case 0:
					state = -1;
					context = new GameScreen.SlinkyKB2Closure();
					context.screen = screen;
					// Completed targets must not remove themselves while their pieces are still
					// being collected; RemoveCollectedTargets removes them once every flying piece is gone.
					foreach (var ma in screen.board.MatchArounds) {
						ma.DontAutoRemove = true;
					}
					context.matchArounds = screen.board.MatchArounds.ToArray();
					// Collectibles are laid out target by target: with 2 targets and 3 pieces,
					// target 1's second piece (named piecePrefix + "2") sits at index 1 * 3 + 1 =
					// 4.
					context.collectibles = new Tuple<Lime.Widget, int>[context.matchArounds.Length * numPieces];
					context.fakeFlyingAnims = new List<Lime.Widget>[context.matchArounds.Length];
					for (int i = 0; i < context.matchArounds.Length; i++) {
						var hitHandler = new GameScreen.SlinkyKB2HitClosure();
						hitHandler.context = context;
						for (int j = 0; j < numPieces; j++) {
							hitHandler.context.collectibles[i * numPieces + j] = Tuple.Create(
								hitHandler.context.matchArounds[i].Visual[piecePrefix + (j + 1)],
								i
							);
						}
						hitHandler.ffa = new List<Lime.Widget>();
						hitHandler.context.fakeFlyingAnims[i] = hitHandler.ffa;
						hitHandler.context.matchArounds[i].OnHit += hitHandler.OnHit;
					}
					screen.Root.Updating += context.RemoveCollectedTargets;
					context.currentTarget = -1;
					slinkySlot = screen.kbChars.Find(Character.Slinky);
					// The slot starts as shown, so the first pickup hides it first.
					slotShown = true;
					placeholder = screen.LoadBoardPlaceholderCharacter("Char_Slinky");
					character = placeholder["Char_Slinky"];
					((Lime.Frame)character).ClipByWidget = screen.Root["ClipMaskBottom_KB"];
					return NextTarget();
				case 1:
					this.state = -1;
					context.FindTarget();
					// While the slot is shown and there is no target, NextTarget yields null and
					// this state polls again each frame.
					if (slotShown || context.currentTarget >= 0) {
						return NextTarget();
					}
					current = slinkySlot.Show();
					this.state = 2;
					return true;
				case 2:
					this.state = -1;
					slotShown = true;
					return NextTarget();
				case 3:
					this.state = -1;
					slotShown = false;
					return Grab();
				case 4:
					this.state = -1;
					collectible.Visible = false;
					current = placeholder;
					this.state = 5;
					return true;
				case 5:
					this.state = -1;
					// Each pickup consumes one pending flying anim of its target in order, letting
					// RemoveCollectedTargets remove the target after the last one.
					context.fakeFlyingAnims[matchAroundIndex][0].Unlink();
					context.fakeFlyingAnims[matchAroundIndex].RemoveAt(0);
					placeholder.Visible = false;
					// Clearing the entry stops FindTarget from choosing the same piece again.
					context.collectibles[context.currentTarget] = null;
					context.currentTarget = -1;
					current = 0.1f;
					this.state = 6;
					return true;
				case 6:
					this.state = -1;
					collectible = null;
					return NextTarget();
				}
			}
			/// <summary>
			/// With no target, it waits a frame and polls in state 1. With a target, it records the
			/// collectible and its target index, then grabs at once if the slot is hidden, or first
			/// hides it and waits 0.1.
			/// </summary>
			bool NextTarget()
			{
				if (context.currentTarget < 0) {
					current = null;
					this.state = 1;
					return true;
				}
				collectible = context.collectibles[context.currentTarget].Item1;
				matchAroundIndex = context.collectibles[context.currentTarget].Item2;
				if (!slotShown) {
					return Grab();
				}
				slinkySlot.Hide();
				current = 0.1f;
				this.state = 3;
				return true;
			}
			bool Grab()
			{
				// Moves the character to the collectible by converting the collectible's position
				// from its parent's space into the character's parent space.
				character.Position = collectible.ParentWidget.CalcTransitionToSpaceOf(character.ParentWidget) * collectible.Position;
				placeholder.Visible = true;
				placeholder.RunAnimation("Grab");
				current = Toolbox.WaitMarkerPass(placeholder, "Take");
				this.state = 4;
				return true;
			}
			object global::System.Collections.Generic.IEnumerator<object>.Current {
				[global::System.Diagnostics.DebuggerHiddenAttribute]
				get {
					return this.current;
				}
			}
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			void global::System.Collections.IEnumerator.Reset()
			{
				throw new global::System.NotSupportedException();
			}
			object global::System.Collections.IEnumerator.Current {
				[global::System.Diagnostics.DebuggerHiddenAttribute]
				get {
					return this.current;
				}
			}
		}
		private sealed class LoadDialogClosure
		{
			public GameScreen screen;
			public Lime.Button inGameMenuButton;
			public LoadDialogClosure()
			{
			}
			internal void ShowPauseScreen()
			{
				screen.Root["PauseScreen"].RunAnimation("Show");
			}
			internal void HidePauseScreen()
			{
				screen.Root["PauseScreen"].RunAnimation("Hide");
			}
			internal void AddHideInGameMenuButtonTask()
			{
				// Runs the hide task on the IngameMenu widget's task list.
				screen.Root["IngameMenu"].Tasks.Add(HideInGameMenuButtonTask);
			}
			/// <summary>
			/// Hides the in-game menu button and shows it again once GameScreen is the top dialog.
			/// </summary>
			internal System.Collections.Generic.IEnumerator<object> HideInGameMenuButtonTask()
			{
				this.inGameMenuButton.Visible = false;
				yield return Lime.Task.WaitWhile(
					() => !(Dialog.Top is GameScreen)
				);
				this.inGameMenuButton.Visible = true;
			}
			/// <summary>
			/// During bot runs no checkpoint is taken; otherwise the board is snapshotted and saved
			/// with the screen.
			/// </summary>
			internal void SaveTurnCheckpoint()
			{
				if (Bot.Running) {
					return;
				}
				Bot.SavedCheckpoint = new Bot.TurnCheckpoint(this.screen.board);
				Bot.SaveCheckpoint(Bot.SavedCheckpoint, this.screen.board, this.screen);
			}
			internal void OnLevelCompleted(object s, LevelCompleteArgs e)
			{
				// Refreshes the play summary before passing it to achievements, so they get the
				// current one.
				this.screen.UpdateLevelPlaySummary();
				The.Progress.Achievements.OnLevelCompleted(
					e,
					this.screen.LevelPlaySummary
				);
			}
		}
		private sealed partial class LoadDialogIterator : global::System.Collections.Generic.IEnumerator<object>, global::System.IDisposable, global::System.Collections.IEnumerator
		{
			int state;
			object current;
			public GameScreen screen;
			GameScreen.LoadDialogClosure context;
			public bool noCoinsReward;
			public KBCharsConfig kbCharsConfig;
			Lime.Widget iud;
			Lime.Widget iue;
			Lime.Widget iuf;
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			public LoadDialogIterator(int initialState)
			{
				// The starting step comes from initialState; Dispose does nothing.
				this.state = initialState;
			}
			[global::System.Diagnostics.DebuggerHiddenAttribute]
			void global::System.IDisposable.Dispose()
			{
			}
		}
	}
}
