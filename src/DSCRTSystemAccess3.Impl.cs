/*
 * Gives the host's RT system access on one board. A set m_lazyInitRequest makes LazyInitCheck
 * connect the native application to the board of m_id, after which the typed read and write
 * methods copy values by address. Every failure goes through hasError, which reports it and
 * returns 1 so callers return 0. The byte copy itself is done by the static helpers of
 * DSCDTAApplicationManaged, using this object's board name. Bus captures are DSCCapture3 objects
 * kept in m_CaptureDict, and cleanup stops them all before releasing the application.
 */
using System;
using System.Collections.Generic;
using CmnDSValueAccessCore;

namespace CmnDSValueAccessDTAWrapper
{
    // C3 wrapper entities: the members behind DSCRTSystemAccess3.cs
    //
    public partial class DSCRTSystemAccess3
    {
        // Internals
        private unsafe void create()
        {
            m_pDTAAppl = null;
            m_pDTAApplCfg = null;
            // The dictionary is empty at start, and cleanup stops and removes whatever it holds.
            m_CaptureDict = new Dictionary<int, DSCCapture3>();
            m_iState = s_icInitState;
            m_lazyInitRequest = false;
        }

        /// <summary>
        /// Stops and deletes every capture and releases the shared native objects; reads fail
        /// afterwards until init() is called again.
        /// </summary>
        private unsafe void cleanup()
        {
            foreach (DSCCapture3 cap in m_CaptureDict.Values)
            {
                // Stopping runs while the application pointer is still set, since
                // stopCANorLINCapture deletes each capture through the pointer it is given;
                // Release and clearing come after.
                cap.stopCANorLINCapture(GetDTAApp());
            }
            m_CaptureDict.Clear();
            DsCDTAApplication.Release();
            m_pDTAAppl = null;
            m_pDTAApplCfg = null;
            m_iState = s_icInitState;
        }

        /// <summary>
        /// Runs the initialisation that init() asked for, once per request: connects the shared
        /// application to the board of m_id.
        /// </summary>
        private unsafe void LazyInitCheck()
        {
            if (!m_lazyInitRequest)
            {
                return;
            }
            // The request is cleared before connecting, so later calls do not retry a failed
            // Connect until the request is set again.
            m_lazyInitRequest = false;

            DsCDTAApplConfiguration* pDTAApplCfg = DsCDTAApplication.Configuration();
            DsCDTAApplication* pDTAAppl = DsCDTAApplication.Instance();
            fixed (char* pBoard = m_id.BoardOrIP)
            {
                // With assertion 0, a failed Connect only reports and returns. The pointers and
                // state keep their earlier values, so with none set the reads keep failing.
                if (hasError(0 == pDTAAppl->Connect(pBoard), 0, "LazyInitCheck::Connect to board '" + m_id.BoardOrIP + "' failed.") != 0)
                {
                    return;
                }
            }
            // Pointers and the ready state are set only after Connect succeeds.
            m_pDTAApplCfg = pDTAApplCfg;
            m_pDTAAppl = pDTAAppl;
            m_iState = s_icDTATrcInitState;
        }

        /// <summary>
        /// Returns 0 when error is false; else reports text and returns 1. A non-zero assertion
        /// also throws, once per object.
        /// </summary>
        private int hasError(Boolean error, int assertion, String text)
        {
            if (!error)
            {
                return 0;
            }

            String msg = "[RTS3] Error: " + text;
            diagnosticOutput(msg);
            // m_assertionRaised makes only the first asserted error per object throw, and later
            // ones report and return 1. Every call in this file passes assertion 0, so none of
            // them throws.
            if ((0 != assertion) && !m_assertionRaised)
            {
                m_assertionRaised = true;
                throw new InvalidOperationException(msg);
            }
            return 1;
        }

        // Typed access by address
        private unsafe int readTypedByAddr<T>(IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // Sanity!
            if (hasError((null == m_pDTAAppl) || (s_icInitState == m_iState), 0, "readByAddr::Null pointer/init state") != 0)
            {
                return 0;
            }
            // A failing check yields 0, while success yields 1 with the value in vAddrInfo.Value.
            // For example, for a FLOAT64 variable at 0x1000 holding 42.5, readFLOAT64ByAddr reads
            // 8 bytes and Value becomes the boxed Double 42.5.
            if (hasError(!DSCDTAApplicationManaged.readValueByAddr<T>(GetDTAApp(), m_id.BoardOrIP, vAddrInfo), 0, "readByAddr::Read refused by the board.") != 0)
            {
                return 0;
            }
            return 1;
        }
        private unsafe int writeTypedByAddr<T>(IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // Sanity!
            if (hasError((null == m_pDTAAppl) || (s_icInitState == m_iState), 0, "writeByAddr::Null pointer/init state") != 0)
            {
                return 0;
            }
            // The write uses the same conversion as DSCDTAApplicationManaged, so a Value that
            // cannot convert to T throws here instead of reporting.
            if (hasError(!DSCDTAApplicationManaged.writeValueByAddr<T>(GetDTAApp(), m_id.BoardOrIP, vAddrInfo), 0, "writeByAddr::Write refused by the board.") != 0)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// The ref parameter is never reassigned; the value read reaches the caller through the
        /// same object's Value.
        /// </summary>
        private int readFLOAT32ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Single>(vAddrInfo);
        }
        private int writeFLOAT32ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Single>(vAddrInfo);
        }
        private int readFLOAT64ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Double>(vAddrInfo);
        }
        private int writeFLOAT64ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Double>(vAddrInfo);
        }
        private int readINT8ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<SByte>(vAddrInfo);
        }
        private int writeINT8ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<SByte>(vAddrInfo);
        }
        private int readINT16ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Int16>(vAddrInfo);
        }
        private int writeINT16ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Int16>(vAddrInfo);
        }
        private int readINT32ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Int32>(vAddrInfo);
        }
        private int writeINT32ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Int32>(vAddrInfo);
        }
        private int readINT64ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Int64>(vAddrInfo);
        }
        private int writeINT64ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Int64>(vAddrInfo);
        }
        private int readUINT8ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<Byte>(vAddrInfo);
        }
        private int writeUINT8ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<Byte>(vAddrInfo);
        }
        private int readUINT16ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<UInt16>(vAddrInfo);
        }
        private int writeUINT16ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<UInt16>(vAddrInfo);
        }
        private int readUINT32ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<UInt32>(vAddrInfo);
        }
        private int writeUINT32ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<UInt32>(vAddrInfo);
        }
        private int readUINT64ByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            return readTypedByAddr<UInt64>(vAddrInfo);
        }
        private int writeUINT64ByAddr(IVariableAddrInfo vAddrInfo)
        {
            return writeTypedByAddr<UInt64>(vAddrInfo);
        }
    }
}
