/*
 * Wraps the Lisp interpreter for config scripts. The constructor loads Scripts/utils.txt through
 * CfgManager as the interpreter's utilities and registers env_version and rand_int; Execute then
 * parses and evaluates a named script file. AddEnv lets callers inject nodes, lambdas or plain
 * values into the global environment, and CreateNode turns .NET values into Lisp nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Match
{
	public class CfgScript
	{
		public Lisp lisp;

		public CfgScript()
		{
			lisp = new Lisp();
			lisp.Utils = LoadScriptFile("utils");
			ExtendLispEnv();
		}

		private string LoadScriptFile(string fileName)
		{
			using (var stream = CfgManager.OpenConfigFileRead($"{Path.Combine("Scripts", $"{fileName}.txt")}"))
			using (var reader = new StreamReader(stream)) {
				return reader.ReadToEnd();
			}
		}

		public object Execute(string fileName)
		{
			// Parses the file and runs the evaluation enumeration to its end, keeping only the
			// last value produced; returns null if none is produced.
			var node = lisp.Parse(LoadScriptFile(fileName));
			object value = null;
			foreach (var newValue in lisp.Eval(node, null))
				value = newValue;

			return value;
		}

		public void AddEnv(string name, Lisp.Node node)
		{
			// Each overload overwrites any existing binding with the same name.
			lisp.globalEnv[name] = node;
		}

		public void AddEnv(string name, Func<List<Lisp.Node>, IEnumerable<object>> aLambda)
		{
			lisp.globalEnv[name] = new Lisp.LambdaNode(lisp, aLambda);
		}

		public void AddEnv(string name, Object obj)
		{
			lisp.globalEnv[name] = CreateNode(obj);
		}

		public Lisp.Node CreateNode(Object obj)
		{
			// Lists become ListNodes recursively. Other values become symbols of their
			// invariant-culture text, so 1.5 is "1.5" under any locale. Strings are IConvertible
			// rather than IList and become symbols; anything else throws.
			if (obj is System.Collections.IList) {
				var arr = obj as System.Collections.IList;
				var ln = new Lisp.ListNode(lisp);
				ln.items.Capacity = arr.Count;
				foreach (var item in arr) {
					ln.items.Add(CreateNode(item));
				}
				return ln;
			}

			string text;
			if (obj is IConvertible) {
				text = (obj as IConvertible).ToString(CultureInfo.InvariantCulture);
			} else if (obj is IFormattable) {
				text = (obj as IFormattable).ToString(null, CultureInfo.InvariantCulture);
			} else {
				throw new Lisp.Exception(lisp, "Invalid object passed to lisp script: {0}", obj);
			}

			return new Lisp.SymbolNode(lisp, text);
		}

		private void ExtendLispEnv()
		{
			AddEnv("env_version", 1);
			AddEnv("rand_int", RandIntImpl);
		}

		private void AssertArgCount(List<Lisp.Node> l, int expectedCount)
		{
			if (l.Count != expectedCount) {
				throw new Lisp.Exception
				(
					lisp,
					String.Format
					(
						"Function expects {0} argument(s) instead of {1} provided",
						expectedCount, l.Count
					)
				);
			}
		}

		private IEnumerable<object> RandIntImpl(List<Lisp.Node> l)
		{
			// Takes exactly one argument, read as an integer bound, and yields one symbol drawn
			// with Toolbox.LogicRng.
			AssertArgCount(l, 1);

			var maxValue = l[0].AsSymbol.ToInt();
			yield return new Lisp.SymbolNode(lisp, Lime.Mathf.RandomInt(Toolbox.LogicRng, maxValue).ToString());
		}
	}
}
