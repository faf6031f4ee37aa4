// Stand-in for Mono.Android's Java.IO: files over the host's file system.
using System;
using System.IO;
using Android.Runtime;

namespace Java.IO
{
	[Register ("java/io/File", DoNotGenerateAcw = true)]
	public class File : Java.Lang.Object
	{
		public File (string path)
		{
			Path = path;
		}

		/// <summary>
		/// A null parent throws here, where Java treats it as File(child); an absolute child also
		/// replaces the parent.
		/// </summary>
		public File (File parent, string child) : this (System.IO.Path.Combine (parent.Path, child))
		{
		}

		public File (string parent, string child) : this (System.IO.Path.Combine (parent, child))
		{
		}

		public File (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
			Path = JavaSide?.ToString ();
		}

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath (Path);
		public string Name => System.IO.Path.GetFileName (Path);
		public override string ToString () => Path;
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException (string message) : base (message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException (string message) : base (message) { }
	}
}

namespace Xamarin.Android.Net
{
	/// <summary>The platform HTTP handler: here the ordinary .NET one.</summary>
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
	}
}
