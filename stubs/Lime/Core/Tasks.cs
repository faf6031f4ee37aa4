// Stand-in for the Lime engine: cooperative tasks over IEnumerator<object> and task lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	/// <summary>
	/// Runs coroutine tasks: TaskList.Update advances each live task, and each Task steps a stack
	/// of nested enumerators, pausing on whatever they yield.
	/// </summary>
	public class TaskResult<T>
	{
		public T Value;

		public TaskResult()
		{
		}

		public TaskResult(T value)
		{
			Value = value;
		}
	}

	/// <summary>
	/// A task yields this to wait while the predicate holds (it gets the time that passed).
	/// </summary>
	public class WaitPredicate
	{
		private readonly Func<float, bool> predicate;
		private float totalTime;

		public WaitPredicate(Func<bool> predicate)
		{
			this.predicate = t => predicate();
		}

		public WaitPredicate(Func<float, bool> predicate)
		{
			this.predicate = predicate;
		}

		public virtual bool Evaluate(float delta)
		{
			totalTime += delta;
			return predicate(totalTime);
		}
	}

	/// <summary>
	/// Runs an IEnumerator&lt;object&gt;: null waits a frame, a number waits that many seconds, an
	/// enumerator (or enumerable) runs nested first, a Task or System.Threading.Tasks.Task is waited on,
	/// a WaitPredicate waits while it holds.
	/// </summary>
	public class Task : IDisposable
	{
		[ThreadStatic]
		private static Task current;

		private readonly Stack<IEnumerator<object>> stack = new Stack<IEnumerator<object>>();
		private double waitTime;
		private Task waitTask;
		private System.Threading.Tasks.Task waitSystemTask;
		private WaitPredicate waitPredicate;

		public static Task Current => current;

		public object Tag { get; set; }
		public float Delta { get; private set; }
		public bool Completed { get; private set; }
		public bool Suspended { get; set; }
		public TaskList Owner { get; internal set; }
		public event Action Stopped;

		public Task(IEnumerator<object> e, object tag = null)
		{
			stack.Push(e);
			Tag = tag;
		}

		public Task(IEnumerable<object> e, object tag = null) : this(e.GetEnumerator(), tag)
		{
		}

		public void Advance() => Advance(current?.Delta ?? 0);

		public void Advance(float delta)
		{
			if (Completed) {
				return;
			}
			var saved = current;
			current = this;
			Delta = delta;
			try {
				if (waitTime > 0) {
					waitTime -= delta;
					if (waitTime > 1e-5) {
						return;
					}
					waitTime = 0;
				}
				if (waitTask != null) {
					if (!waitTask.Completed) {
						return;
					}
					waitTask = null;
				}
				if (waitSystemTask != null) {
					if (!waitSystemTask.IsCompleted) {
						return;
					}
					waitSystemTask = null;
				}
				if (waitPredicate != null) {
					if (waitPredicate.Evaluate(delta)) {
						return;
					}
					waitPredicate = null;
				}
				Step();
			} finally {
				current = saved;
			}
		}

		private void Step()
		{
			while (stack.Count > 0) {
				var e = stack.Peek();
				var moved = e.MoveNext();
				if (Completed) {
					return;
				}
				if (!moved) {
					stack.Pop();
					e.Dispose();
					continue;
				}
				var r = e.Current;
				switch (r) {
					case null:
						return;
					case float f:
						if (f > 0) {
							waitTime = f;
						}
						return;
					case double d:
						if (d > 0) {
							waitTime = d;
						}
						return;
					case int i:
						if (i > 0) {
							waitTime = i;
						}
						return;
					case IEnumerator<object> nested:
						stack.Push(nested);
						continue;
					case Task t:
						if (!t.Completed) {
							waitTask = t;
							return;
						}
						continue;
					case System.Threading.Tasks.Task st:
						if (!st.IsCompleted) {
							waitSystemTask = st;
							return;
						}
						continue;
					case Node node:
						if (node.IsAnyAnimationRunning) {
							waitPredicate = new WaitPredicate(() => node.IsAnyAnimationRunning);
							return;
						}
						continue;
					case WaitPredicate wp:
						if (wp.Evaluate(0)) {
							waitPredicate = wp;
							return;
						}
						continue;
					case IEnumerable<object> enumerable:
						stack.Push(enumerable.GetEnumerator());
						continue;
					case IEnumerator other:
						stack.Push(Wrap(other));
						continue;
					default:
						throw new InvalidOperationException($"Invalid object yielded by a task: {r.GetType()}");
				}
			}
			Completed = true;
			Stopped?.Invoke();
		}

		private static IEnumerator<object> Wrap(IEnumerator e)
		{
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}

		public void Dispose()
		{
			while (stack.Count > 0) {
				stack.Pop().Dispose();
			}
			if (!Completed) {
				Completed = true;
				Stopped?.Invoke();
			}
		}

		public static WaitPredicate WaitWhile(Func<bool> predicate) => new WaitPredicate(predicate);

		public static WaitPredicate WaitWhile(Func<float, bool> predicate) => new WaitPredicate(predicate);

		public static IEnumerator<object> Delay(float time)
		{
			yield return time;
		}

		public static IEnumerator<object> Delay(float time, Action action)
		{
			yield return time;
			action();
		}

		public static IEnumerator<object> Repeat(Func<bool> f)
		{
			while (f()) {
				yield return null;
			}
		}

		public static IEnumerator<object> Repeat(Func<float, bool> f)
		{
			while (f(Current?.Delta ?? 0)) {
				yield return null;
			}
		}

		public static IEnumerator<object> ExecuteAsync(Action action)
		{
			var t = System.Threading.Tasks.Task.Run(action);
			yield return t;
		}

		private static IEnumerable<float> Motion(float timePeriod, Func<float, float> shape)
		{
			if (timePeriod <= 0) {
				yield return 1;
				yield break;
			}
			for (float t = 0; t < timePeriod; t += Current?.Delta ?? 0) {
				yield return shape(t / timePeriod);
			}
			yield return 1;
		}

		public static IEnumerable<float> LinearMotion(float timePeriod, float from, float to)
		{
			return Motion(timePeriod, x => x).Select(x => Mathf.Lerp(x, from, to));
		}

		public static IEnumerable<Vector2> LinearMotion(float timePeriod, Vector2 from, Vector2 to)
		{
			return Motion(timePeriod, x => x).Select(x => Vector2.Lerp(x, from, to));
		}

		public static IEnumerable<float> SinMotion(float timePeriod) => SinMotion(timePeriod, 0, 1);

		public static IEnumerable<float> SinMotion(float timePeriod, float from, float to)
		{
			return Motion(timePeriod, x => Mathf.Sin(x * Mathf.HalfPi)).Select(x => Mathf.Lerp(x, from, to));
		}

		public static IEnumerable<Vector2> SinMotion(float timePeriod, Vector2 from, Vector2 to)
		{
			return Motion(timePeriod, x => Mathf.Sin(x * Mathf.HalfPi)).Select(x => Vector2.Lerp(x, from, to));
		}

		public static IEnumerable<float> SqrtMotion(float timePeriod, float from, float to)
		{
			return Motion(timePeriod, x => Mathf.Sqrt(x)).Select(x => Mathf.Lerp(x, from, to));
		}

		public static IEnumerable<Vector2> SqrtMotion(float timePeriod, Vector2 from, Vector2 to)
		{
			return Motion(timePeriod, x => Mathf.Sqrt(x)).Select(x => Vector2.Lerp(x, from, to));
		}

		public override string ToString() => Tag?.ToString() ?? "Task";
	}

	public class TaskList : IEnumerable<Task>
	{
		[ThreadStatic]
		private static TaskList current;

		private readonly List<Task> tasks = new List<Task>();

		public static TaskList Current => current;
		public Node Node { get; private set; }

		public TaskList()
		{
		}

		public TaskList(Node node)
		{
			Node = node;
		}

		public int Count => tasks.Count;

		public Task Add(IEnumerator<object> e, object tag = null)
		{
			return Add(new Task(e, tag));
		}

		public Task Add(Func<IEnumerator<object>> f, object tag = null)
		{
			return Add(new Task(f(), tag));
		}

		public Task Add(IEnumerable<object> e, object tag = null)
		{
			return Add(new Task(e.GetEnumerator(), tag));
		}

		public Task Add(Task task)
		{
			task.Owner = this;
			tasks.Add(task);
			return task;
		}

		public Task Replace(IEnumerator<object> e, object tag)
		{
			StopByTag(tag);
			return Add(e, tag);
		}

		public void Update(float delta)
		{
			if (tasks.Count == 0) {
				return;
			}
			var saved = current;
			current = this;
			try {
				foreach (var t in tasks.ToArray()) {
					if (t.Completed || t.Suspended) {
						continue;
					}
					t.Advance(delta);
				}
			} finally {
				current = saved;
			}
			tasks.RemoveAll(t => t.Completed);
		}

		/// <summary>
		/// Suspends every task in the list; <see cref="Resume"/> lets them go on.
		/// </summary>
		public void Stop()
		{
			foreach (var t in tasks) {
				t.Suspended = true;
			}
		}

		public void Resume()
		{
			foreach (var t in tasks) {
				t.Suspended = false;
			}
		}

		public void Stop(Predicate<Task> match)
		{
			foreach (var t in tasks.Where(t => match(t)).ToList()) {
				tasks.Remove(t);
				t.Dispose();
			}
		}

		public void StopByTag(object tag)
		{
			Stop(t => Equals(t.Tag, tag));
		}

		public bool AnyTagged(object tag) => tasks.Any(t => Equals(t.Tag, tag) && !t.Completed);

		public bool Remove(Task task)
		{
			if (tasks.Remove(task)) {
				task.Dispose();
				return true;
			}
			return false;
		}

		public int RemoveAll(Predicate<Task> match)
		{
			var removed = tasks.Where(t => match(t)).ToList();
			foreach (var t in removed) {
				tasks.Remove(t);
				t.Dispose();
			}
			return removed.Count;
		}

		public void Clear()
		{
			Stop(t => true);
		}

		public IEnumerator<Task> GetEnumerator() => ((IEnumerable<Task>)tasks.ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
