/*
 * Reads script text into a tree of symbol and list nodes and evaluates it as a chain of nested
 * iterators, so a builtin can pause the whole script between steps. Parse wraps the forms in a
 * begin list. Eval first runs the Utils source in the global environment and then drives EvalNode.
 * EvalNode handles special forms by name, or evaluates the head and the arguments and passes them
 * to Apply. Values travel through a shared Result holder rather than through the yields, and each
 * environment looks up names through its parent chain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Match
{
	/// <summary>
	/// A small Lisp for config scripts. Atoms are symbols: a symbol bound in the environment
	/// evaluates to its value, any other symbol (a number, a word, a "quoted string") to itself.
	/// The empty list, nil and false are false; comparisons give t or nil.
	/// Evaluation is a coroutine: Eval yields whatever the called functions yield on the way
	/// (so a function may make the script wait inside a task) and yields the result last.
	/// A function given from code gets its evaluated arguments and yields the same way: its
	/// last yielded value is its result.
	/// </summary>
	public class Lisp
	{
		public class Exception : System.Exception
		{
			public readonly Lisp Lisp;

			/// <summary>
			/// The message is passed through string.Format only when arguments are given, so a
			/// format with braces but no arguments is used as it stands.
			/// </summary>
			public Exception(Lisp lisp, string format, params object[] args)
				: base(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args))
			{
				Lisp = lisp;
			}
		}

		public abstract class Node
		{
			protected readonly Lisp lisp;

			protected Node(Lisp lisp)
			{
				this.lisp = lisp;
			}

			public SymbolNode AsSymbol => this as SymbolNode ?? throw new Exception(lisp, "Symbol expected instead of {0}", this);

			public ListNode AsList => this as ListNode ?? throw new Exception(lisp, "List expected instead of {0}", this);
		}

		public class SymbolNode : Node
		{
			public readonly string Name;
			/// <summary>
			/// Set only for "quoted" strings from the reader: such a symbol is never looked up in
			/// an environment, and IsTrue treats it as true even when its text is nil or false.
			/// </summary>
			internal readonly bool IsLiteral;

			public SymbolNode(Lisp lisp, string name) : this(lisp, name, false)
			{
			}

			internal SymbolNode(Lisp lisp, string name, bool isLiteral) : base(lisp)
			{
				Name = name ?? throw new ArgumentNullException(nameof(name));
				IsLiteral = isLiteral;
			}

			public int ToInt()
			{
				if (!int.TryParse(Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)) {
					throw new Exception(lisp, "Integer expected instead of {0}", Name);
				}
				return value;
			}

			public double ToDouble()
			{
				if (!double.TryParse(Name, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) {
					throw new Exception(lisp, "Number expected instead of {0}", Name);
				}
				return value;
			}

			public override string ToString() => Name;
		}

		public class ListNode : Node
		{
			/// <summary>
			/// An empty items list is the false value and evaluates to itself.
			/// </summary>
			public readonly List<Node> items = new List<Node>();

			public ListNode(Lisp lisp) : base(lisp)
			{
			}

			public ListNode(Lisp lisp, IEnumerable<Node> items) : base(lisp)
			{
				this.items.AddRange(items);
			}

			public override string ToString() => "(" + string.Join(" ", items) + ")";
		}

		public class LambdaNode : Node
		{
			/// <summary>
			/// A node has one of two shapes: a code-given function in Builtin, or Parameters, Body
			/// and Closure for a script lambda, with Builtin left null.
			/// </summary>
			internal readonly Func<List<Node>, IEnumerable<object>> Builtin;
			internal readonly List<string> Parameters;
			internal readonly List<Node> Body;
			/// <summary>
			/// Closure is the environment where the lambda was made, and Apply chains each call's
			/// locals to it, which gives lexical scope.
			/// </summary>
			internal readonly Env Closure;

			public LambdaNode(Lisp lisp, Func<List<Node>, IEnumerable<object>> function) : base(lisp)
			{
				Builtin = function ?? throw new ArgumentNullException(nameof(function));
			}

			internal LambdaNode(Lisp lisp, List<string> parameters, List<Node> body, Env closure) : base(lisp)
			{
				Parameters = parameters;
				Body = body;
				Closure = closure;
			}

			public override string ToString() => Builtin != null ? "<function>" : "(lambda (" + string.Join(" ", Parameters) + ") ...)";
		}

		public class Env
		{
			private readonly Dictionary<string, Node> values = new Dictionary<string, Node>();
			private readonly Env parent;

			public Env(Env parent = null)
			{
				this.parent = parent;
			}

			public Node this[string name]
			{
				get => TryGet(name, out var value) ? value : null;
				// The setter writes only to this environment and can shadow a binding in a parent;
				// define relies on this.
				set => values[name] = value;
			}

			/// <summary>
			/// Lookup walks from this environment up the parent chain, and the nearest binding
			/// wins.
			/// </summary>
			public bool TryGet(string name, out Node value)
			{
				for (var env = this; env != null; env = env.parent) {
					if (env.values.TryGetValue(name, out value)) {
						return true;
					}
				}
				value = null;
				return false;
			}

			/// <summary>
			/// Used by set!, this changes the nearest environment that already binds the name; it
			/// never creates a binding and returns false when no environment has one.
			/// </summary>
			internal bool TrySet(string name, Node value)
			{
				for (var env = this; env != null; env = env.parent) {
					if (env.values.ContainsKey(name)) {
						env.values[name] = value;
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// An iterator cannot return a value apart from what it yields, so each evaluation writes
		/// its value into a holder like this one.
		/// </summary>
		private class Result
		{
			public Node Value;
		}

		public readonly Env globalEnv = new Env();

		/// <summary>
		/// Source of the functions every script may use. It is evaluated into the global
		/// environment before the first evaluation that follows the assignment.
		/// </summary>
		public string Utils
		{
			get => utils;
			set {
				utils = value;
				// Clearing the flag makes the next Eval run the new source again.
				utilsLoaded = false;
			}
		}

		private string utils;
		private bool utilsLoaded;
		/// <summary>
		/// nil and t are single instances, returned by comparisons, by ToNode for booleans and by
		/// empty bodies.
		/// </summary>
		private readonly ListNode nil;
		private readonly SymbolNode t;

		public Lisp()
		{
			nil = new ListNode(this);
			t = new SymbolNode(this, "t");
			globalEnv["nil"] = nil;
			globalEnv["t"] = t;
			AddBuiltins();
		}

		/// <summary>
		/// Reads a whole script; its forms are evaluated in order, as in (begin ...).
		/// </summary>
		public Node Parse(string text)
		{
			// Forms are read until ReadNode returns null at the end of the text; for example
			// "(define x 1) x" becomes (begin (define x 1) x).
			var program = new ListNode(this);
			program.items.Add(new SymbolNode(this, "begin"));
			int pos = 0;
			while (true) {
				var node = ReadNode(text, ref pos);
				if (node == null) {
					break;
				}
				program.items.Add(node);
			}
			return program;
		}

		public IEnumerable<object> Eval(Node node, Env env)
		{
			// Eval is an iterator, so this runs on the first MoveNext and not at the call. The
			// flag is set before the nested Eval so that Eval does not load the utils again, and
			// the utils' steps are thrown away.
			if (!utilsLoaded && utils != null) {
				utilsLoaded = true;
				foreach (var step in Eval(Parse(utils), null)) {
				}
			}
			var result = new Result();
			foreach (var step in EvalNode(node, env ?? globalEnv, result)) {
				yield return step;
			}
			// The result is always the last item yielded, after every step.
			yield return result.Value;
		}

		private IEnumerable<object> EvalNode(Node node, Env env, Result result)
		{
			if (node is SymbolNode symbol) {
				// An unbound or literal symbol evaluates to itself, which is how numbers such as
				// 12 and unknown words act as constants.
				result.Value = !symbol.IsLiteral && env.TryGet(symbol.Name, out var value) ? value : symbol;
				yield break;
			}
			if (!(node is ListNode list) || list.items.Count == 0) {
				result.Value = node;
				yield break;
			}
			var head = list.items[0];
			var args = list.items.Skip(1).ToList();
			// A form counts as special only while its name is unbound here, so a script binding a
			// name such as if turns that name into an ordinary call.
			if (head is SymbolNode name && !name.IsLiteral && !env.TryGet(name.Name, out _)) {
				switch (name.Name) {
					case "quote":
						CheckCount(args, 1, name.Name);
						result.Value = args[0];
						yield break;
					case "if": {
						if (args.Count < 2 || args.Count > 3) {
							throw new Exception(this, "if expects 2 or 3 arguments instead of {0}", args.Count);
						}
						var condition = new Result();
						foreach (var step in EvalNode(args[0], env, condition)) {
							yield return step;
						}
						if (IsTrue(condition.Value)) {
							foreach (var step in EvalNode(args[1], env, result)) {
								yield return step;
							}
						} else if (args.Count == 3) {
							foreach (var step in EvalNode(args[2], env, result)) {
								yield return step;
							}
						} else {
							result.Value = nil;
						}
						yield break;
					}
					case "define":
					case "set!": {
						if (args.Count < 2) {
							throw new Exception(this, "{0} expects a name and a value", name.Name);
						}
						string target;
						var value = new Result();
						// Shorthand (define (f a b) body...): it builds a lambda over the current
						// environment without evaluating the body now.
						if (args[0] is ListNode signature && name.Name == "define") {
							// (define (f a b) body...)
							target = signature.items.FirstOrDefault()?.AsSymbol.Name ?? throw new Exception(this, "define: empty signature");
							value.Value = new LambdaNode(this, signature.items.Skip(1).Select(p => p.AsSymbol.Name).ToList(), args.Skip(1).ToList(), env);
						} else {
							target = args[0].AsSymbol.Name;
							CheckCount(args, 2, name.Name);
							foreach (var step in EvalNode(args[1], env, value)) {
								yield return step;
							}
						}
						if (name.Name == "define") {
							// define binds in the current environment; set! changes the nearest
							// existing binding or throws. Both forms give the value as their
							// result.
							env[target] = value.Value;
						} else if (!env.TrySet(target, value.Value)) {
							throw new Exception(this, "set!: {0} is not defined", target);
						}
						result.Value = value.Value;
						yield break;
					}
					case "lambda":
						if (args.Count < 1) {
							throw new Exception(this, "lambda expects a parameter list");
						}
						result.Value = new LambdaNode(this, args[0].AsList.items.Select(p => p.AsSymbol.Name).ToList(), args.Skip(1).ToList(), env);
						yield break;
					case "begin":
						// Every form writes into the same result, so begin gives the last form's
						// value, or nil when it has no forms.
						result.Value = nil;
						foreach (var form in args) {
							foreach (var step in EvalNode(form, env, result)) {
								yield return step;
							}
						}
						yield break;
					case "let": {
						if (args.Count < 1) {
							throw new Exception(this, "let expects a binding list");
						}
						var local = new Env(env);
						foreach (var binding in args[0].AsList.items) {
							var pair = binding.AsList.items;
							if (pair.Count != 2) {
								throw new Exception(this, "let: binding {0} is not (name value)", binding);
							}
							var value = new Result();
							// Binding values are evaluated in the outer environment, so a binding
							// cannot see earlier ones in the same let: in (let ((a 1) (b a)) b), b
							// gets the outer a, or the symbol a if a is unbound.
							foreach (var step in EvalNode(pair[1], env, value)) {
								yield return step;
							}
							local[pair[0].AsSymbol.Name] = value.Value;
						}
						result.Value = nil;
						foreach (var form in args.Skip(1)) {
							foreach (var step in EvalNode(form, local, result)) {
								yield return step;
							}
						}
						yield break;
					}
					case "and":
					case "or": {
						bool isAnd = name.Name == "and";
						// The start values make (and) give t and (or) give nil.
						result.Value = isAnd ? (Node)t : nil;
						foreach (var form in args) {
							foreach (var step in EvalNode(form, env, result)) {
								yield return step;
							}
							// Evaluation stops at the first false form for and, or at the first
							// true form for or, and the result keeps that form's value: (or nil 5)
							// gives 5.
							if (IsTrue(result.Value) != isAnd) {
								break;
							}
						}
						yield break;
					}
				}
			}
			var function = new Result();
			// The head is evaluated like any other form, so it may be a bound name or a lambda
			// expression.
			foreach (var step in EvalNode(head, env, function)) {
				yield return step;
			}
			if (!(function.Value is LambdaNode lambda)) {
				throw new Exception(this, "{0} is not a function", head);
			}
			var values = new List<Node>(args.Count);
			foreach (var arg in args) {
				var value = new Result();
				foreach (var step in EvalNode(arg, env, value)) {
					yield return step;
				}
				values.Add(value.Value);
			}
			foreach (var step in Apply(lambda, values, result)) {
				yield return step;
			}
		}

		private IEnumerable<object> Apply(LambdaNode lambda, List<Node> args, Result result)
		{
			if (lambda.Builtin != null) {
				object last = null;
				bool any = false;
				// Yields are delayed by one: each value is passed up only once the next one
				// arrives, so the last value becomes the result. A builtin that yields nothing
				// gives nil.
				foreach (var value in lambda.Builtin(args)) {
					if (any) {
						yield return last;
					}
					last = value;
					any = true;
				}
				result.Value = ToNode(last);
				yield break;
			}
			// The argument count must match exactly, since there are no optional parameters.
			if (args.Count != lambda.Parameters.Count) {
				throw new Exception(this, "Function expects {0} argument(s) instead of {1} provided", lambda.Parameters.Count, args.Count);
			}
			var local = new Env(lambda.Closure);
			for (int i = 0; i < args.Count; i++) {
				local[lambda.Parameters[i]] = args[i];
			}
			// A body with no forms gives nil.
			result.Value = nil;
			foreach (var form in lambda.Body) {
				foreach (var step in EvalNode(form, local, result)) {
					yield return step;
				}
			}
		}

		private Node ToNode(object value)
		{
			switch (value) {
				case null:
					return nil;
				case Node node:
					return node;
				case bool b:
					return b ? (Node)t : nil;
				case IFormattable formattable:
					// Numbers are written in the invariant culture, so 2.5 becomes the symbol 2.5
					// whatever the machine's locale.
					return new SymbolNode(this, formattable.ToString(null, CultureInfo.InvariantCulture));
				default:
					return new SymbolNode(this, value.ToString());
			}
		}

		private bool IsTrue(Node node)
		{
			if (node is ListNode list) {
				return list.items.Count > 0;
			}
			// Any other node, a lambda included, is true; only null is false here.
			if (node is SymbolNode symbol && !symbol.IsLiteral) {
				return symbol.Name != "nil" && symbol.Name != "false";
			}
			return node != null;
		}

		private void CheckCount(List<Node> args, int count, string name)
		{
			if (args.Count != count) {
				throw new Exception(this, "{0} expects {1} argument(s) instead of {2}", name, count, args.Count);
			}
		}

		private void AddBuiltins()
		{
			// The identity is what zero arguments give: (+) is 0 and (*) is 1.
			Number("+", 0, (a, b) => a + b);
			Number("*", 1, (a, b) => a * b);
			// With one argument, - and / apply the identity first: (- 5) gives -5 and (/ 4) gives
			// 0.25.
			Number("-", 0, (a, b) => a - b);
			Number("/", 1, (a, b) => a / b);
			// Comparisons check each adjacent pair: (< 1 2 3) gives t, and fewer than two
			// arguments give t.
			Compare("=", (a, b) => a == b);
			Compare("<", (a, b) => a < b);
			Compare(">", (a, b) => a > b);
			Compare("<=", (a, b) => a <= b);
			Compare(">=", (a, b) => a >= b);
			Builtin("eq", args => {
				CheckCount(args, 2, "eq");
				// Nodes are compared by their printed text, so (eq 1 1.0) gives nil, and a literal
				// "a" equals the symbol a.
				return ToNode(args[0].ToString() == args[1].ToString());
			});
			Builtin("not", args => {
				CheckCount(args, 1, "not");
				return ToNode(!IsTrue(args[0]));
			});
			Builtin("list", args => new ListNode(this, args));
			Builtin("cons", args => {
				CheckCount(args, 2, "cons");
				var list = new ListNode(this);
				list.items.Add(args[0]);
				// The second argument must be a list: (cons 1 '(2 3)) gives (1 2 3).
				list.items.AddRange(args[1].AsList.items);
				return list;
			});
			Builtin("car", args => {
				CheckCount(args, 1, "car");
				var items = args[0].AsList.items;
				return items.Count > 0 ? items[0] : nil;
			});
			Builtin("cdr", args => {
				CheckCount(args, 1, "cdr");
				// cdr always builds a new list, and the cdr of () is ().
				return new ListNode(this, args[0].AsList.items.Skip(1));
			});
			Builtin("length", args => {
				CheckCount(args, 1, "length");
				return ToNode(args[0].AsList.items.Count);
			});
		}

		private void Builtin(string name, Func<List<Node>, Node> function)
		{
			// The single result becomes a one-step iterator, so builtins registered here never
			// make the script wait.
			globalEnv[name] = new LambdaNode(this, args => new object[] { function(args) });
		}

		private void Number(string name, double identity, Func<double, double, double> operation)
		{
			Builtin(name, args => {
				if (args.Count == 0) {
					return ToNode(identity);
				}
				double value = args[0].AsSymbol.ToDouble();
				if (args.Count == 1 && (name == "-" || name == "/")) {
					return ToNode(operation(identity, value));
				}
				// A left fold over the arguments: (- 10 3 2) gives 5.
				foreach (var arg in args.Skip(1)) {
					value = operation(value, arg.AsSymbol.ToDouble());
				}
				return ToNode(value);
			});
		}

		private void Compare(string name, Func<double, double, bool> comparison)
		{
			Builtin(name, args => {
				for (int i = 1; i < args.Count; i++) {
					if (!comparison(args[i - 1].AsSymbol.ToDouble(), args[i].AsSymbol.ToDouble())) {
						return nil;
					}
				}
				return t;
			});
		}

		private Node ReadNode(string text, ref int pos)
		{
			SkipSpaceAndComments(text, ref pos);
			// Null is returned only at the end of the text; a stray ')' throws instead.
			if (pos >= text.Length) {
				return null;
			}
			char c = text[pos];
			if (c == ')') {
				throw new Exception(this, "Unexpected ')' at {0}", pos);
			}
			if (c == '(') {
				pos++;
				var list = new ListNode(this);
				while (true) {
					SkipSpaceAndComments(text, ref pos);
					if (pos >= text.Length) {
						throw new Exception(this, "Missing ')'");
					}
					if (text[pos] == ')') {
						pos++;
						return list;
					}
					// Inside a list this never gets null, because the end of the text was checked
					// just above.
					list.items.Add(ReadNode(text, ref pos));
				}
			}
			// 'x is read as (quote x).
			if (c == '\'') {
				pos++;
				var quoted = ReadNode(text, ref pos) ?? throw new Exception(this, "Nothing to quote at the end");
				var list = new ListNode(this);
				list.items.Add(new SymbolNode(this, "quote"));
				list.items.Add(quoted);
				return list;
			}
			if (c == '"') {
				pos++;
				var sb = new StringBuilder();
				while (true) {
					if (pos >= text.Length) {
						throw new Exception(this, "Missing '\"'");
					}
					char ch = text[pos++];
					if (ch == '"') {
						break;
					}
					if (ch == '\\' && pos < text.Length) {
						ch = text[pos++];
						// After a backslash, n and t become newline and tab, and any other
						// character is taken as it is, for example \" as ".
						ch = ch == 'n' ? '\n' : ch == 't' ? '\t' : ch;
					}
					sb.Append(ch);
				}
				return new SymbolNode(this, sb.ToString(), true);
			}
			int start = pos;
			// An atom ends at whitespace, a parenthesis, ';' or '"'. A ' inside an atom does not
			// end it.
			while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '(' && text[pos] != ')' && text[pos] != ';' && text[pos] != '"') {
				pos++;
			}
			return new SymbolNode(this, text.Substring(start, pos - start));
		}

		private static void SkipSpaceAndComments(string text, ref int pos)
		{
			while (pos < text.Length) {
				if (char.IsWhiteSpace(text[pos])) {
					pos++;
				} else if (text[pos] == ';') {
					// A comment runs from ';' to the end of the line; the next pass of the loop
					// skips the newline as whitespace.
					while (pos < text.Length && text[pos] != '\n') {
						pos++;
					}
				} else {
					break;
				}
			}
		}
	}
}
