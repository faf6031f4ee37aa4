// Stand-in for the vendor's notification center: observers added for a name get each notification posted under it, through their method of the given name.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Com.Dalrivel.Bfglib
{
	public class NSNotification : Java.Lang.Object
	{
		public NSNotification(string name, object obj)
		{
			Name = name;
			Object = obj;
		}

		public string Name { get; }
		public object Object { get; }
	}

	public class NSNotificationCenter : Java.Lang.Object
	{
		sealed class Observer
		{
			public object Target;
			public string Selector;
			public string Name;
			public object Object;
		}

		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter();

		readonly object sync = new object();
		readonly List<Observer> observers = new List<Observer>();

		public static NSNotificationCenter DefaultCenter()
		{
			return defaultCenter;
		}

		public void AddObserver(object observer, string selector, string name, object obj)
		{
			lock (sync) {
				observers.Add(new Observer { Target = observer, Selector = selector, Name = name, Object = obj });
			}
		}

		public void RemoveObserver(object observer)
		{
			lock (sync) {
				observers.RemoveAll(o => ReferenceEquals(o.Target, observer));
			}
		}

		public void PostNotification(string name, object obj)
		{
			var notification = new NSNotification(name, obj);
			Observer[] matching;
			lock (sync) {
				matching = observers.Where(o => (o.Name == null || o.Name == name) && (o.Object == null || Equals(o.Object, obj))).ToArray();
			}
			foreach (var o in matching) {
				var method = o.Target.GetType().GetMethod(o.Selector, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(NSNotification) }, null);
				if (method == null) {
					throw new Java.Lang.RuntimeException("NSNotificationCenter: " + o.Target.GetType().FullName + " has no method " + o.Selector + "(NSNotification)");
				}
				try {
					method.Invoke(o.Target, new object[] { notification });
				} catch (TargetInvocationException e) when (e.InnerException != null) {
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}
	}
}
