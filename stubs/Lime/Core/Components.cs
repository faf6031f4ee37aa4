// Stand-in for the Lime engine: node components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	public class NodeComponent : IDisposable, IAnimable
	{
		public Node Owner { get; set; }

		IAnimable IAnimable.Owner { get => Owner; set => Owner = (Node)value; }

		internal void SetOwner(Node owner)
		{
			var old = Owner;
			Owner = owner;
			if (old != owner) {
				OnOwnerChanged(old);
			}
		}

		protected internal virtual void OnOwnerChanged(Node oldOwner)
		{
		}

		public virtual NodeComponent Clone()
		{
			var clone = (NodeComponent)MemberwiseClone();
			clone.Owner = null;
			return clone;
		}

		public virtual void Dispose()
		{
		}
	}

	public class NodeBehavior : NodeComponent
	{
		private bool started;

		public virtual int Order => 0;

		internal void StartIfNeeded()
		{
			if (!started) {
				started = true;
				Start();
			}
		}

		protected internal override void OnOwnerChanged(Node oldOwner)
		{
			if (started && oldOwner != null) {
				started = false;
				Stop(oldOwner);
			}
		}

		protected virtual void Start()
		{
		}

		protected virtual void Stop(Node owner)
		{
		}

		public virtual void Update(float delta)
		{
		}

		public virtual void LateUpdate(float delta)
		{
		}

		protected internal virtual void OnBeforeClone()
		{
		}

		protected internal virtual void OnAfterClone()
		{
		}

		public override NodeComponent Clone()
		{
			var clone = (NodeBehavior)base.Clone();
			clone.started = false;
			return clone;
		}
	}

	public class AwakeBehavior : NodeBehavior
	{
	}

	public class UpdateBehaviour : NodeBehavior
	{
	}

	public class UpdatedBehaviour : NodeBehavior
	{
	}

	public class TasksBehaviour : NodeBehavior
	{
	}

	public class LateTasksBehaviour : NodeBehavior
	{
	}

	public class NodeComponentCollection : IEnumerable<NodeComponent>
	{
		private readonly Node owner;
		private readonly List<NodeComponent> list = new List<NodeComponent>();

		public NodeComponentCollection(Node owner)
		{
			this.owner = owner;
		}

		public int Count => list.Count;

		/// <summary>
		/// Adding a second component of a type that is already present succeeds in this stub,
		/// unlike Lime, which throws. Only the same instance is skipped.
		/// </summary>
		public void Add(NodeComponent component)
		{
			if (component.Owner != null && component.Owner != owner) {
				throw new InvalidOperationException("The component already belongs to another node");
			}
			if (list.Contains(component)) {
				return;
			}
			list.Add(component);
			component.SetOwner(owner);
		}

		public bool Remove(NodeComponent component)
		{
			if (list.Remove(component)) {
				component.SetOwner(null);
				return true;
			}
			return false;
		}

		public bool Remove<T>() where T : NodeComponent
		{
			var c = Get<T>();
			return c != null && Remove(c);
		}

		public bool Remove(Type type)
		{
			var c = Get(type);
			return c != null && Remove(c);
		}

		public void Clear()
		{
			foreach (var c in list.ToArray()) {
				Remove(c);
			}
		}

		public T Get<T>() where T : class => list.OfType<T>().FirstOrDefault();
		public NodeComponent Get(Type type) => list.FirstOrDefault(type.IsInstanceOfType);

		public T GetOrAdd<T>() where T : NodeComponent, new()
		{
			var c = Get<T>();
			if (c == null) {
				c = new T();
				Add(c);
			}
			return c;
		}

		public bool Contains<T>() where T : class => list.OfType<T>().Any();
		public bool Contains(Type type) => list.Any(type.IsInstanceOfType);
		public bool Contains(NodeComponent component) => list.Contains(component);
		public IEnumerable<T> GetAll<T>() where T : class => list.OfType<T>().ToList();
		public NodeComponent[] ToArray() => list.ToArray();

		public IEnumerator<NodeComponent> GetEnumerator() => ((IEnumerable<NodeComponent>)list.ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AllowedComponentOwnerTypesAttribute : Attribute
	{
		public Type[] Types;

		public AllowedComponentOwnerTypesAttribute(params Type[] types)
		{
			Types = types;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class MutuallyExclusiveDerivedComponentsAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NodeComponentDontSerializeAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class TriggerAttribute : Attribute
	{
	}

	public class NodeReference<T> where T : Node
	{
		public string Id { get; set; }

		public NodeReference()
		{
		}

		public NodeReference(string id)
		{
			Id = id;
		}

		public T GetNode(Node parent)
		{
			if (parent == null || string.IsNullOrEmpty(Id)) {
				return null;
			}
			return parent.TryFind<T>(Id);
		}

		public NodeReference<T> Clone() => new NodeReference<T>(Id);
	}

	public class AnimableList<T> : List<T>, IAnimable
	{
		public IAnimable Owner { get; set; }
	}

	public class Exception : System.Exception
	{
		public Exception()
		{
		}

		public Exception(string message) : base(message)
		{
		}

		public Exception(string format, params object[] args) : base(string.Format(format, args))
		{
		}
	}
}
