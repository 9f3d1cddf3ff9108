// Stands in for the time-of-flight camera: an in-process simulation, not a device driver.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// A simulated camera: a register map (with an NVM copy and the defaults) and a thread that
    /// produces frames of a synthetic scene, a wall with a ball moving in front of it, at the rate
    /// of its FRAME_RATE register.
    /// </summary>
    public class SimulatedCamera
    {
        public const int X_RES = 160;
        public const int Y_RES = 120;
        /// <summary>
        /// Amplitudes below this are too weak to measure: the pixel's distance is 0 (invalid).
        /// </summary>
        const float MIN_AMPLITUDE = 100;
        const float MAX_AMPLITUDE = 65535;

        readonly Dictionary<BltTofRegister.RegisterName, uint> registers_;
        Dictionary<BltTofRegister.RegisterName, uint> nvm_;
        List<BltTofRegister.RegisterName> pendingReads_ = new List<BltTofRegister.RegisterName>();
        FrameMode streamedMode_ = FrameMode.Auto;
        uint frameCounter_ = 0;
        Random random_ = new Random();
        Stopwatch clock_ = Stopwatch.StartNew();
        Thread thread_;
        volatile bool running_;

        /// <summary>
        /// Called on the camera's thread with each new frame.
        /// </summary>
        public Action<BltTofApiFrameExt> frameProduced;

        /// <summary>
        /// A camera with every register of the API, less the ones named.
        /// </summary>
        public SimulatedCamera(params BltTofRegister.RegisterName[] missingRegisters)
        {
            registers_ = BltTofRegister.layouts.Keys.Except(missingRegisters).ToDictionary(n => n, n => BltTofRegister.layouts[n].defaultValue);
            nvm_ = new Dictionary<BltTofRegister.RegisterName, uint>(registers_);
        }

        public bool hasRegister(BltTofRegister.RegisterName name)
        {
            lock (registers_)
            {
                return registers_.ContainsKey(name);
            }
        }

        public IEnumerable<BltTofRegister.RegisterName> registerNames
        {
            get { return registers_.Keys.ToList(); }
        }

        public uint readRegister(BltTofRegister.RegisterName name)
        {
            lock (registers_)
            {
                return registers_[name];
            }
        }

        /// <summary>
        /// Writes a register; false if the camera refuses the value.
        /// </summary>
        public bool writeRegister(BltTofRegister.RegisterName name, uint value)
        {
            int field0 = (int)new BltTofRegister(name, value)[0];
            if ((name == BltTofRegister.RegisterName.INTEGRATION_TIME && (field0 < 1 || field0 > 4000))
                || (name == BltTofRegister.RegisterName.FRAME_RATE && (field0 < 50 || field0 > 6000))
                || (name == BltTofRegister.RegisterName.FRAME_MODE && (field0 < 1 || field0 > 6)))
            {
                return false;
            }
            lock (registers_)
            {
                registers_[name] = value;
            }
            return true;
        }

        /// <summary>
        /// The register's value is attached to the next frame.
        /// </summary>
        public void requestRead(BltTofRegister.RegisterName name)
        {
            lock (pendingReads_)
            {
                pendingReads_.Add(name);
            }
        }

        /// <summary>
        /// Streams the given channels; Auto streams the mode configured in FRAME_MODE.
        /// </summary>
        public void setFrameMode(FrameMode mode)
        {
            streamedMode_ = mode;
        }

        /// <summary>
        /// Restarts the camera: the registers are loaded from NVM and the configured mode is streamed.
        /// </summary>
        public void reset()
        {
            lock (registers_)
            {
                foreach (var name in nvm_.Keys)
                {
                    registers_[name] = nvm_[name];
                }
            }
            streamedMode_ = FrameMode.Auto;
        }

        public void saveToNvm()
        {
            lock (registers_)
            {
                nvm_ = new Dictionary<BltTofRegister.RegisterName, uint>(registers_);
            }
        }

        public void restoreDefaults()
        {
            lock (registers_)
            {
                foreach (var name in registers_.Keys.ToList())
                {
                    registers_[name] = BltTofRegister.layouts[name].defaultValue;
                }
            }
        }

        public void start()
        {
            running_ = true;
            thread_ = new Thread(run);
            thread_.IsBackground = true;
            thread_.Start();
        }

        public void stop()
        {
            running_ = false;
            if (thread_ != null)
            {
                thread_.Join();
            }
        }

        /// <summary>
        /// Produces a frame, then waits for the period that the FRAME_RATE register sets.
        /// </summary>
        void run()
        {
            long next = clock_.ElapsedTicks;
            while (running_)
            {
                BltTofApiFrameExt frame = produceFrame();
                Action<BltTofApiFrameExt> handler = frameProduced;
                if (handler != null)
                {
                    handler(frame);
                }
                next += (long)(Stopwatch.Frequency * 100.0 / readRegister(BltTofRegister.RegisterName.FRAME_RATE));
                long wait = (next - clock_.ElapsedTicks) * 1000 / Stopwatch.Frequency;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
                else
                {
                    next = clock_.ElapsedTicks;
                }
            }
        }

        float gaussian()
        {
            return (float)(Math.Sqrt(-2 * Math.Log(1 - random_.NextDouble())) * Math.Cos(2 * Math.PI * random_.NextDouble()));
        }

        /// <summary>
        /// Renders the scene: rays from a pinhole camera hit a ball or the wall. The amplitude
        /// follows the integration time, the distance the global offset; both carry a little noise.
        /// </summary>
        BltTofApiFrameExt produceFrame()
        {
            double seconds = clock_.Elapsed.TotalSeconds;
            float integrationTime = readRegister(BltTofRegister.RegisterName.INTEGRATION_TIME);
            float offset = (short)readRegister(BltTofRegister.RegisterName.GLOBAL_OFFSET) / 10f;
            FrameMode mode = streamedMode_ != FrameMode.Auto ? streamedMode_ : (FrameMode)readRegister(BltTofRegister.RegisterName.FRAME_MODE);

            const double focal = X_RES / 2.0, wall = 2500, radius = 300;
            double ballX = 600 * Math.Sin(seconds * 0.8), ballY = 150 * Math.Cos(seconds * 0.5), ballZ = 1500;
            int n = X_RES * Y_RES;
            var dist = new List<float>(n); var amp = new List<float>(n); var flags = new List<float>(n);
            var xs = new List<float>(n); var ys = new List<float>(n); var zs = new List<float>(n); var color = new List<float>(n);
            for (int v = 0; v < Y_RES; ++v)
            {
                for (int u = 0; u < X_RES; ++u)
                {
                    double dx = (u - X_RES / 2 + 0.5) / focal, dy = (v - Y_RES / 2 + 0.5) / focal;
                    double norm = Math.Sqrt(dx * dx + dy * dy + 1);
                    dx /= norm; dy /= norm; double dz = 1 / norm;
                    double range = wall / dz, reflectivity = 0.5, shade = 0.6 + 0.4 * ((u / 20 + v / 20) % 2);
                    double b = dx * ballX + dy * ballY + dz * ballZ;
                    double c = ballX * ballX + ballY * ballY + ballZ * ballZ - radius * radius;
                    if (b * b - c > 0)
                    {
                        range = b - Math.Sqrt(b * b - c);
                        reflectivity = 0.4;
                        shade = Math.Max(0.1, (ballZ - range * dz) / radius);
                    }
                    float a = (float)(150 * integrationTime * reflectivity / (range * range / 1e6));
                    a = Math.Min(MAX_AMPLITUDE, Math.Max(0, a + gaussian() * (float)Math.Sqrt(a)));
                    float d = 0;
                    if (a >= MIN_AMPLITUDE)
                    {
                        d = Math.Max(1, (float)range + offset + gaussian() * 2000 / (float)Math.Sqrt(a));
                    }
                    amp.Add(a);
                    dist.Add(d);
                    flags.Add((a < MIN_AMPLITUDE ? 1 : 0) | (a >= MAX_AMPLITUDE ? 2 : 0));
                    xs.Add((float)(d * dx));
                    ys.Add((float)(d * dy));
                    zs.Add((float)(d * dz));
                    color.Add((float)(255 * reflectivity * shade * 2));
                }
            }

            var frame = new BltTofApiFrameExt();
            frame.frameCounter = ++frameCounter_;
            frame.timestamp = clock_.ElapsedTicks * 1000000 / Stopwatch.Frequency;
            frame.mainTemperature = (float)(35 + integrationTime / 500 + 0.3 * Math.Sin(seconds / 10));
            frame.ledTemperature = (float)(40 + integrationTime / 200 + 0.5 * Math.Sin(seconds / 10));
            var channels = new Dictionary<ChannelId, List<float>>
            {
                { ChannelId.Distance, dist }, { ChannelId.Amplitude, amp }, { ChannelId.Flags, flags },
                { ChannelId.X, xs }, { ChannelId.Y, ys }, { ChannelId.Z, zs }, { ChannelId.Color, color }
            };
            foreach (ChannelId id in channelsOf(mode))
            {
                Unit unit = id == ChannelId.Distance || id == ChannelId.X || id == ChannelId.Y || id == ChannelId.Z ? Unit.Millimeter : Unit.None;
                frame.channelExts.Add(new BltTofApiFrameExt.Channel(id, unit, X_RES, Y_RES, channels[id]));
            }
            lock (pendingReads_)
            {
                if (pendingReads_.Count > 0)
                {
                    frame.registers = pendingReads_.Where(hasRegister).Select(r => new BltTofRegister(r, readRegister(r))).ToList();
                    pendingReads_.Clear();
                }
            }
            return frame;
        }

        static ChannelId[] channelsOf(FrameMode mode)
        {
            switch (mode)
            {
                case FrameMode.DistAmpFlags: return new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Flags };
                case FrameMode.XYZ: return new[] { ChannelId.X, ChannelId.Y, ChannelId.Z };
                case FrameMode.XYZAmp: return new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude };
                case FrameMode.DistAmpColor: return new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Color };
                case FrameMode.XYZAmpFlags: return new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude, ChannelId.Flags };
                default: return new[] { ChannelId.Distance, ChannelId.Amplitude };
            }
        }
    }
}
