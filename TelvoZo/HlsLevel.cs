/*
 * Holds one HLS quality level, described only by its pixel height.
 */
namespace TelvoZo;

public class HlsLevel
{
    public int height { get; set; }
}
