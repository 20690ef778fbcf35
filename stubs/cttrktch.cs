/*
 * Stand-in for cttrktch, the touch controller vendor's library; the touch panel is not on this
 * machine. ct_device replays touch frames from the plain text file named by the environment
 * variable CTTRKTCH_TOUCH_FILE, one frame per ReadTouches call. With no such file the device
 * cannot be opened. File format (README):
 *   panel <logicalWidth> <logicalHeight> <widthMm> <heightMm> <maxTouches>   optional, first
 *   <id>:<x>,<y> <id>:<x>,<y> ...                                            one frame a line
 *   -                                                                        a frame with no contact
 * Blank lines and lines starting with '#' are skipped; after the last frame no finger touches.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace cttrktch
{
    public struct ct_touch
    {
        public int Id;
        public int X;
        public int Y;
    }

    public class ct_device : IDisposable
    {
        public int LogicalWidth = 4096;
        public int LogicalHeight = 4096;
        public int PhysicalWidthMm = 344;
        public int PhysicalHeightMm = 194;
        public int MaxTouches = 10;

        private readonly List<ct_touch[]> m_Frames = new List<ct_touch[]>();
        private int m_Next;

        /// <summary>Returns null when the touch file is not there.</summary>
        public static ct_device Open()
        {
            string file = Environment.GetEnvironmentVariable("CTTRKTCH_TOUCH_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            ct_device device = new ct_device();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "panel")
                {
                    device.LogicalWidth = int.Parse(parts[1]);
                    device.LogicalHeight = int.Parse(parts[2]);
                    device.PhysicalWidthMm = int.Parse(parts[3]);
                    device.PhysicalHeightMm = int.Parse(parts[4]);
                    device.MaxTouches = int.Parse(parts[5]);
                    continue;
                }
                List<ct_touch> frame = new List<ct_touch>();
                foreach (string contact in parts)
                {
                    if (contact == "-")
                        continue;
                    string[] idXY = contact.Split(':', ',');
                    frame.Add(new ct_touch { Id = int.Parse(idXY[0]), X = int.Parse(idXY[1]), Y = int.Parse(idXY[2]) });
                }
                device.m_Frames.Add(frame.ToArray());
            }
            return device;
        }

        /// <summary>Puts the next frame into the container; false once the file is used up.</summary>
        public bool ReadTouches(TouchesContainer touches)
        {
            if (m_Next >= m_Frames.Count)
            {
                touches.Count = 0;
                return false;
            }
            ct_touch[] frame = m_Frames[m_Next++];
            touches.Count = Math.Min(frame.Length, touches.Capacity);
            Array.Copy(frame, touches.Items, touches.Count);
            return true;
        }

        /// <summary>Frames are read one by one, so no packet waits in a queue to be dropped.</summary>
        public void ResetPackets()
        {
        }

        public void Dispose()
        {
            m_Frames.Clear();
        }

        public class TouchesContainer : IDisposable
        {
            public ct_touch[] Items;
            public int Count;

            public TouchesContainer(int maxTouches)
            {
                Items = new ct_touch[maxTouches];
            }

            public int Capacity
            {
                get { return Items.Length; }
            }

            public ct_touch this[int index]
            {
                get { return Items[index]; }
            }

            public void CopyTo(TouchesContainer other)
            {
                other.Count = Math.Min(Count, other.Capacity);
                Array.Copy(Items, other.Items, other.Count);
            }

            public void Dispose()
            {
                Items = new ct_touch[0];
                Count = 0;
            }
        }
    }
}
