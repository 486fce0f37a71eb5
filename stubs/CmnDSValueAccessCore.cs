// Stand-in for CmnDSValueAccessCore, the core assembly of the host test-automation program: not the
// host's code. It holds only the interfaces that the wrapper implements or calls, and the host's own
// small classes that it hands in (BoardId, VariableAddrInfo, BusMonitoringData), for the example and
// the tests.
using System;
using System.Collections.Generic;

namespace CmnDSValueAccessCore
{
    public enum eIVAIType_t
    {
        IVAI_FLOAT32, IVAI_FLOAT32CON, IVAI_FLOAT64, IVAI_FLOAT64CON,
        IVAI_INT8, IVAI_INT8CON, IVAI_INT16, IVAI_INT16CON,
        IVAI_INT32, IVAI_INT32CON, IVAI_INT64, IVAI_INT64CON,
        IVAI_UINT8, IVAI_UINT8CON, IVAI_UINT16, IVAI_UINT16CON,
        IVAI_UINT32, IVAI_UINT32CON, IVAI_UINT64, IVAI_UINT64CON
    }

    public interface IApplicationId
    {
        String BoardOrIP { get; }
    }

    public interface IVariableAddrInfo
    {
        Boolean Valid { get; }
        eIVAIType_t getType();
        UInt64 Address { get; }
        Object Value { get; set; }
    }

    public interface IBusMonitoringData
    {
        void Clear();
        void AddMessage(Double time, UInt64 id, UInt64 service, UInt64 data1, UInt64 data2);
    }

    public interface IRTSystemAccess
    {
        String getSystemName();
        void reset();
        void flushToStart();
        int initForDsFlxApi(String sVendorName, String sInterfaceName, String serial, UInt32 controllerIndex);
        int initForDsLinApi(String sVendorName, String sInterfaceName, UInt32 serial,
                            UInt32 controllerIndex, UInt32 ulBaudrate, Int32 linProtocolMajorVers, Int32 linProtocolMinorVers);
        int initForDsCanApi(String sVendorName, String sInterfaceName, UInt32 serial, byte ucBtr0, byte ucBtr1, UInt32 controllerIndex);
        int initForPHSBusMPPlatformWithDsDAQ(List<String> names, Boolean netConnection);
        int initForPHSBusPlatformWithDsDAQ(String sNameOrIP, Boolean netConnection);
        int initForScalexio(String sDeviceName, String sApplicationImageFilePath);
        int initForScalexioMC(String sDeviceName, String sApplicationUUID);
        int initForScalexioMCMultiApp(String ipAddr, List<String> applicationUUIDs);
        int prepareCANorLINBusCapture(String sBoardName, Int32 lServiceId, IBusMonitoringData[] hMonitoringData,
                                      IVariableAddrInfo[] sIDAddrInfo, IVariableAddrInfo[] sSERVICEAddrInfo,
                                      IVariableAddrInfo[] sDATA1AddrInfo, IVariableAddrInfo[] sDATA2AddrInfo);
        int startCANorLINBusCapture(String sBoardName, Int32 lServiceId, IBusMonitoringData[] hMonitoringData);
        int stopCANorLINCapture(String sBoardName, Int32 lServiceId);
        int getCANorLINCapture(String sBoardName, Int32 lServiceId, IBusMonitoringData[] hMonitoringData);
        int isActiveCANorLINCapture(String sBoardName, Int32 lServiceId);
        int isPreparedCANorLINCapture(String sBoardName, Int32 lServiceId);
        Boolean readWriteIsEmulated();
        int readByAddr(ref IVariableAddrInfo vAddrInfo);
        int writeByAddr(IVariableAddrInfo vAddrInfo);
    }

    public interface IDTACaptureManaged
    {
        IApplicationId ApplicationId { get; }
        Boolean IsActive();
        Boolean IsPrepared();
        Boolean Prepare(IVariableAddrInfo[] vAddrInfos);
        Boolean Start();
        Boolean Stop();
        List<IDTACaptureResultManaged> GetResult();
    }

    public interface IDTACaptureResultManaged
    {
        IApplicationId ApplicationId { get; }
        IVariableAddrInfo VariableAddrInfo { get; }
        UInt32 NumSteps { get; }
        UInt64 HWTimePtr { get; }
        UInt64 AppTimePtr { get; }
        UInt64 ValuePtr { get; }
        void Clear();
        void SetData(UInt32 NumSteps, UInt64 HWTimePtr, UInt64 AppTimePtr, UInt64 ValuePtr);
    }

    public interface IDTAApplicationManaged
    {
        IDTACaptureManaged CreateCapture(IApplicationId id);
        void Reset();
        Boolean ReadByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo);
        Boolean WriteByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo);
    }

    public static class DiagnosticOutput
    {
        public static void DiagnosticMessage(String text)
        {
            Console.Error.WriteLine(text);
        }
    }

    public class CPrecisionTimer
    {
    }

    // The host's own classes
    // ----------------------
    public class BoardId : IApplicationId
    {
        public BoardId(String boardOrIP)
        {
            BoardOrIP = boardOrIP;
        }
        public String BoardOrIP { get; }
    }

    /// <summary>
    /// A variable the host resolved to an address; not Valid when the host could not resolve it.
    /// </summary>
    public class VariableAddrInfo : IVariableAddrInfo
    {
        private eIVAIType_t m_type;

        public VariableAddrInfo(eIVAIType_t type, UInt64 address, Boolean valid = true)
        {
            m_type = type;
            Address = address;
            Valid = valid;
        }
        public Boolean Valid { get; }
        public eIVAIType_t getType()
        {
            return m_type;
        }
        public UInt64 Address { get; }
        public Object Value { get; set; }
    }

    public class BusMonitoringData : IBusMonitoringData
    {
        public List<(Double Time, UInt64 Id, UInt64 Service, UInt64 Data1, UInt64 Data2)> Messages = new();

        public void Clear()
        {
            Messages.Clear();
        }
        public void AddMessage(Double time, UInt64 id, UInt64 service, UInt64 data1, UInt64 data2)
        {
            Messages.Add((time, id, service, data1, data2));
        }
    }
}
