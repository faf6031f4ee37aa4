using SpaceRanger;

namespace Match
{
	public static class QualityRequirements
	{
		/// <summary>
		/// The shadow requirement of a node that is kept at every quality level.
		/// </summary>
		public const QualityRequirementsComponent.ShadowQuality Pass = QualityRequirementsComponent.ShadowQuality.NoRequirements;
	}
}
