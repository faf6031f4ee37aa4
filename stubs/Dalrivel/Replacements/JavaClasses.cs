// Stand-in for the vendor's Java library: registers the C# replacements of its Java classes with the JNI routing.
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Replacements
{
	public static class JavaClasses
	{
		[ModuleInitializer]
		internal static void RegisterOnLoad()
		{
			Register();
		}

		/// <summary>
		/// Registers every replacement (again is harmless). It runs when this library is loaded; a host or a test
		/// that reaches the bindings first calls it itself.
		/// </summary>
		public static void Register()
		{
			JavaReplacements.Register("com/dalrivel/bfglib/lorvozaManager", typeof(LorvozaManagerJava));
			JavaReplacements.Register("com/dalrivel/bfglib/lorvozaActivity", typeof(LorvozaActivityJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgreporting/lorvozaRave", typeof(LorvozaRaveJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgreporting/lorvozaRave$LoginDetails", typeof(LoginDetailsJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgreporting/lorvozaGameReporting", typeof(LorvozaGameReportingJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgpurchase/lorvozaPurchase", typeof(LorvozaPurchaseJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect", typeof(LorvozaRectJava));
			JavaReplacements.Register("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation", typeof(LorvozaAnchorLocationJava));
			Xamarin.Facebook.Replacements.JavaClasses.Register();
		}
	}
}
