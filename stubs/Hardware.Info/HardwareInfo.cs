// Stand-in for the Hardware.Info library (NuGet Hardware.Info), only the members TelvoZo reads
// (SupportViewModel.SetHardwareInfo). Device information is not gathered here: the lists stay
// empty after RefreshAll(), so the support report carries no hardware lines.
using System.Collections.Generic;

namespace Hardware.Info
{
    public class CPU
    {
        public string Name { get; set; }
        public uint CurrentClockSpeed { get; set; }
        public ulong PercentProcessorTime { get; set; }
    }

    public class Motherboard
    {
    }

    public class Memory
    {
        public ulong Capacity { get; set; }
        public uint Speed { get; set; }
    }

    public class VideoController
    {
        public uint CurrentHorizontalResolution { get; set; }
        public uint CurrentVerticalResolution { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string VideoModeDescription { get; set; }
        public string VideoProcessor { get; set; }
    }

    public interface IHardwareInfo
    {
        List<CPU> CpuList { get; }
        List<Motherboard> MotherboardList { get; }
        List<Memory> MemoryList { get; }
        List<VideoController> VideoControllerList { get; }
        void RefreshAll();
    }

    public class HardwareInfo : IHardwareInfo
    {
        public List<CPU> CpuList { get; } = new List<CPU>();
        public List<Motherboard> MotherboardList { get; } = new List<Motherboard>();
        public List<Memory> MemoryList { get; } = new List<Memory>();
        public List<VideoController> VideoControllerList { get; } = new List<VideoController>();

        /// <summary>Clears the lists; no device information is read here.</summary>
        public void RefreshAll()
        {
            CpuList.Clear();
            MotherboardList.Clear();
            MemoryList.Clear();
            VideoControllerList.Clear();
        }
    }
}
