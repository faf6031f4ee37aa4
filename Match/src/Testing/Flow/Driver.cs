/*
 * Loads a test script from the bundle or the asset server and evaluates it with a fresh Lisp
 * interpreter. Its built-in functions are generators that yield steps. Update then walks a stack
 * of enumerators once per frame. A number yielded by a step becomes a wait in seconds, and any
 * other value ends that frame's work. The test passes when the stack empties and fails on the
 * first exception; either way the result goes to the log and the console. A tree inspector lists
 * the bundle's tests and starts the one picked, and Init must be called before Update does
 * anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;

namespace Match.Testing.Flow
{
	/// <summary>
	/// Runs flow tests: Lisp scripts (see Lisp) that drive the game as a player would. Besides
	/// the Lisp core a test has
	///   (wait S)            lets S seconds of game time pass,
	///   (wait-for ID [S])   waits until a visible widget with that id is on screen (at most S
	///                       seconds, default 30; the test fails after that),
	///   (tap ID)            taps the visible widget with that id, topmost dialog first,
	///   (visible ID)        t when a visible widget with that id is on screen, else nil,
	///   (log ...)           writes its arguments to the log,
	///   (fail ...)          stops the test as failed.
	/// Tests are Tests/&lt;name&gt;.txt in the asset bundle or on the asset server. The driver is
	/// stepped by Update each frame; with SpeedUp the application runs UpdateIterationCount
	/// updates of FrameDeltaTime milliseconds a frame.
	/// </summary>
	public static class Driver
	{
		private const string TestsFolder = "Tests/";
		private const string TestExtension = ".txt";
		private const float DefaultWaitForTimeout = 30;

		/// <summary>
		/// Set by Run and cleared by Finish, so it is true only while a test is running.
		/// </summary>
		public static bool Running { get; private set; }
		public static bool SpeedUp;
		public static bool Paused;
		/// <summary>
		/// 1000 / 60 is about 16.67 ms, one 60 Hz frame.
		/// </summary>
		public static float FrameDeltaTime = 1000f / 60;
		public static int UpdateIterationCount = 10;
		public static bool DrawAttensionOnMissingTexture;
		/// <summary>
		/// True only while an inspector exists and its root has a parent.
		/// </summary>
		public static bool isGuiShown => inspector != null && inspector.baseRoot.Parent != null;

		private static bool initialized;
		private static string testName;
		/// <summary>
		/// The top enumerator is the one being stepped. Nested generators are pushed above their
		/// caller and run to the end before the caller resumes.
		/// </summary>
		private static readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		/// <summary>
		/// Seconds left before the next step, counted down by Update.
		/// </summary>
		private static float waitTime;
		/// <summary>
		/// Sum of the deltas seen while a test runs and is not paused. It is never reset, and
		/// wait-for measures its timeouts as differences of it.
		/// </summary>
		private static float gameTime;
		private static TreeInspector inspector;

		public static void Init()
		{
			initialized = true;
		}

		public static void LoadAndRunTestFromBundle(string name, bool fast)
		{
			// For example, the name "Intro" gives "Tests/Intro.txt".
			var path = TestsFolder + name + TestExtension;
			if (!AssetBundle.Current.FileExists(path)) {
				Report(name, false, "no test " + path + " in the bundle");
				return;
			}
			string source;
			using (var stream = AssetBundle.Current.OpenFile(path))
			using (var reader = new StreamReader(stream)) {
				source = reader.ReadToEnd();
			}
			Run(name, source, fast);
		}

		public static async void LoadAndRunTestFromServer(string name, bool fast)
		{
			var url = RemoteStorage.AssetServerUrl + TestsFolder + name + TestExtension;
			var result = await GameHttpClient.Instance.GetStringAsync(url);
			// Run resets the static state that Update reads each frame, so the download result is
			// handled on the main thread.
			Lime.Application.InvokeOnMainThread(() => {
				// A non-Ok status and a null body both fail the test. The message uses the
				// exception if there is one, otherwise the status name.
				if (result.Status != GameHttpClient.StatusCode.Ok || result.Value == null) {
					Report(name, false, "can't download " + url + ": " + (result.Exception?.Message ?? result.Status.ToString()));
				} else {
					Run(name, result.Value, fast);
				}
			});
		}

		public static void Update(float delta)
		{
			// Before Init, with no test running, or while paused, nothing advances, not even
			// gameTime.
			if (!initialized || !Running || Paused) {
				return;
			}
			gameTime += delta;
			// A wait uses up whole frames, and any overshoot is dropped. For (wait 1) with a delta
			// of 0.4, waitTime goes 1, 0.6, 0.2, then -0.2, and the next step runs on the fourth
			// frame.
			if (waitTime > 0) {
				waitTime -= delta;
				return;
			}
			try {
				while (stack.Count > 0) {
					var top = stack.Peek();
					// An exhausted enumerator is popped, and its caller resumes in the same frame.
					if (!top.MoveNext()) {
						stack.Pop();
						continue;
					}
					var step = top.Current;
					if (step is IEnumerator nested) {
						stack.Push(nested);
						continue;
					}
					// Strings are sequences of chars, so they are kept out here and treated as
					// plain steps.
					if (step is IEnumerable sequence && !(step is string)) {
						stack.Push(sequence.GetEnumerator());
						continue;
					}
					// Only float, double and int set a wait. Null, true or any other value just
					// ends this frame's work.
					if (step is float || step is double || step is int) {
						waitTime = Convert.ToSingle(step);
					}
					return;
				}
				// An empty stack means every step ran, so the test passed.
				Finish(true, null);
			} catch (System.Exception e) {
				Finish(false, e.Message);
			}
		}

		public static void ShowTestsScene()
		{
			if (inspector != null) {
				return;
			}
			inspector = new TreeInspector(new TestsModel());
			// Picking an item does nothing but swap in a fresh list; tests start through
			// NavigateInto.
			inspector.OnPick = PickNothing;
			inspector.baseRoot.PushToNode(The.World);
		}

		public static void HideTestsScene()
		{
			if (inspector == null) {
				return;
			}
			inspector.baseRoot.Input.DerestrictScope();
			inspector.baseRoot.Unlink();
			// Clearing the field lets ShowTestsScene build a new inspector, and isGuiShown turns
			// false.
			inspector = null;
		}

		private static IEnumerable<object> PickNothing(TaskResult<ITreeInspectorModel> model)
		{
			model.Value = new TestsModel();
			yield break;
		}

		private static void Run(string name, string source, bool fast)
		{
			// The test that was running is reported as failed; its steps are dropped when the
			// stack is cleared below.
			if (Running) {
				Report(testName, false, "interrupted by " + name);
			}
			// Each test gets its own interpreter, so global definitions made by one test do not
			// carry over to the next.
			var lisp = CreateLisp();
			stack.Clear();
			waitTime = 0;
			testName = name;
			// Finish turns SpeedUp off again, whatever the result.
			SpeedUp = fast;
			Paused = false;
			Running = true;
			Logger.Write("Test {0} started", name);
			try {
				// An exception thrown while the script is parsed or evaluated here fails the test
				// at once; exceptions thrown later while stepping are caught in Update.
				stack.Push(Steps(lisp.Eval(lisp.Parse(source), null)).GetEnumerator());
			} catch (System.Exception e) {
				Finish(false, e.Message);
			}
		}

		/// <summary>
		/// The script's own result is not a step.
		/// </summary>
		private static IEnumerable<object> Steps(IEnumerable<object> evaluation)
		{
			foreach (var step in evaluation) {
				// Only non-node values reach Update, such as numbers, null and true.
				if (!(step is Lisp.Node)) {
					yield return step;
				}
			}
		}

		private static void Finish(bool passed, string message)
		{
			stack.Clear();
			Running = false;
			SpeedUp = false;
			Report(testName, passed, message);
		}

		private static void Report(string name, bool passed, string message)
		{
			// For example "Test Intro passed", or "Test Intro failed: No visible widget Play to
			// tap".
			var text = $"Test {name} " + (passed ? "passed" : "failed: " + message);
			Logger.Write("{0}", text);
			Console.WriteLine(text);
		}

		private static Lisp CreateLisp()
		{
			var lisp = new Lisp();
			void Add(string name, Func<List<Lisp.Node>, IEnumerable<object>> function) =>
				lisp.globalEnv[name] = new Lisp.LambdaNode(lisp, function);

			Add("wait", args => WaitImpl(lisp, args));
			Add("wait-for", args => WaitForImpl(lisp, args));
			Add("tap", args => TapImpl(lisp, args));
			// Yields a single bool, which ends the frame like any other non-number step.
			Add("visible", args => new object[] { FindVisibleWidget(Text(lisp, args, 0)) != null });
			Add("log", args => {
				Logger.Write("Test {0}: {1}", testName, string.Join(" ", args));
				// The single null makes each log call use up one frame.
				return new object[] { null };
			});
			Add("fail", args => throw new Lisp.Exception(lisp, string.Join(" ", args)));
			return lisp;
		}

		private static string Text(Lisp lisp, List<Lisp.Node> args, int index)
		{
			// Index is 0-based, but the message counts from 1, so a missing first argument reports
			// "Argument 1 is missing".
			if (args.Count <= index) {
				throw new Lisp.Exception(lisp, "Argument {0} is missing", index + 1);
			}
			return args[index].AsSymbol.Name;
		}

		private static IEnumerable<object> WaitImpl(Lisp lisp, List<Lisp.Node> args)
		{
			// The number sets waitTime in Update. The null that follows takes one more frame once
			// the wait is over.
			yield return (float)args[0].AsSymbol.ToDouble();
			yield return null;
		}

		private static IEnumerable<object> WaitForImpl(Lisp lisp, List<Lisp.Node> args)
		{
			var id = Text(lisp, args, 0);
			var timeout = args.Count > 1 ? (float)args[1].AsSymbol.ToDouble() : DefaultWaitForTimeout;
			var start = gameTime;
			// Checked once per frame. With the default timeout, the exception comes on the first
			// check where more than 30 seconds of gameTime have passed since the call.
			while (FindVisibleWidget(id) == null) {
				if (gameTime - start > timeout) {
					throw new Lisp.Exception(lisp, "{0} did not appear in {1} s", id, timeout);
				}
				yield return null;
			}
			// Even a widget that is already visible costs one frame.
			yield return true;
		}

		private static IEnumerable<object> TapImpl(Lisp lisp, List<Lisp.Node> args)
		{
			var id = Text(lisp, args, 0);
			// Unlike wait-for, tap does not wait: the widget must already be visible.
			var widget = FindVisibleWidget(id) ?? throw new Lisp.Exception(lisp, "No visible widget {0} to tap", id);
			if (widget.Clicked == null) {
				throw new Lisp.Exception(lisp, "Widget {0} does not react to taps", id);
			}
			// Clicked runs at once. The null and the true then give the game two frames before the
			// next step.
			widget.Clicked();
			yield return null;
			yield return true;
		}

		/// <summary>
		/// Looks through the world's top-level nodes from the topmost, which is the first.
		/// </summary>
		private static Widget FindVisibleWidget(string id)
		{
			// The first top-level node that holds a match wins, even when a lower node also holds
			// one. The top node itself is checked too.
			foreach (var top in The.World.Nodes.ToList()) {
				var candidates = new[] { top }.Concat(top.Descendants);
				var widget = candidates.OfType<Widget>().FirstOrDefault(w => w.Id == id && w.GloballyVisible);
				if (widget != null) {
					return widget;
				}
			}
			return null;
		}

		private class TestsModel : ITreeInspectorModel
		{
			/// <summary>
			/// Test names without the folder or the extension, sorted. tests is the list being
			/// shown, either allTests or a search result.
			/// </summary>
			private readonly List<string> allTests;
			private List<string> tests;

			public TestsModel()
			{
				allTests = AssetBundle.Current.EnumerateFiles(TestsFolder, TestExtension)
					.Where(p => p.StartsWith(TestsFolder) && p.EndsWith(TestExtension))
					.Select(p => p.Substring(TestsFolder.Length, p.Length - TestsFolder.Length - TestExtension.Length))
					.OrderBy(n => n)
					.ToList();
				tests = allTests;
			}

			public string Path => TestsFolder;

			public int GetItemCount() => tests.Count;

			public void Data(int index, out TreeInspector.ItemData data)
			{
				data = new TreeInspector.ItemData { Text = tests[index], MoreText = "Run test " + tests[index] };
			}

			public void OnMakeCurrent(int index)
			{
			}

			public void NavigateUp()
			{
				// Going up drops a search filter.
				tests = allTests;
			}

			public ITreeInspectorModel NavigateInto(int index)
			{
				var name = tests[index];
				HideTestsScene();
				// Reuses the current SpeedUp. Finish clears it, so this is false after a test
				// unless it was set again.
				LoadAndRunTestFromBundle(name, SpeedUp);
				// Returning null gives no child list; the inspector is already hidden.
				return null;
			}

			public ITreeInspectorModel Search(string text)
			{
				var found = new TestsModel();
				// Case-insensitive substring match, and a null text matches every test. Each
				// search builds a new model, which enumerates the bundle again.
				found.tests = allTests.Where(n => n.IndexOf(text ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
				return found;
			}
		}
	}
}
