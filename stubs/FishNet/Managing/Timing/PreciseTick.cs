// Stand-in for FishNet (FishNet.Managing.Timing): PreciseTick, a tick and how far past it, as a fraction.
namespace FishNet.Managing.Timing
{
    public struct PreciseTick
    {
        public uint Tick;
        public double PercentAsDouble;
        public byte PercentAsByte;
    }
}
