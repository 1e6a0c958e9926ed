/*
 * Defines the contracts shared by the scale code: event delegates, enums for commands, protocols,
 * units and error codes, a dispatch interface that lets COM clients read a reading, the public
 * IScale driver interface and an internal per-protocol interface. A protocol scans the accumulated
 * byte list for a reading's end and converts raw bytes into a ScaleReading. It also supplies its
 * serial settings and command bytes, and reports through events.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TalveTro
{
    /// <summary>
    /// Marked invisible to COM so type library export skips these public delegates; the internal
    /// delegates below are hidden from COM by their access alone.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void NewReadingHandler();
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void StatusUpdateHandler(string Message, string Exception);
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ScaleChangedHandler(ScaleReading sr);
    internal delegate void ProtocolSuspectHandler(object sender, ProtocolSuspectArgs e);
    internal delegate void SaveConfigHandler(object sender, SaveConfigHandlerArgs e);
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void StatusChangedHandler(object sender, ScaleStatusArgs e);
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ReadingChangedHandler(object sender, ReadingChangedArgs e);

    [System.Runtime.InteropServices.Guid("DCB9A231-B73D-464d-A080-3277C2C3C127")]
    public enum ScaleCommands { SetTime, ClearReadings, GetReadings, GetDiagnostics }

    [System.Runtime.InteropServices.Guid("0FD471FA-94D5-451b-A566-0072CA1700D4")]
    public enum ScaleProtocolType
    {
        /// <summary>
        /// Explicit values keep the numbers COM clients see fixed even if members are reordered.
        /// </summary>
        StxProtocol = 0,
        EscProtocol = 1
    }
    /// <summary>
    /// Lb and Kg take the implicit values 0 and 1; NoWeight is -1.
    /// </summary>
    [System.Runtime.InteropServices.Guid("89DC580B-2A32-4263-AE20-A5A275868D0F")]
    public enum WeightUnits { Lb, Kg, NoWeight = -1 }
    [System.Runtime.InteropServices.Guid("043CE031-6794-43B5-87BC-CFF2C0E118C6")]
    public enum ScaleUnits { Imperial, Metric, ScaleSupplied }

    [System.Runtime.InteropServices.Guid("8F21183B-E31A-409D-AA17-D746596D07F8")]
    public enum ScaleErrors : int
    {
        NoError = 0,
        /// <summary>
        /// Each value exceeds int.MaxValue, so unchecked wraps it negative, e.g. 2147745792 becomes
        /// -2147221504; the codes then descend by one per member.
        /// </summary>
        ScaleOffNoReading = unchecked((int)2147745792),
        Overload = unchecked((int)2147745791),
        ZeroCountsTooLow = unchecked((int)2147745790),
        LowBattery = unchecked((int)2147745789),
        MinusWeightUnder0 = unchecked((int)2147745788),
        NoScaleInstalled = unchecked((int)2147745787),
        HeightTooLow = unchecked((int)2147745786)
    }
    [System.Runtime.InteropServices.Guid("AD4408B5-74E5-475D-834F-E41423DDF82C")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMScaleReading
    {
        /// <summary>
        /// Late-bound clients call members by these dispatch ids, so renumbering breaks them.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        string PatientID();
        [System.Runtime.InteropServices.DispId(2)]
        float Weight();
        [System.Runtime.InteropServices.DispId(3)]
        WeightUnits WeightUnit();
        [System.Runtime.InteropServices.DispId(4)]
        float Height();
        [System.Runtime.InteropServices.DispId(5)]
        HeightUnits HeightUnit();
        [System.Runtime.InteropServices.DispId(6)]
        float BMI();
        [System.Runtime.InteropServices.DispId(7)]
        DateTime Recieved();
        [System.Runtime.InteropServices.DispId(8)]
        ScaleErrors Error();
    }

    /// <summary>
    /// Hidden from COM, so only managed callers use drivers through this interface and release them
    /// through IDisposable.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IScale : IDisposable 
    {
        //interface functions
        event ReadingChangedHandler ReadingChanged;
        event StatusChangedHandler StatusChanged;
        ScaleReading CurrentReading();
        Dictionary<string, string> AboutInfo();
        void ClearReadings();
        void SetDateTime(DateTime value);
        XmlNode Serialized();
        ScaleProtocolType ProtocolType();
        void SetPatientData(ScaleReading sr);
    }

    internal interface iScaleProtocol
    {
        int ScanForReadingEnd(List<byte> rawBytesList);
        void NotifyReading(ScaleReading sr);
        ScaleReading BytesToScaleReading(byte[] rawInput);
        ScaleProtocolType ProtocolType();
        int DefaultBaudRate();
        event ReadingChangedHandler ReadingChanged;
        event StatusChangedHandler StatusChanged;
        event ProtocolSuspectHandler SuspectByteStream;
        /// <summary>
        /// Returns the raw bytes for a command rather than sending them, leaving transmission to
        /// the caller.
        /// </summary>
        List<byte> ScaleCommand(ScaleCommands command);
        /// <summary>
        /// Together with DefaultBaudRate these give the serial port settings for the protocol's
        /// wire format.
        /// </summary>
        System.IO.Ports.Parity Parity();
        System.IO.Ports.StopBits StopBits();
    }

}
