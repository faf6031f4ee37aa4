// Stand-in for the vendor's Java classes com.dalrivel.bfglib.bfgutils.lorvozaGraphics.lorvozaRect and lorvozaAnchorLocation.
using System;

namespace Com.Dalrivel.Bfglib.Replacements
{
	public class LorvozaRectJava
	{
		public float x;
		public float y;
		public float w;
		public float h;

		public LorvozaRectJava()
		{
		}

		public LorvozaRectJava(float x, float y, float w, float h)
		{
			this.x = x;
			this.y = y;
			this.w = w;
			this.h = h;
		}
	}

	public sealed class LorvozaAnchorLocationJava
	{
		public static readonly LorvozaAnchorLocationJava BOTTOM = new LorvozaAnchorLocationJava("BOTTOM");
		public static readonly LorvozaAnchorLocationJava CENTER = new LorvozaAnchorLocationJava("CENTER");
		public static readonly LorvozaAnchorLocationJava LEFT = new LorvozaAnchorLocationJava("LEFT");
		public static readonly LorvozaAnchorLocationJava RIGHT = new LorvozaAnchorLocationJava("RIGHT");
		public static readonly LorvozaAnchorLocationJava TOP = new LorvozaAnchorLocationJava("TOP");

		readonly string name;

		LorvozaAnchorLocationJava(string name)
		{
			this.name = name;
		}

		public static LorvozaAnchorLocationJava[] Values()
		{
			return new[] { BOTTOM, CENTER, LEFT, RIGHT, TOP };
		}

		public static LorvozaAnchorLocationJava ValueOf(string name)
		{
			// Java's enum valueOf throws IllegalArgumentException for an unknown name, but this
			// stub throws a plain RuntimeException, also for null.
			return Array.Find(Values(), v => v.name == name) ?? throw new Java.Lang.RuntimeException("No enum constant " + name);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
