// Stands in for the camera controller API (Blt_Tof_Api_Ext): one frame of the camera, with its images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// A frame: its header, its channels (images) and the registers read with it.
    /// </summary>
    public class BltTofApiFrameExt
    {
        public enum ColorMode
        {
            GRAY8BIT
        }

        /// <summary>
        /// One image of the frame, row-major: the value of (x, y) is data[x + y * xRes].
        /// </summary>
        public class Channel
        {
            public ChannelId id;
            public Unit unit;
            public int xRes;
            public int yRes;
            public List<float> data;

            public Channel(ChannelId id, Unit unit, int xRes, int yRes, List<float> data)
            {
                this.id = id;
                this.unit = unit;
                this.xRes = xRes;
                this.yRes = yRes;
                this.data = data;
            }
        }

        public uint frameCounter;
        /// <summary>
        /// Time the camera took the frame, in microseconds of its own clock.
        /// </summary>
        public long timestamp;
        /// <summary>
        /// Main board and LED board temperatures in °C.
        /// </summary>
        public float mainTemperature;
        public float ledTemperature;
        public List<Channel> channelExts = new List<Channel>();
        /// <summary>
        /// Registers read with this frame, null when it carries none.
        /// </summary>
        public List<BltTofRegister> registers;

        public BltTofApiFrameExt()
        {
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public BltTofApiFrameExt(BltTofApiFrameExt other)
        {
            frameCounter = other.frameCounter;
            timestamp = other.timestamp;
            mainTemperature = other.mainTemperature;
            ledTemperature = other.ledTemperature;
            channelExts = other.channelExts.Select(c => new Channel(c.id, c.unit, c.xRes, c.yRes, new List<float>(c.data))).ToList();
            if (other.registers != null)
            {
                registers = other.registers.Select(r => new BltTofRegister(r.name, r.rawValue)).ToList();
            }
        }

        /// <summary>
        /// Smallest and largest value of a channel, leaving out the cut-out values (e.g. invalid pixels).
        /// Both are 0 when no value is left.
        /// </summary>
        public void findMinMax(int channelIndex, out float min, out float max, List<float> cutOutValues)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (float value in channelExts[channelIndex].data)
            {
                if (cutOutValues != null && cutOutValues.Contains(value))
                {
                    continue;
                }
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
            if (min > max)
            {
                min = max = 0;
            }
        }

        /// <summary>
        /// Draws a channel as a bitmap of xRes * scale by yRes * scale pixels (a scale below 1 counts
        /// as 1). Values from min to max are mapped onto the colour map, raised to the power gamma.
        /// </summary>
        public Bitmap generateBmp(int channelIndex, ColorMode colorMode, double min, double max, double gamma, int scale, ColorMapping colorMapping)
        {
            Channel channel = channelExts[channelIndex];
            scale = Math.Max(1, scale);
            int width = channel.xRes * scale;
            int height = channel.yRes * scale;
            int[] pixels = new int[width * height];
            for (int y = 0; y < channel.yRes; ++y)
            {
                for (int x = 0; x < channel.xRes; ++x)
                {
                    double t = max > min ? (channel.data[x + y * channel.xRes] - min) / (max - min) : 0;
                    t = Math.Pow(Math.Min(1, Math.Max(0, t)), gamma);
                    int argb = toColor(t, colorMapping).ToArgb();
                    for (int j = 0; j < scale; ++j)
                    {
                        int row = (y * scale + j) * width + x * scale;
                        for (int i = 0; i < scale; ++i)
                        {
                            pixels[row + i] = argb;
                        }
                    }
                }
            }
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bits = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; ++y)
            {
                Marshal.Copy(pixels, y * width, bits.Scan0 + y * bits.Stride, width);
            }
            bmp.UnlockBits(bits);
            return bmp;
        }

        /// <summary>
        /// Colour of t in 0..1: 8-bit grey, or a hue from blue (0) over green to red (1).
        /// </summary>
        static Color toColor(double t, ColorMapping colorMapping)
        {
            if (colorMapping == ColorMapping.Gray)
            {
                int level = (int)Math.Round(t * 255);
                return Color.FromArgb(level, level, level);
            }
            double h = (1 - t) * 4;
            int rise = (int)Math.Round((h - Math.Floor(h)) * 255);
            switch ((int)Math.Floor(h))
            {
                case 0: return Color.FromArgb(255, rise, 0);
                case 1: return Color.FromArgb(255 - rise, 255, 0);
                case 2: return Color.FromArgb(0, 255, rise);
                case 3: return Color.FromArgb(0, 255 - rise, 255);
                default: return Color.FromArgb(0, 0, 255);
            }
        }
    }
}
