/*
 * Three compression levels, Low to High, with underlying values 0 to 2.
 */
namespace Dalratra.Compression.Zip
{
	public enum CompressionLevel
	{
		Low,
		Medium,
		High
	}
}
