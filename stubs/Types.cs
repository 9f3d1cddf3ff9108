// Stands in for the camera controller API (Blt_Tof_Api_Ext): the small types that its callers use.
namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// Implemented by a window that shows the frames of a camera.
    /// </summary>
    public interface WindowInterface
    {
    }

    /// <summary>
    /// Layout of the window: the full one, or the reduced one used in manufacturing.
    /// </summary>
    public enum ProgramMode
    {
        ModeNormal,
        ModeManufacturing
    }

    /// <summary>
    /// What a window needs to start: the program mode, the connected API and the placement
    /// (windowState 0 = saved, 1 = maximised, 2 = half by Y, 3 = half by X, 4 = quarter by X and Y,
    /// 5 = at windowPosX, windowPosY).
    /// </summary>
    public class WindowConfig
    {
        public ProgramMode programMode = ProgramMode.ModeNormal;
        public BltTofApiExt bltTofApiExt;
        public int windowState;
        public int windowPosX;
        public int windowPosY;
    }

    /// <summary>
    /// Events that the API reports through infoEvent.
    /// </summary>
    public enum EventId
    {
        ControlInterfacErrorDetected
    }

    /// <summary>
    /// Channels that the camera sends. Auto streams the mode configured in the FRAME_MODE register.
    /// </summary>
    public enum FrameMode
    {
        Auto,
        DistAmp,
        DistAmpFlags,
        XYZ,
        XYZAmp,
        DistAmpColor,
        XYZAmpFlags
    }

    /// <summary>
    /// Result of a command sent to the camera.
    /// </summary>
    public enum Status
    {
        STATUS_OK,
        NOT_CONNECTED,
        INVALID_VALUE,
        UNKNOWN_REGISTER
    }

    public enum ChannelId
    {
        Distance,
        Amplitude,
        X,
        Y,
        Z,
        Flags,
        Color
    }

    public enum Unit
    {
        None,
        Millimeter
    }

    /// <summary>
    /// Colour map of an image: grey levels, or blue (low) to red (high).
    /// </summary>
    public enum ColorMapping
    {
        Gray,
        Rainbow
    }
}
