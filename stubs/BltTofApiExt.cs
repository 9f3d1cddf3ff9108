// Stands in for the camera controller API (Blt_Tof_Api_Ext): commands, frames and statistics,
// here driven by the in-process SimulatedCamera rather than a device on the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// The camera controller: sends commands to a connected camera and hands on its frames.
    /// </summary>
    public class BltTofApiExt
    {
        public delegate void FrameArrivedHandler(BltTofApiFrameExt frame);
        public delegate void InfoEventHandler(EventId eventId, string msg);
        public delegate void ConnectionModeChangedEventHandler();

        public enum DeviceType
        {
            SimulatedCamera = 0x5a
        }

        /// <summary>
        /// Identity of the camera. Addresses and ports that the camera does not have are null or 0.
        /// </summary>
        public struct DeviceInfo
        {
            public DeviceType deviceType;
            public string productOrderNumber;
            public uint serialNumber;
            public int firmwareVersionMajor;
            public int firmwareVersionMinor;
            public int firmwareVersionNonFunc;
            public IPAddress deviceIpAddr;
            public IPAddress subnetMask;
            public int tcpControlPort;
            public int tcpDataPort;
            public IPAddress udpDataIpAddr;
            public int udpDataPort;
            public IPAddress udpControlIpAddr;
            public int udpControlPort;
        }

        /// <summary>
        /// Frames kept for getFrameFromHistory and getStatistics.
        /// </summary>
        const int HISTORY_LENGTH = 100;
        /// <summary>
        /// Frames over which the frame rates are averaged.
        /// </summary>
        const int RATE_WINDOW = 10;

        public event FrameArrivedHandler frameArrived;
        public event InfoEventHandler infoEvent;
        public event ConnectionModeChangedEventHandler connectionModeChangedEvent;

        SimulatedCamera camera_;
        LinkedList<BltTofApiFrameExt> history_ = new LinkedList<BltTofApiFrameExt>();
        Queue<long> producedTimes_ = new Queue<long>();
        Queue<long> receivedTimes_ = new Queue<long>();

        public bool isConnected
        {
            get { return camera_ != null; }
        }

        /// <summary>
        /// Connects to a camera and starts its frames.
        /// </summary>
        public Status connect(SimulatedCamera camera)
        {
            camera_ = camera;
            camera.frameProduced = onFrame;
            camera.start();
            connectionModeChangedEvent?.Invoke();
            return Status.STATUS_OK;
        }

        public void disconnect()
        {
            if (camera_ != null)
            {
                camera_.stop();
                camera_ = null;
                connectionModeChangedEvent?.Invoke();
            }
        }

        void onFrame(BltTofApiFrameExt frame)
        {
            lock (history_)
            {
                history_.AddFirst(frame);
                if (history_.Count > HISTORY_LENGTH)
                {
                    history_.RemoveLast();
                }
                addTime(producedTimes_, frame.timestamp * 10);
                addTime(receivedTimes_, DateTime.Now.Ticks);
            }
            frameArrived?.Invoke(frame);
        }

        static void addTime(Queue<long> times, long ticks)
        {
            times.Enqueue(ticks);
            if (times.Count > RATE_WINDOW)
            {
                times.Dequeue();
            }
        }

        /// <summary>
        /// Frames a second over the window of times, in 100 ns ticks; 0 with fewer than two.
        /// </summary>
        double rate(Queue<long> times)
        {
            lock (history_)
            {
                if (times.Count < 2 || times.Last() == times.First())
                {
                    return 0;
                }
                return (times.Count - 1) * 1.0E7 / (times.Last() - times.First());
            }
        }

        /// <summary>
        /// Frame rate of the camera, from the timestamps of its frames.
        /// </summary>
        public double producedFrameRate
        {
            get { return rate(producedTimes_); }
        }

        /// <summary>
        /// Frame rate at which frames arrive here.
        /// </summary>
        public double receivedFrameRate
        {
            get { return rate(receivedTimes_); }
        }

        /// <summary>
        /// The frame that arrived index frames before the newest (0 = newest), null if there is none.
        /// </summary>
        public BltTofApiFrameExt getFrameFromHistory(int index)
        {
            lock (history_)
            {
                return history_.Skip(index).FirstOrDefault();
            }
        }

        /// <summary>
        /// Per-pixel average and standard deviation over the last n frames that have the newest
        /// frame's channels: a frame whose channels come in pairs (average, then deviation) for each
        /// channel. Null if there is no frame.
        /// </summary>
        public BltTofApiFrameExt getStatistics(int n)
        {
            List<BltTofApiFrameExt> frames;
            lock (history_)
            {
                frames = history_.Take(n).ToList();
            }
            if (frames.Count == 0)
            {
                return null;
            }
            List<BltTofApiFrameExt.Channel> layout = frames[0].channelExts;
            frames = frames.TakeWhile(f => f.channelExts.Select(c => c.id).SequenceEqual(layout.Select(c => c.id))).ToList();
            var result = new BltTofApiFrameExt();
            result.frameCounter = frames[0].frameCounter;
            for (int c = 0; c < layout.Count; ++c)
            {
                var average = new List<float>(layout[c].data.Count);
                var deviation = new List<float>(layout[c].data.Count);
                for (int i = 0; i < layout[c].data.Count; ++i)
                {
                    double sum = 0, sumSquares = 0;
                    foreach (var frame in frames)
                    {
                        double value = frame.channelExts[c].data[i];
                        sum += value;
                        sumSquares += value * value;
                    }
                    double mean = sum / frames.Count;
                    average.Add((float)mean);
                    deviation.Add((float)Math.Sqrt(Math.Max(0, sumSquares / frames.Count - mean * mean)));
                }
                result.channelExts.Add(new BltTofApiFrameExt.Channel(layout[c].id, layout[c].unit, layout[c].xRes, layout[c].yRes, average));
                result.channelExts.Add(new BltTofApiFrameExt.Channel(layout[c].id, layout[c].unit, layout[c].xRes, layout[c].yRes, deviation));
            }
            return result;
        }

        public static string unitToString(Unit unit)
        {
            return unit == Unit.Millimeter ? " mm" : "";
        }

        /// <summary>
        /// Distances and coordinates are coloured, the other channels grey.
        /// </summary>
        public ColorMapping getDefaultColorMapping(ChannelId channelId)
        {
            return isDistance(channelId) ? ColorMapping.Rainbow : ColorMapping.Gray;
        }

        /// <summary>
        /// Values left out of min/max: the invalid pixels (0) of distances and coordinates.
        /// </summary>
        public List<float> getDefaultCutOutValues(ChannelId channelId)
        {
            return isDistance(channelId) ? new List<float> { 0 } : new List<float>();
        }

        static bool isDistance(ChannelId channelId)
        {
            return channelId == ChannelId.Distance || channelId == ChannelId.X || channelId == ChannelId.Y || channelId == ChannelId.Z;
        }

        /// <summary>
        /// Reports a failed command: infoEvent with ControlInterfacErrorDetected.
        /// </summary>
        Status fail(Status status, string what)
        {
            infoEvent?.Invoke(EventId.ControlInterfacErrorDetected, what + ": " + status);
            return status;
        }

        /// <summary>
        /// Reports a register that cannot be reached: no camera, or none with that register.
        /// </summary>
        Status failRegister(string what)
        {
            return fail(camera_ == null ? Status.NOT_CONNECTED : Status.UNKNOWN_REGISTER, what);
        }

        BltTofRegister.RegisterName? nameOf(int address)
        {
            if (camera_ == null)
            {
                return null;
            }
            foreach (var name in camera_.registerNames)
            {
                if (BltTofRegister.layouts[name].address == address)
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// Addresses of the camera's registers.
        /// </summary>
        public List<int> getRegisterList()
        {
            return camera_ == null ? new List<int>() : camera_.registerNames.Select(n => BltTofRegister.layouts[n].address).OrderBy(a => a).ToList();
        }

        /// <summary>
        /// Names of the camera's registers.
        /// </summary>
        public List<BltTofRegister.RegisterName> getAllRegisterAddresses()
        {
            return camera_ == null ? new List<BltTofRegister.RegisterName>() : camera_.registerNames.OrderBy(n => n).ToList();
        }

        public string registerAddressToString(int address)
        {
            return BltTofRegister.addressToString(address);
        }

        /// <summary>
        /// Address of a register given by name, decimal or 0x hex; -1 if the camera has no such register.
        /// </summary>
        public int stringToRegisterAddress(string text)
        {
            text = (text ?? "").Trim();
            string name = Enum.GetNames(typeof(BltTofRegister.RegisterName)).FirstOrDefault(n => n.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (name != null)
            {
                return registerNameToRegisterAddress((BltTofRegister.RegisterName)Enum.Parse(typeof(BltTofRegister.RegisterName), name));
            }
            int address;
            bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            if (!int.TryParse(hex ? text.Substring(2) : text, hex ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.None, null, out address))
            {
                return -1;
            }
            return nameOf(address) != null ? address : -1;
        }

        public int registerNameToRegisterAddress(BltTofRegister.RegisterName name)
        {
            return camera_ != null && camera_.hasRegister(name) ? BltTofRegister.layouts[name].address : -1;
        }

        /// <summary>
        /// The register at an address with the default value, for its name and description; null if absent.
        /// </summary>
        public BltTofRegister registerAddressToBltTofRegister(int address)
        {
            var name = nameOf(address);
            return name == null ? null : new BltTofRegister(name.Value, BltTofRegister.layouts[name.Value].defaultValue);
        }

        /// <summary>
        /// Asks for a register: its value arrives in a later frame's registers.
        /// </summary>
        public Status readRegister(int address)
        {
            var name = nameOf(address);
            if (name == null)
            {
                return failRegister("read " + registerAddressToString(address));
            }
            camera_.requestRead(name.Value);
            return Status.STATUS_OK;
        }

        public Status readRegister(BltTofRegister.RegisterName name)
        {
            return readRegister(registerNameToRegisterAddress(name));
        }

        /// <summary>
        /// Reads a register at once. The in-process camera answers within any timeout.
        /// </summary>
        public Status readRegister(BltTofRegister.RegisterName name, out BltTofRegister register, double timeoutSeconds)
        {
            register = null;
            if (registerNameToRegisterAddress(name) < 0)
            {
                return failRegister("read " + name);
            }
            register = new BltTofRegister(name, camera_.readRegister(name));
            return Status.STATUS_OK;
        }

        /// <summary>
        /// Writes a register from text: one value a field, split by spaces, 0x for hex.
        /// Throws FormatException or OverflowException on bad text.
        /// </summary>
        public Status writeRegister(int address, string text)
        {
            var name = nameOf(address);
            if (name == null)
            {
                return failRegister("write " + registerAddressToString(address));
            }
            var register = new BltTofRegister(name.Value, 0);
            register.parse(text);
            return writeRegister(register);
        }

        public Status writeRegister(BltTofRegister register)
        {
            if (registerNameToRegisterAddress(register.name) < 0)
            {
                return failRegister("write " + register.getRegisterName());
            }
            if (!camera_.writeRegister(register.name, register.rawValue))
            {
                return fail(Status.INVALID_VALUE, "write " + register.getRegisterName() + " = " + register);
            }
            return Status.STATUS_OK;
        }

        /// <summary>
        /// Reads field 0 of a register.
        /// </summary>
        Status readField(BltTofRegister.RegisterName name, out long value)
        {
            BltTofRegister register;
            Status status = readRegister(name, out register, 1);
            value = status == Status.STATUS_OK ? register[0] : 0;
            return status;
        }

        /// <summary>
        /// Writes field 0 of a register; a value that does not fit is refused.
        /// </summary>
        Status writeField(BltTofRegister.RegisterName name, long value)
        {
            var register = new BltTofRegister(name, 0);
            try
            {
                register[0] = value;
            }
            catch (OverflowException)
            {
                return fail(Status.INVALID_VALUE, "write " + name + " = " + value);
            }
            return writeRegister(register);
        }

        /// <summary>
        /// Integration time in µs.
        /// </summary>
        public Status getIntegrationTime(ref uint integrationTime)
        {
            long value;
            Status status = readField(BltTofRegister.RegisterName.INTEGRATION_TIME, out value);
            integrationTime = (uint)value;
            return status;
        }

        public Status setIntegrationTime(uint integrationTime)
        {
            return writeField(BltTofRegister.RegisterName.INTEGRATION_TIME, integrationTime);
        }

        /// <summary>
        /// Frame rate in Hz.
        /// </summary>
        public Status getFrameRate(ref float frameRate)
        {
            long value;
            Status status = readField(BltTofRegister.RegisterName.FRAME_RATE, out value);
            frameRate = value / 100f;
            return status;
        }

        public Status setFrameRate(float frameRate)
        {
            return writeField(BltTofRegister.RegisterName.FRAME_RATE, (long)Math.Round(frameRate * 100.0));
        }

        /// <summary>
        /// Offset added to every distance, in mm.
        /// </summary>
        public Status getGlobalOffset(ref float offset)
        {
            long value;
            Status status = readField(BltTofRegister.RegisterName.GLOBAL_OFFSET, out value);
            offset = value / 10f;
            return status;
        }

        public Status setGlobalOffset(float offset)
        {
            return writeField(BltTofRegister.RegisterName.GLOBAL_OFFSET, (long)Math.Round(offset * 10.0));
        }

        /// <summary>
        /// Sends a command to the connected camera.
        /// </summary>
        Status send(string what, Action<SimulatedCamera> command)
        {
            if (camera_ == null)
            {
                return fail(Status.NOT_CONNECTED, what);
            }
            command(camera_);
            return Status.STATUS_OK;
        }

        public Status setFrameMode(FrameMode frameMode)
        {
            return send("set frame mode", camera => camera.setFrameMode(frameMode));
        }

        /// <summary>
        /// Restarts the camera, which reloads its registers from NVM.
        /// </summary>
        public Status sendReset()
        {
            return send("reset", camera => camera.reset());
        }

        public Status writeRegMapToNvm()
        {
            return send("save register map", camera => camera.saveToNvm());
        }

        public Status restoreDefaultRegMap()
        {
            return send("restore default register map", camera => camera.restoreDefaults());
        }

        /// <summary>
        /// Identity of the simulated camera, which lives in this process on the loopback host.
        /// </summary>
        public Status getDeviceInfo(out DeviceInfo deviceInfo)
        {
            deviceInfo = new DeviceInfo();
            if (camera_ == null)
            {
                return fail(Status.NOT_CONNECTED, "get device info");
            }
            deviceInfo.deviceType = DeviceType.SimulatedCamera;
            deviceInfo.productOrderNumber = "SIM-" + SimulatedCamera.X_RES + "x" + SimulatedCamera.Y_RES;
            deviceInfo.serialNumber = 1;
            deviceInfo.firmwareVersionMajor = 1;
            deviceInfo.deviceIpAddr = IPAddress.Loopback;
            deviceInfo.subnetMask = IPAddress.Parse("255.0.0.0");
            return Status.STATUS_OK;
        }
    }
}
