/*
 * Records Android StrictMode thread and VM violations as ViolationInfo entries in two separate
 * concurrent queues, but only while the AndroidViolations flag is set in Cheats.DebugInfoMode.
 * Each callback checks that flag first. When the flag is off, the callback empties its own queue
 * instead of recording. The history getters hand out the live queues, and ClearHistory empties
 * both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.OS;
using Android.OS.Strictmode;
using Lime;
using Match.Debug;

namespace Match
{
	public class AndroidViolationsListener : Java.Lang.Object, StrictMode.IOnThreadViolationListener, StrictMode.IOnVmViolationListener
	{
		/// <summary>
		/// GetViolationType never returns None, and any violation class it does not match becomes
		/// Unknown.
		/// </summary>
		public enum ViolationType
		{
			None,
			DiskRead,
			DiskWrite,
			SqliteObjectLeaked,
			Network,
			Unknown
		}
		
		public class ViolationInfo
		{
			public ViolationType Type;
			public string Message;
			public string StackTrace;
		}
		
		private static AndroidViolationsListener instance;
		
		/// <summary>
		/// ConcurrentQueue lets callbacks enqueue while readers enumerate, and it keeps entries in
		/// arrival order.
		/// </summary>
		private readonly ConcurrentQueue<ViolationInfo> threadViolationHistory;
		private readonly ConcurrentQueue<ViolationInfo> vmViolationHistory;

		public AndroidViolationsListener()
		{
			threadViolationHistory = new ConcurrentQueue<ViolationInfo>();
			vmViolationHistory = new ConcurrentQueue<ViolationInfo>();
		}
		
		public static AndroidViolationsListener Instance
		{
			get { return instance ?? (instance = new AndroidViolationsListener()); }
		}
		
		/// <summary>
		/// Returns the queue itself rather than a copy; enumerating a ConcurrentQueue walks a
		/// snapshot taken when the enumeration starts.
		/// </summary>
		public IEnumerable<ViolationInfo> GetThreadViolationHistory()
		{
			return threadViolationHistory;
		}

		public IEnumerable<ViolationInfo> GetVmViolationHistory()
		{
			return vmViolationHistory;
		}

		public void ClearHistory()
		{
			threadViolationHistory.Clear();
			vmViolationHistory.Clear();
		}
		
		public void OnThreadViolation(Violation v)
		{
			if (Cheats.DebugInfoMode.HasFlag(DebugInfoMode.AndroidViolations))
			{
				var violation = new ViolationInfo
			    {
			    	Message = v.Message,
			    	StackTrace = v.StackTrace,
			    	Type = GetViolationType(v),
			    };
			    
				threadViolationHistory.Enqueue(violation);
			}
			else if (threadViolationHistory.Count > 0)
			{
				threadViolationHistory.Clear();
			}
		}

		public void OnVmViolation(Violation v)
		{
			if (Cheats.DebugInfoMode.HasFlag(DebugInfoMode.AndroidViolations))
			{
				var violation = new ViolationInfo
			    {
			    	Message = v.Message,
			    	StackTrace = v.StackTrace,
			    	Type = GetViolationType(v),
			    };
			    
				vmViolationHistory.Enqueue(violation);
			}
			else if (vmViolationHistory.Count > 0)
			{
				vmViolationHistory.Clear();
			}
		}
		
		private ViolationType GetViolationType(Violation violation)
		{
			// Type patterns are tried in order, and each matches the named violation class or any
			// subclass of it.
			switch (violation)
			{
				case DiskReadViolation _: return ViolationType.DiskRead;
				case DiskWriteViolation _: return ViolationType.DiskWrite;
				case NetworkViolation _: return ViolationType.Network;
				case SqliteObjectLeakedViolation _: return ViolationType.SqliteObjectLeaked;
				default: return ViolationType.Unknown;
			}
		}
	}
}
