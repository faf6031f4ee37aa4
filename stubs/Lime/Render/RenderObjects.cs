// Stand-in for the Lime engine: render objects, their lists and pools.
using System.Collections;
using System.Collections.Generic;

namespace Lime
{
	public abstract class RenderObject
	{
		internal System.Action<RenderObject> ReturnToPool;
		internal bool Released;

		public abstract void Render();

		public void Release()
		{
			if (Released) {
				return;
			}
			Released = true;
			OnRelease();
			ReturnToPool?.Invoke(this);
		}

		protected virtual void OnRelease()
		{
		}
	}

	public abstract class RenderObject3D : RenderObject
	{
		public bool Opaque;
		public float DistanceToCamera;
	}

	public abstract class WidgetRenderObject : RenderObject
	{
		public Matrix32 LocalToWorldTransform;
		public Blending Blending;
		public ShaderId Shader;

		public void CaptureRenderState(Widget widget)
		{
			LocalToWorldTransform = widget.LocalToWorldTransform;
			Blending = widget.GlobalBlending;
			Shader = widget.GlobalShader;
		}

		protected void PrepareRenderState()
		{
			Renderer.Transform1 = LocalToWorldTransform;
			Renderer.Blending = Blending;
			Renderer.Shader = Shader;
		}
	}

	public static class RenderObjectPool<T> where T : RenderObject, new()
	{
		private static readonly Stack<T> free = new Stack<T>();
		private static readonly System.Action<RenderObject> returnToPool = ro => {
			lock (free) {
				free.Push((T)ro);
			}
		};

		public static T Acquire()
		{
			T ro = null;
			lock (free) {
				if (free.Count > 0) {
					ro = free.Pop();
				}
			}
			if (ro == null) {
				ro = new T();
				ro.ReturnToPool = returnToPool;
			}
			ro.Released = false;
			return ro;
		}
	}

	public class RenderObjectList : IEnumerable<RenderObject>
	{
		private readonly List<RenderObject> objects = new List<RenderObject>();

		public int Count => objects.Count;

		public RenderObject this[int index] => objects[index];

		public void Add(RenderObject ro)
		{
			objects.Add(ro);
		}

		public void Render()
		{
			foreach (var ro in objects) {
				ro.Render();
			}
		}

		public void Clear()
		{
			foreach (var ro in objects) {
				ro.Release();
			}
			objects.Clear();
		}

		public IEnumerator<RenderObject> GetEnumerator() => objects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
	}
}
