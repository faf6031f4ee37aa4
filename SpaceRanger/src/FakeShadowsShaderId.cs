/*
 * Gaussian blur variants for fake shadows, distinguished by their sample count.
 */
namespace SpaceRanger
{
	public enum FakeShadowsShaderId
	{
		GaussTwoDimensionalWith3Samples,
		GaussTwoDimensionalWith5Samples
	}	
}
