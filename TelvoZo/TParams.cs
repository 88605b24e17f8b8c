/*
 * Describes one query parameter: its name, whether required, length limit and escaping.
 */
namespace TelvoZo
{
	public class TParams
	{
		public string Name { get; set; }
		public bool Required { get; set; }
		public string Value { get; set; }
		public int? MaxLength { get; set; }
		public bool Encode { get; set; }
	}
}
