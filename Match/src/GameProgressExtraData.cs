using Lime;
using Orange;
using Yuzu;

namespace Match
{
	/// <summary>
	/// Checksums are stored per progress owner in ApplicationData.ExtraProgressDataDB; a zero local
	/// sum is replaced by the server sum when the data loads.
	/// </summary>
	public class GameProgressExtraData
	{
		[YuzuMember]
		public int ServerProgressCheckSum; // Refreshed at time new progress acquired from game server
		[YuzuMember]
		public int LocalProgressCheckSum; // Refreshed at each game progress saving  
	}
}
