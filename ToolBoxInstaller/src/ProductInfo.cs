/// <summary>
/// Holds one component entry read by ProductConfiguration.FromFile.
/// </summary>
class ProductInfo
{
	public string[] Controls;
	public string AssemblyPath;
	public string Assembly;
	public string TabName;
}
