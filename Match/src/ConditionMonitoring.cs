/*
 * Polls Condition on the task list every CheckPeriod seconds and runs Action once, when it first
 * returns true; TaskList must be set before Start.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class ConditionMonitoring
	{
		public TaskList TaskList { get; set; }
		public Func<bool> Condition { get; set; }
		public Action Action { get; set; }
		public float CheckPeriod { get; set; } = 0.5f; // seconds

		public void Start()
		{
			TaskList.Add(ConditionMonitoringTask);
		}

		IEnumerator<object> ConditionMonitoringTask()
		{
			while (!Condition()) {
				yield return CheckPeriod;
			}
			Action();
		}
	}
}
