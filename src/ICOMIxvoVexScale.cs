/*
 * Declares the COM dispatch contracts for a scale component: a command interface that clients
 * call, an event interface whose methods are raised back to them, a height-unit enum, and a
 * delegate kept out of COM for configuration notices.
 */
using System;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// ComVisible(false) keeps this delegate out of the COM type library, so it is usable only from
    /// .NET code.
    /// </summary>
    [ComVisible(false)]
    public delegate void ConfigurationChangedHandler(bool configUpdated);

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("749E31E8-F2DB-425C-B5F6-9A4BB2914084")]
    public interface ICOMIxvoVexScale
    {
        /// <summary>
        /// Late-bound IDispatch callers bind by these DispIds, so changing a number breaks existing
        /// clients.
        /// </summary>
        [DispId(1)]
        ScaleReading CurrentReading();

        [DispId(2)]
        ScaleReading[] AllReadings();

        [DispId(3)]
        void ClearReadings();

        [DispId(4)]
        void Configure();

        [DispId(5)]
        string About();

        [DispId(6)]
        void SetPatientData(ScaleReading sr);

        [DispId(7)]
        void Dispose();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("9E4B4571-15CD-42B1-9F16-A294D3DB1891")]
    public interface ICOMIxvoVexScaleEvt
    {
        [DispId(0x60020000)]
        void ScaleChanged(ScaleReading sr);

        [DispId(0x60020001)]
        void StatusUpdate(string Message, string Exception);

        [DispId(0x60020002)]
        void ConfigurationComplete(bool configUpdated);

        [DispId(0x60020003)]
        void NewReading();
    }

    [Guid("599F00B5-9F9F-40EE-B9CB-CCE16CF9803F")]
    public enum HeightUnits
    {
        In,
        Cm,
        /// <summary>
        /// NoHeight is set to -1 so it stays apart from the implicit values In = 0 and Cm = 1.
        /// </summary>
        NoHeight = -1
    }
}
