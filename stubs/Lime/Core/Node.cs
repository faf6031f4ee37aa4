// Stand-in for the Lime engine: the node tree (ids, parents, lookup, clone, components, update loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	/// <summary>
	/// Imitates Lime's node tree: each node owns its child list, components, animations, animators
	/// and lazily made task lists, and Update runs behaviours, tasks and animations, then the
	/// children, then late tasks and late behaviour updates. Unlike Lime, which deserializes the
	/// scene file from the asset bundle, CreateFromAssetBundle here never reads a file and ignores
	/// its persistence argument. It gives a blank root, and in a blank scene a lookup that finds
	/// nothing adds blank nodes rather than throwing. Each missing path segment becomes a Button,
	/// except that the last one takes the asked type.
	/// </summary>
	public delegate void UpdateHandler(float delta);

	public interface IAnimable
	{
		IAnimable Owner { get; set; }
	}

	public interface IAnimationHost
	{
		AnimatorCollection Animators { get; }
	}

	public static class AnimableExtensions
	{
		public static IAnimationHost GetAnimationHost(this IAnimable animable)
		{
			for (var a = animable; a != null; a = a.Owner) {
				if (a is IAnimationHost host) {
					return host;
				}
			}
			return null;
		}

		public static void UnbindAnimators(this IAnimable animable)
		{
			var host = animable.GetAnimationHost();
			if (host == null) {
				return;
			}
			foreach (var a in host.Animators.ToList()) {
				if (a.Animable == animable) {
					a.Unbind();
				}
			}
		}
	}

	[Flags]
	public enum TangerineFlags
	{
		None = 0,
		Hidden = 1,
		Locked = 2,
		Shown = 4,
		DisplayContent = 8,
		ColorMask = 0xf0,
	}

	public class Node : IDisposable, IAnimationHost, IAnimable, IRenderChainBuilder
	{
		/// <summary>
		/// May supply the scene's root (for example from a cache): returns true when it did.
		/// </summary>
		public delegate bool SceneLoadingDelegate(string path, ref Node instance, bool external, bool ignoreExternals);
		public delegate void SceneLoadedDelegate(string path, Node instance, bool external);

		public static System.Threading.ThreadLocal<SceneLoadingDelegate> SceneLoading;
		public static System.Threading.ThreadLocal<SceneLoadedDelegate> SceneLoaded;

		/// <summary>
		/// Marks the root of a scene that came from an asset bundle path.
		/// </summary>
		public class AssetBundlePathComponent : NodeComponent
		{
			public string Path;

			public AssetBundlePathComponent() { }

			public AssetBundlePathComponent(string path)
			{
				Path = path;
			}
		}

		private TaskList tasks;
		private TaskList lateTasks;
		private CompoundPresenter compoundPresenter;
		private CompoundPresenter compoundPostPresenter;
		private IPresenter presenter;
		private IPresenter postPresenter;
		private bool presenterIsCompound;
		private bool postPresenterIsCompound;
		private TangerineFlags tangerineFlags;
		private bool disposed;
		internal bool isBlank;

		public string Id { get; set; }
		public string Tag { get; set; }
		public object UserData { get; set; }
		public string ContentsPath { get; set; }
		public Node Parent { get; internal set; }
		public NodeList Nodes { get; private set; }
		public NodeComponentCollection Components { get; private set; }
		public AnimationCollection Animations { get; private set; }
		public AnimatorCollection Animators { get; private set; }
		public int Layer { get; set; }
		public bool HitTestTarget { get; set; }
		public float AnimationSpeed { get; set; } = 1;
		public IRenderChainBuilder RenderChainBuilder { get; set; }
		public UpdateHandler Updating;
		public UpdateHandler Updated;

		public Node()
		{
			Nodes = new NodeList(this);
			Components = new NodeComponentCollection(this);
			Animations = new AnimationCollection(this);
			Animators = new AnimatorCollection(this);
			RenderChainBuilder = this;
		}

		IAnimable IAnimable.Owner { get => Parent; set { } }

		public Widget AsWidget => this as Widget;
		public T As<T>() where T : class => this as T;
		public IText AsText() => this as IText;
		public T GetComponent<T>() where T : class => Components.Get<T>();
		public List<Folder> Folders { get; set; } = new List<Folder>();
		public Node3D AsNode3D => this as Node3D;
		/// <summary>The nearest widget above this node (a blank scene may put a widget straight under a 3D node).</summary>
		public Widget ParentWidget
		{
			get {
				for (var n = Parent; n != null; n = n.Parent) {
					if (n is Widget w) {
						return w;
					}
				}
				return null;
			}
		}
		public Node FirstChild => Nodes.Count > 0 ? Nodes[0] : null;
		public Node LastChild => Nodes.Count > 0 ? Nodes[Nodes.Count - 1] : null;

		public Node NextSibling
		{
			get {
				if (Parent == null) {
					return null;
				}
				var i = Parent.Nodes.IndexOf(this);
				return i + 1 < Parent.Nodes.Count ? Parent.Nodes[i + 1] : null;
			}
		}

		public Node PrevSibling
		{
			get {
				if (Parent == null) {
					return null;
				}
				var i = Parent.Nodes.IndexOf(this);
				return i > 0 ? Parent.Nodes[i - 1] : null;
			}
		}

		public bool IsDisposed => disposed;

		/// <summary>
		/// True when this node belongs to a scene that no file supplied (see <see cref="CreateFromAssetBundle"/>).
		/// </summary>
		public bool IsBlankScene
		{
			get {
				for (var n = this; n != null; n = n.Parent) {
					if (n.isBlank) {
						return true;
					}
				}
				return false;
			}
		}

		public TaskList Tasks => tasks ?? (tasks = new TaskList(this));
		public TaskList LateTasks => lateTasks ?? (lateTasks = new TaskList(this));

		#region Presenters

		public IPresenter Presenter
		{
			get => presenterIsCompound ? compoundPresenter : presenter;
			set {
				presenter = value;
				presenterIsCompound = false;
				compoundPresenter = null;
			}
		}

		public IPresenter PostPresenter
		{
			get => postPresenterIsCompound ? compoundPostPresenter : postPresenter;
			set {
				postPresenter = value;
				postPresenterIsCompound = false;
				compoundPostPresenter = null;
			}
		}

		public CompoundPresenter CompoundPresenter
		{
			get {
				if (!presenterIsCompound) {
					compoundPresenter = new CompoundPresenter(presenter);
					presenterIsCompound = true;
				}
				return compoundPresenter;
			}
		}

		public CompoundPresenter CompoundPostPresenter
		{
			get {
				if (!postPresenterIsCompound) {
					compoundPostPresenter = new CompoundPresenter(postPresenter);
					postPresenterIsCompound = true;
				}
				return compoundPostPresenter;
			}
		}

		#endregion

		#region Animation

		public Animation DefaultAnimation
		{
			get {
				var a = Animations.Find(null);
				if (a == null) {
					a = new Animation();
					Animations.Insert(0, a);
				}
				return a;
			}
		}

		public MarkerList Markers => DefaultAnimation.Markers;

		public bool IsRunning
		{
			get => DefaultAnimation.IsRunning;
			set => DefaultAnimation.IsRunning = value;
		}

		public bool IsStopped
		{
			get => !IsRunning;
			set => IsRunning = !value;
		}

		public string CurrentAnimation
		{
			get => DefaultAnimation.RunningMarkerId;
			set => RunAnimation(value);
		}

		public double AnimationTime
		{
			get => DefaultAnimation.Time;
			set => DefaultAnimation.Time = value;
		}

		public int AnimationFrame
		{
			get => DefaultAnimation.Frame;
			set => DefaultAnimation.Frame = value;
		}

		public Action AnimationStopped
		{
			get => DefaultAnimation.Stopped;
			set => DefaultAnimation.Stopped = value;
		}

		public bool TryRunAnimation(string markerId, string animationId = null, double animationTimeCorrection = 0)
		{
			var animation = animationId == null ? DefaultAnimation : Animations.Find(animationId);
			if (animation == null) {
				if (!IsBlankScene) {
					return false;
				}
				animation = new Animation { Id = animationId };
				Animations.Add(animation);
			}
			return animation.TryRun(markerId, animationTimeCorrection);
		}

		internal Animation FindAnimation(string animationId) => animationId == null ? DefaultAnimation : Animations.Find(animationId);

		/// <summary>
		/// Runs the animation from the marker and returns the node (a task that yields the node waits
		/// for its animations to stop).
		/// </summary>
		public Node RunAnimation(string markerId, string animationId = null)
		{
			if (!TryRunAnimation(markerId, animationId)) {
				throw new Exception("Unknown animation or marker '{0}' in '{1}' (animation '{2}')", markerId, ToString(), animationId);
			}
			return this;
		}

		public Node RunAnimationAndDie(string markerId, string animationId = null)
		{
			RunAnimation(markerId, animationId);
			Tasks.Add(DieWhenStopped(FindAnimation(animationId)));
			return this;
		}

		public void RunAnimationWithDelayAndDie(float delay, string markerId, string animationId = null)
		{
			Tasks.Add(RunWithDelayAndDie(markerId, delay, animationId));
		}

		private IEnumerator<object> RunWithDelayAndDie(string markerId, float delay, string animationId)
		{
			yield return delay;
			RunAnimationAndDie(markerId, animationId);
		}

		internal IEnumerator<object> DieWhenStopped(Animation animation)
		{
			while (animation.IsRunning) {
				yield return null;
			}
			UnlinkAndDispose();
		}

		/// <summary>
		/// True while any animation of the node runs (a task that yields the node waits for this).
		/// </summary>
		public bool IsAnyAnimationRunning => Animations.Exists(a => a.IsRunning);

		public bool SwitchAnimation(string markerId, string animationId = null)
		{
			var animation = animationId == null ? DefaultAnimation : Animations.Find(animationId);
			if (animation != null && animation.IsRunning && animation.RunningMarkerId == markerId) {
				return true;
			}
			return TryRunAnimation(markerId, animationId);
		}

		/// <summary>
		/// blendTime is ignored here: the marker starts at once, whereas Lime blends from the
		/// current pose into the new animation over that time.
		/// </summary>
		public IEnumerator<object> BlendToAnimationTask(Animation animation, string markerId, double blendTime, bool waitForEnd = false)
		{
			animation.TryRun(markerId);
			if (waitForEnd) {
				while (animation.IsRunning) {
					yield return null;
				}
			}
		}

		public void ApplyAnimationImmediately(string markerId = null, string animationId = null)
		{
			var animation = FindAnimation(animationId);
			if (animation == null) {
				return;
			}
			if (markerId == null) {
				animation.ApplyAnimators();
			} else if (animation.TryRun(markerId)) {
				animation.Advance(0);
			}
		}

		public virtual void OnTrigger(string property, object value, double animationTimeCorrection = 0)
		{
			if (property == "Trigger" && value is string markers) {
				foreach (var m in markers.Split(',')) {
					var parts = m.Trim().Split('@');
					TryRunAnimation(parts[0], parts.Length > 1 ? parts[1] : null, animationTimeCorrection);
				}
			}
		}

		#endregion

		#region Tree

		public void AddNode(Node node) => Nodes.Add(node);
		public void PushNode(Node node) => Nodes.Push(node);
		public void AddToNode(Node node) => node.Nodes.Add(this);
		public void PushToNode(Node node) => node.Nodes.Push(this);

		public void InsertBefore(Node node)
		{
			Unlink();
			node.Parent.Nodes.Insert(node.Parent.Nodes.IndexOf(node), this);
		}

		public void InsertAfter(Node node)
		{
			Unlink();
			node.Parent.Nodes.Insert(node.Parent.Nodes.IndexOf(node) + 1, this);
		}

		public void Unlink()
		{
			Parent?.Nodes.Remove(this);
		}

		public void UnlinkAndDispose()
		{
			Unlink();
			Dispose();
		}

		public virtual void Dispose()
		{
			if (disposed) {
				return;
			}
			disposed = true;
			foreach (var n in Nodes.ToArray()) {
				n.Dispose();
			}
			foreach (var c in Components.ToArray()) {
				c.Dispose();
			}
			tasks?.Clear();
			lateTasks?.Clear();
		}

		public Node GetRoot()
		{
			var n = this;
			while (n.Parent != null) {
				n = n.Parent;
			}
			return n;
		}

		public bool DescendantOf(Node node)
		{
			for (var p = Parent; p != null; p = p.Parent) {
				if (p == node) {
					return true;
				}
			}
			return false;
		}

		public bool IsDescendantOf(Node node) => DescendantOf(node);
		public bool DescendantOrThis(Node node) => this == node || DescendantOf(node);

		public IEnumerable<Node> Descendants
		{
			get {
				var stack = new Stack<Node>();
				for (var i = Nodes.Count - 1; i >= 0; i--) {
					stack.Push(Nodes[i]);
				}
				while (stack.Count > 0) {
					var n = stack.Pop();
					yield return n;
					for (var i = n.Nodes.Count - 1; i >= 0; i--) {
						stack.Push(n.Nodes[i]);
					}
				}
			}
		}

		public IEnumerable<T> DescendantsOf<T>() where T : class => Descendants.OfType<T>();
		public IEnumerable<Widget> DescendantsOf() => Descendants.OfType<Widget>();
		public IEnumerable<T> DescendantsOf<T>(string id) where T : Node => Descendants.OfType<T>().Where(n => n.Id == id);
		public IEnumerable<Node> DescendantsOf(Type type) => Descendants.Where(type.IsInstanceOfType);

		public IEnumerable<Node> SameAndDescendants()
		{
			yield return this;
			foreach (var n in Descendants) {
				yield return n;
			}
		}

		public IEnumerable<Node> Ancestors
		{
			get {
				for (var p = Parent; p != null; p = p.Parent) {
					yield return p;
				}
			}
		}

		#endregion

		#region Lookup

		private Node FindById(string id) => FindBelow(c => c.Id == id);

		/// <summary>The first node below this one, nearest first, that matches.</summary>
		private Node FindBelow(Func<Node, bool> match)
		{
			var queue = new Queue<Node>();
			queue.Enqueue(this);
			while (queue.Count > 0) {
				var n = queue.Dequeue();
				foreach (var c in n.Nodes) {
					if (match(c)) {
						return c;
					}
					queue.Enqueue(c);
				}
			}
			return null;
		}

		public Node TryFindNode(string path)
		{
			if (string.IsNullOrEmpty(path)) {
				return null;
			}
			var n = this;
			foreach (var id in Ids(path)) {
				n = n.FindById(id);
				if (n == null) {
					return null;
				}
			}
			return n;
		}

		/// <summary>A path's ids; "@" before an id (look for it at any depth) is how every id is looked for here.</summary>
		private static string[] Ids(string path) => path.Split('/').Select(id => id.TrimStart('@')).ToArray();

		public Node FindNode(string path)
		{
			return TryFindNode(path) ?? AddBlankOrThrow(path, typeof(Node));
		}

		/// <summary>In a blank scene a lookup by id answers as <see cref="Find{T}(string)"/> does.</summary>
		public T TryFind<T>(string path) where T : Node => IsBlankScene ? Find<T>(path) : TryFindNode(path) as T;

		public bool TryFind<T>(string path, out T node) where T : Node
		{
			node = TryFind<T>(path);
			return node != null;
		}

		public Node TryFind(string path) => IsBlankScene ? FindNode(path) : TryFindNode(path);

		public bool TryFind(string path, out Node node)
		{
			node = TryFind(path);
			return node != null;
		}

		public T Find<T>(string path) where T : Node
		{
			var n = TryFindNode(path);
			if (n is T t) {
				return t;
			}
			if (n != null && !IsBlankScene) {
				throw new Exception("'{0}' of {1} is {2}, not {3}", path, ToString(), n.GetType().Name, typeof(T).Name);
			}
			return (T)AddBlankOrThrow(path, typeof(T));
		}

		public T Find<T>(string format, params object[] args) where T : Node => Find<T>(string.Format(format, args));

		public Node Find(string path) => FindNode(path);

		public Widget this[string path] => Find<Widget>(path);

		public Widget this[string format, params object[] args] => Find<Widget>(string.Format(format, args));

		/// <summary>
		/// In a blank scene (no file supplied it) a lookup that finds nothing adds a blank node of the
		/// asked type with that id, so code written against the scene can run. A lookup made from above
		/// blank scenes could find the id in one of them, so the nearest one below answers it.
		/// </summary>
		private Node AddBlankOrThrow(string path, Type type)
		{
			var n = IsBlankScene ? this : FindBelow(c => c.isBlank);
			if (n == null) {
				throw new Exception("'{0}' not found in {1}", path, ToString());
			}
			var ids = Ids(path);
			for (var i = 0; i < ids.Length; i++) {
				var last = i == ids.Length - 1;
				var found = n.FindById(ids[i]);
				if (found != null && (!last || type.IsInstanceOfType(found))) {
					n = found;
					continue;
				}
				var blank = CreateBlank(last ? type : typeof(Button));
				blank.Id = ids[i];
				blank.isBlank = true;
				blank.AddBlankTracks();
				n.Nodes.Add(blank);
				n = blank;
			}
			return n;
		}

		/// <summary>
		/// A blank node has the tracks a scene node has, with no keys: the Trigger track.
		/// </summary>
		private void AddBlankTracks()
		{
			if (!Animators.TryFind("Trigger", out _)) {
				Animators.Add(new Animator<string> { TargetPropertyPath = "Trigger" });
			}
		}

		private static Node CreateBlank(Type type)
		{
			if (type.IsAssignableFrom(typeof(Button))) {
				return new Button();
			}
			if (type.IsAbstract) {
				throw new Exception("Can't create blank {0}", type.Name);
			}
			var ctor = type.GetConstructor(Type.EmptyTypes);
			if (ctor == null) {
				throw new Exception("Can't create blank {0}", type.Name);
			}
			return (Node)ctor.Invoke(null);
		}

		#endregion

		#region Scenes

		public static Func<string, string> SceneExtensionResolver;

		public static string ResolveScenePath(string path)
		{
			if (path == null) {
				return null;
			}
			foreach (var ext in new[] { "", ".tan", ".t3d", ".scene" }) {
				if (AssetBundle.Initialized && AssetBundle.Current.FileExists(path + ext)) {
					return path + ext;
				}
			}
			// No file: the path stands for the blank scene that loading it gives.
			return path;
		}

		/// <summary>
		/// Engine scenes are not written: a scene path gives a blank scene root (the given instance or a
		/// new Frame), marked with the path, unless a SceneLoading handler supplies the root.
		/// </summary>
		public static Node CreateFromAssetBundle(string path, Node instance = null, object persistence = null, bool ignoreExternals = false)
		{
			var loading = SceneLoading?.Value;
			if (loading != null) {
				foreach (SceneLoadingDelegate handler in loading.GetInvocationList()) {
					var supplied = instance;
					if (handler(path, ref supplied, false, ignoreExternals) && supplied != null) {
						return supplied;
					}
				}
			}
			instance = instance ?? new Frame();
			instance.LoadBlankScene(path);
			SceneLoaded?.Value?.Invoke(path, instance, false);
			return instance;
		}

		public static T CreateFromAssetBundle<T>(string path, T instance = null, object persistence = null, bool ignoreExternals = false) where T : Node, new()
		{
			return (T)CreateFromAssetBundle(path, (Node)(instance ?? new T()), persistence, ignoreExternals);
		}

		internal void LoadBlankScene(string path)
		{
			isBlank = true;
			ContentsPath = path;
			AddBlankTracks();
			if (!Components.Contains<AssetBundlePathComponent>()) {
				Components.Add(new AssetBundlePathComponent(path));
			}
		}

		/// <summary>
		/// Empty in this stub, so persistence is ignored and nothing is loaded, while Lime loads
		/// the scene files named by the descendants' ContentsPath into those nodes.
		/// </summary>
		public void LoadExternalScenes(object persistence = null)
		{
		}

		public static string GetGoodNodeName(string name) => name?.Replace("/", "_").Replace("\\", "_");

		public string GetGoodNodeName() => GetGoodNodeName(Id ?? GetType().Name);

		public bool GetTangerineFlag(TangerineFlags flag) => (tangerineFlags & flag) != 0;

		public void SetTangerineFlag(TangerineFlags flag, bool value)
		{
			tangerineFlags = value ? tangerineFlags | flag : tangerineFlags & ~flag;
		}

		#endregion

		#region Update

		private static readonly List<NodeBehavior> behaviorBuffer = new List<NodeBehavior>();

		private List<NodeBehavior> GetBehaviors()
		{
			if (Components.Count == 0) {
				return null;
			}
			List<NodeBehavior> list = null;
			foreach (var c in Components) {
				if (c is NodeBehavior b) {
					(list ?? (list = new List<NodeBehavior>())).Add(b);
				}
			}
			list?.Sort((a, b) => a.Order.CompareTo(b.Order));
			return list;
		}

		public virtual void Update(float delta)
		{
			if (disposed) {
				return;
			}
			delta *= AnimationSpeed;
			Updating?.Invoke(delta);
			var behaviors = GetBehaviors();
			if (behaviors != null) {
				foreach (var b in behaviors) {
					if (b.Owner == this) {
						b.StartIfNeeded();
						b.Update(delta);
					}
				}
			}
			tasks?.Update(delta);
			AdvanceAnimations(delta);
			foreach (var n in Nodes.ToArray()) {
				if (n.Parent == this) {
					n.Update(delta);
				}
			}
			lateTasks?.Update(delta);
			if (behaviors != null) {
				foreach (var b in behaviors) {
					if (b.Owner == this) {
						b.LateUpdate(delta);
					}
				}
			}
			Updated?.Invoke(delta);
		}

		protected void AdvanceAnimations(float delta)
		{
			foreach (var a in Animations.ToArray()) {
				if (a.IsRunning) {
					a.Advance(delta);
				}
			}
		}

		#endregion

		#region Clone

		public Node Clone() => CloneNode();

		/// <summary>
		/// Clones the node and puts the clone right after it in the same parent.
		/// </summary>
		public Node CloneInplace()
		{
			var clone = CloneNode();
			if (Parent != null) {
				Parent.Nodes.Insert(Parent.Nodes.IndexOf(this) + 1, clone);
			}
			return clone;
		}

		internal Node CloneNode()
		{
			var behaviors = GetBehaviors();
			behaviors?.ForEach(b => b.OnBeforeClone());
			try {
				return CloneInternal();
			} finally {
				behaviors?.ForEach(b => b.OnAfterClone());
			}
		}

		public T Clone<T>() where T : Node => (T)CloneNode();

		protected virtual Node CloneInternal()
		{
			var clone = (Node)MemberwiseClone();
			clone.Parent = null;
			clone.disposed = false;
			clone.tasks = null;
			clone.lateTasks = null;
			clone.RenderChainBuilder = RenderChainBuilder == this ? clone : RenderChainBuilder?.Clone(clone);
			clone.presenter = presenter?.Clone();
			clone.postPresenter = postPresenter?.Clone();
			clone.compoundPresenter = (CompoundPresenter)compoundPresenter?.Clone();
			clone.compoundPostPresenter = (CompoundPresenter)compoundPostPresenter?.Clone();
			clone.Animations = new AnimationCollection(clone);
			foreach (var a in Animations) {
				clone.Animations.Add(a.Clone());
			}
			clone.Animators = new AnimatorCollection(clone);
			foreach (var a in Animators) {
				clone.Animators.Add(a.Clone());
			}
			clone.Folders = new List<Folder>(Folders);
			clone.Nodes = new NodeList(clone);
			foreach (var n in Nodes) {
				clone.Nodes.Add(n.CloneNode());
			}
			clone.Components = new NodeComponentCollection(clone);
			foreach (var c in Components) {
				var cc = c.Clone();
				if (cc != null) {
					clone.Components.Add(cc);
				}
			}
			return clone;
		}

		IRenderChainBuilder IRenderChainBuilder.Clone(Node newOwner) => newOwner;


		#endregion

		#region Rendering

		public virtual void AddToRenderChain(RenderChain chain)
		{
			AddSelfAndChildrenToRenderChain(chain, Layer);
		}

		public void AddSelfAndChildrenToRenderChain(RenderChain chain, int layer)
		{
			var savedLayer = chain.CurrentLayer;
			if (layer != 0) {
				chain.CurrentLayer = layer;
			}
			if (PostPresenter != null) {
				chain.Add(this, PostPresenter);
			}
			for (var n = FirstChild; n != null; n = n.NextSibling) {
				n.RenderChainBuilder?.AddToRenderChain(chain);
			}
			if (Presenter != null) {
				chain.Add(this, Presenter);
			}
			chain.CurrentLayer = savedLayer;
		}

		protected internal void AddSelfToRenderChain(RenderChain chain, int layer)
		{
			var savedLayer = chain.CurrentLayer;
			if (layer != 0) {
				chain.CurrentLayer = layer;
			}
			if (PostPresenter != null) {
				chain.Add(this, PostPresenter);
			}
			if (Presenter != null) {
				chain.Add(this, Presenter);
			}
			chain.CurrentLayer = savedLayer;
		}

		protected internal virtual RenderObject GetRenderObject() => null;

		protected internal virtual bool PartialHitTest(ref HitTestArgs args) => false;

		#endregion

		public override string ToString()
		{
			var path = Id ?? GetType().Name;
			for (var p = Parent; p != null; p = p.Parent) {
				path = (p.Id ?? p.GetType().Name) + "/" + path;
			}
			return path;
		}
	}

	public class NodeList : IList<Node>, IReadOnlyList<Node>
	{
		private readonly Node owner;
		private readonly List<Node> list = new List<Node>();

		public NodeList(Node owner)
		{
			this.owner = owner;
		}

		public int Count => list.Count;
		public bool IsReadOnly => false;

		public Node this[int index]
		{
			get => list[index];
			set {
				var old = list[index];
				if (old == value) {
					return;
				}
				value.Unlink();
				old.Parent = null;
				list[index] = value;
				value.Parent = owner;
			}
		}

		public void Add(Node node) => Insert(list.Count, node);
		public void Push(Node node) => Insert(0, node);

		public void AddRange(IEnumerable<Node> nodes)
		{
			foreach (var n in nodes.ToList()) {
				Add(n);
			}
		}

		public void Insert(int index, Node node)
		{
			if (node.Parent != null) {
				if (node.Parent == owner && list.IndexOf(node) < index) {
					index--;
				}
				node.Unlink();
			}
			list.Insert(Math.Min(index, list.Count), node);
			node.Parent = owner;
		}

		public bool Remove(Node node)
		{
			if (list.Remove(node)) {
				node.Parent = null;
				return true;
			}
			return false;
		}

		public void RemoveAt(int index)
		{
			var n = list[index];
			list.RemoveAt(index);
			n.Parent = null;
		}

		public int RemoveAll(Predicate<Node> match)
		{
			var removed = list.FindAll(match);
			foreach (var n in removed) {
				Remove(n);
			}
			return removed.Count;
		}

		public void Clear()
		{
			foreach (var n in list) {
				n.Parent = null;
			}
			list.Clear();
		}

		public void Sort(Comparison<Node> comparison) => list.Sort(comparison);
		public void Sort(IComparer<Node> comparer) => list.Sort(comparer);

		public Node TryFind(string id) => list.FirstOrDefault(n => n.Id == id);

		public Node Find(string id)
		{
			return TryFind(id) ?? throw new Exception("Node '{0}' not found", id);
		}

		public int IndexOf(Node node) => list.IndexOf(node);
		public bool Contains(Node node) => list.Contains(node);
		public void CopyTo(Node[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);
		public Node[] ToArray() => list.ToArray();

		public List<Node>.Enumerator GetEnumerator() => list.GetEnumerator();
		IEnumerator<Node> IEnumerable<Node>.GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
	}
}

namespace Lime
{
	/// <summary>
	/// A folder of the scene editor: a run of ItemCount nodes starting at Index.
	/// </summary>
	public class Folder
	{
		public string Id { get; set; }
		public int Index { get; set; }
		public int ItemCount { get; set; }
		public bool Expanded { get; set; }
	}
}
