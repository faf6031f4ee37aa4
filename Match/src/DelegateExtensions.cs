/*
 * Extension methods that call a delegate only when it is non-null, so optional callbacks can be
 * fired without a null check at each call site. The void overloads do nothing on null.
 */
namespace Match
{
	internal static class DelegateExtensions
	{
		public static void SafeInvoke(this System.Action handler)
		{
			if (handler != null) {
				handler.Invoke();
			}
		}

		public static void SafeInvoke(this Lime.UpdateHandler handler, float delta)
		{
			if (handler != null) {
				handler.Invoke(delta);
			}
		}

		public static void SafeInvoke<T>(this System.Action<T> handler, T value)
		{
			if (handler != null) {
				handler.Invoke(value);
			}
		}
		
		public static void SafeInvoke<T1, T2>(this System.Action<T1, T2> handler, T1 arg1, T2 arg2)
		{
			if (handler != null) {
				handler.Invoke(arg1, arg2);
			}
		}
		
		/// <summary>
		/// A null handler yields default(T), such as 0 for int or null for reference types, so
		/// callers cannot tell an absent handler from one that returned that value.
		/// </summary>
		public static T SafeInvoke<T>(this System.Func<T> handler)
		{
			if (handler == null) {
				return default(T);
			}
			return handler.Invoke();
		}

		/// <summary>
		/// Null gives default(TRes), and the argument is then ignored.
		/// </summary>
		public static TRes SafeInvoke<TArg, TRes>(this System.Func<TArg, TRes> handler, TArg value)
		{
			if (handler == null) {
				return default(TRes);
			}
			return handler.Invoke(value);
		}
	}
}
