// Stand-in for the DirectX.Capture library's DShowNET namespace, which can't be had here.
namespace DShowNET
{
    public enum TunerInputType
    {
        Cable,
        Antenna
    }
}
