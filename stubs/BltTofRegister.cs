// Stands in for the camera controller API (Blt_Tof_Api_Ext): a camera register split into fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// A register of the camera. Its raw value holds one or more fields, field 0 in the lowest bits.
    /// </summary>
    public class BltTofRegister
    {
        public enum RegisterName
        {
            MAXD_STATE,
            HDR_MODE,
            INTEGRATION_TIME_GRAY_5_TO_0,
            INTEGRATION_TIME,
            FRAME_RATE,
            GLOBAL_OFFSET,
            FRAME_MODE
        }

        /// <summary>
        /// Address, field widths in bits (negative: signed), default value and description of a register.
        /// </summary>
        internal class Layout
        {
            public int address;
            public int[] widths;
            public uint defaultValue;
            public string description;

            public Layout(int address, int[] widths, uint defaultValue, string description)
            {
                this.address = address;
                this.widths = widths;
                this.defaultValue = defaultValue;
                this.description = description;
            }
        }

        internal static readonly Dictionary<RegisterName, Layout> layouts = new Dictionary<RegisterName, Layout>
        {
            { RegisterName.MAXD_STATE, new Layout(0x10, new[] { 2 }, 0, "Maximum distance state of the auto exposure (0..3)") },
            { RegisterName.HDR_MODE, new Layout(0x11, new[] { 4, 1 }, 4, "HDR: exposure ratio, enable (0/1)") },
            { RegisterName.INTEGRATION_TIME_GRAY_5_TO_0, new Layout(0x12, new[] { 6, 1, 1, 1 }, 8, "Gray integration time step, gray enable (0/1), gray binning (0/1), auto exposure enable (0/1)") },
            { RegisterName.INTEGRATION_TIME, new Layout(0x20, new[] { 16 }, 1000, "Integration time [µs], 1..4000") },
            { RegisterName.FRAME_RATE, new Layout(0x21, new[] { 16 }, 1000, "Frame rate [0.01 Hz], 50..6000") },
            { RegisterName.GLOBAL_OFFSET, new Layout(0x22, new[] { -16 }, 0, "Global distance offset [0.1 mm], signed") },
            { RegisterName.FRAME_MODE, new Layout(0x23, new[] { 3 }, (uint)FrameMode.DistAmp, "Configured frame mode, 1..6: DistAmp, DistAmpFlags, XYZ, XYZAmp, DistAmpColor, XYZAmpFlags") },
        };

        RegisterName name_;

        /// <summary>
        /// All fields together, as the camera stores them.
        /// </summary>
        public uint rawValue;

        public BltTofRegister(RegisterName name, uint rawValue)
        {
            name_ = name;
            this.rawValue = rawValue;
        }

        internal RegisterName name
        {
            get { return name_; }
        }

        internal int fieldCount
        {
            get { return layouts[name_].widths.Length; }
        }

        /// <summary>
        /// Canonical text of an address, e.g. "0x0012".
        /// </summary>
        internal static string addressToString(int address)
        {
            return "0x" + address.ToString("X4");
        }

        /// <summary>
        /// Value of one field; a value that does not fit the field throws OverflowException.
        /// </summary>
        public long this[int field]
        {
            get
            {
                int[] widths = layouts[name_].widths;
                int shift = widths.Take(field).Sum(w => Math.Abs(w));
                int width = Math.Abs(widths[field]);
                long value = (rawValue >> shift) & ((1L << width) - 1);
                if (widths[field] < 0 && value >= 1L << (width - 1))
                {
                    value -= 1L << width;
                }
                return value;
            }
            set
            {
                int[] widths = layouts[name_].widths;
                int shift = widths.Take(field).Sum(w => Math.Abs(w));
                int width = Math.Abs(widths[field]);
                long min = widths[field] < 0 ? -(1L << (width - 1)) : 0;
                long max = widths[field] < 0 ? (1L << (width - 1)) - 1 : (1L << width) - 1;
                if (value < min || value > max)
                {
                    throw new OverflowException(name_ + " field " + field + " takes " + min + ".." + max);
                }
                uint mask = (uint)(((1L << width) - 1) << shift);
                rawValue = (rawValue & ~mask) | ((uint)(value << shift) & mask);
            }
        }

        /// <summary>
        /// Sets the fields from text: one number a field, split by spaces, 0x for hex.
        /// Throws FormatException or OverflowException on bad text.
        /// </summary>
        internal void parse(string text)
        {
            string[] parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != fieldCount)
            {
                throw new FormatException(name_ + " takes " + fieldCount + " value(s) split by spaces");
            }
            for (int i = 0; i < parts.Length; ++i)
            {
                bool hex = parts[i].StartsWith("0x", StringComparison.OrdinalIgnoreCase);
                this[i] = hex ? Convert.ToInt64(parts[i].Substring(2), 16) : Convert.ToInt64(parts[i]);
            }
        }

        public string getRegisterName()
        {
            return name_.ToString();
        }

        public string getRegisterAddress()
        {
            return addressToString(layouts[name_].address);
        }

        public string getDescription()
        {
            return name_ + " (" + getRegisterAddress() + "): " + layouts[name_].description;
        }

        /// <summary>
        /// The field values in decimal, split by spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", Enumerable.Range(0, fieldCount).Select(i => this[i].ToString()));
        }
    }
}
