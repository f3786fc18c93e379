/*
 * Fixed product code strings, each a short product tag, a space, then a major.minor version
 * number.
 */
namespace Ace.GraphicSDK
{
	public static class ProductCodes
	{
		                                   public const string    SuperTicker_2_5 = "ST 2.5";
		                                   public const string    SuperTicker_3_0 = "ST 3.0";
		                                   public const string       Chameleon_1_0 = "CHAM 1.0";
	}
}
