/*
 * Implements the real-time system access interface over one native application and keeps one
 * DSCCapture3 per service id in a dictionary. init only stores the application id and sets a
 * lazy-init request; prepareCANorLINBusCapture, readByAddr and writeByAddr call LazyInitCheck,
 * while start, stop and get do not. Only prepare adds a service id to the dictionary, so a capture
 * must be prepared before it can be started, stopped or fetched. A negative service id in stop or
 * isActive applies to every stored capture, and the platform-specific init methods return 0
 * without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CmnDSValueAccessCore;

namespace CmnDSValueAccessDTAWrapper
{
    // C3 wrapper entities
    //
    public partial class DSCRTSystemAccess3 : IRTSystemAccess
    {
        // static
        static private int s_icInitState = 0;
        /// <summary>
        /// Capture methods refuse to run while m_iState equals s_icInitState (0).
        /// </summary>
        static private int s_icDTATrcInitState = 2;

        // Data members
        private double m_dMitPeriod;
        private double m_dMatPeriod;

        unsafe void* m_pDTAAppl; // being v15.1.0 this is a unique instance for all 3 clients!
        unsafe void* m_pDTAApplCfg; // being v15.1.0 this is a unique instance for all 3 clients!

        /// <summary>
        /// Keyed by service id; entries are added only in prepareCANorLINBusCapture, and each
        /// capture object is reused for later calls with the same id.
        /// </summary>
        private Dictionary<int, DSCCapture3> m_CaptureDict;

        private int m_iState;
        private Boolean m_assertionRaised = false;  // avoid iterative assertions/exceptions

        private IApplicationId m_id;
        private CPrecisionTimer m_PerfTimer;

        /// <summary>
        /// Set by init; prepare, read and write pass through LazyInitCheck before touching the
        /// native application.
        /// </summary>
        private bool m_lazyInitRequest;

        // Ctors/Dtors
        public DSCRTSystemAccess3()
        {
            create();
        }

        public virtual String getSystemName()
        {
            // Needs init to have stored an application id first, because m_id is only assigned
            // there.
            return m_id.BoardOrIP;
        }

        /// <summary>
        /// Releases resources through cleanup() without recreating them; recycle() also calls
        /// create().
        /// </summary>
        public virtual void reset()
        {
            cleanup();
        }
        public virtual void flushToStart()
        {
            // Not required for this interface
        }

        /// <summary>
        /// In this class 0 means failure, so every unsupported platform init reports that it did
        /// nothing.
        /// </summary>
        public virtual int initForDsFlxApi(String sVendorName, String sInterfaceName, String serial, UInt32 controllerIndex)
        {
            // FlexRay is not yet supported by this wrapper
            return 0;
        }
        public virtual int initForDsLinApi(String sVendorName, String sInterfaceName, UInt32 serial,
                                           UInt32 controllerIndex, UInt32 ulBaudrate, Int32 linProtocolMajorVers, Int32 linProtocolMinorVers)
        {
            // LIN and CAN capture are not yet supported by this wrapper
            return 0;
        }
        public virtual int initForDsCanApi(String sVendorName, String sInterfaceName, UInt32 serial, byte ucBtr0, byte ucBtr1, UInt32 controllerIndex)
        {
            // LIN and CAN capture are not yet supported by this wrapper
            return 0;
        }

        public virtual int initForPHSBusMPPlatformWithDsDAQ(List<String> names, [MarshalAs(UnmanagedType.U1)] Boolean netConnection)
        {
            // Not supported by this wrapper
            return 0;
        }
        public virtual int initForPHSBusPlatformWithDsDAQ(String sNameOrIP, [MarshalAs(UnmanagedType.U1)] Boolean netConnection)
        {
            // Not supported by this wrapper
            return 0;
        }

        public virtual int initForScalexio(String sDeviceName, String sApplicationImageFilePath)
        {
            // MicroBox, Autobox not supported by this wrapper
            return 0;
        }
        public virtual int initForScalexioMC(String sDeviceName, String sApplicationUUID)
        {
            // MicroBox, Autobox not supported by this wrapper
            return 0;
        }
        public virtual int initForScalexioMCMultiApp(String ipAddr, List<String> applicationUUIDs)
        {
            // MicroBox, Autobox not supported by this wrapper
            return 0;
        }
        /// <summary>
        /// Does no native work: it records the id and defers setup to the first LazyInitCheck, so
        /// it returns 1 even if that later setup fails.
        /// </summary>
        public int init(IApplicationId id)
        {
            m_lazyInitRequest = true;

            m_id = id;
            return 1;
        }

        unsafe public virtual int prepareCANorLINBusCapture(String sBoardName,
                                                            Int32 lServiceId,
                                                            IBusMonitoringData[] hMonitoringData,
                                                            IVariableAddrInfo[] sIDAddrInfo,
                                                            IVariableAddrInfo[] sSERVICEAddrInfo,
                                                            IVariableAddrInfo[] sDATA1AddrInfo,
                                                            IVariableAddrInfo[] sDATA2AddrInfo)
        {
            // Runs before the sanity check so the deferred setup from init can provide the native
            // application on the first prepare.
            LazyInitCheck();

            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                // Reached when there is no native application or the state is still the initial
                // one; the call is logged and rejected with 0.
                String text = "prepareCANorLINBusCapture::Null pointer/init state";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Find or create capture-instance
            if (!m_CaptureDict.ContainsKey(lServiceId))
            {
                // create a new capture object for this service id
                DSCCapture3 cap = new DSCCapture3();
                // The first prepare for a service id creates and stores its capture. Later
                // prepares for the same id reuse it, so the per-id capture state is kept.
                m_CaptureDict.Add(lServiceId, cap);
            }

            // get pointer to managed application
            DsCDTAApplication* pDTAAppl = (DsCDTAApplication*)m_pDTAAppl;

            // The stored application id and native application are passed in here because
            // DSCCapture3 does not keep a link back to this class.
            return m_CaptureDict[lServiceId].prepareCANorLINBusCapture(m_id,
                pDTAAppl, lServiceId, hMonitoringData,
                sIDAddrInfo, sSERVICEAddrInfo, sDATA1AddrInfo, sDATA2AddrInfo);
        }

        /// <summary>
        /// No LazyInitCheck here: the sanity check only passes if an earlier call has already
        /// brought the native application up.
        /// </summary>
        unsafe public virtual int startCANorLINBusCapture(String sBoardName,
                                                          Int32 lServiceId,
                                                          IBusMonitoringData[] hMonitoringData)
        {
            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                String text = "startCapture::Null pointer";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Find capture-instance
            if (hasError(!(m_CaptureDict.ContainsKey(lServiceId)), 0, "startCANorLINBusCapture::Capture ServiceId not found.") != 0)
            {
                return 0;
            }

            // Passes on the capture's own result.
            return m_CaptureDict[lServiceId].startCANorLINBusCapture(hMonitoringData);
        }

        /// <summary>
        /// Like start, this relies on earlier setup and does not call LazyInitCheck.
        /// </summary>
        unsafe public virtual int stopCANorLINCapture(String sBoardName, Int32 lServiceId)
        {
            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                String text = "stopCANorLINCapture::Null pointer/init state";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Decide whether to stop a single service id or all of them [lServiceId < 0)
            if (lServiceId < 0)
            {
                // Stop all capture services (purge C3's internal state!) [lServiceId == -1)
                int anyError = 1;
                // anyError starts at 1 and drops to 0 if any capture returns less than 1, but
                // every capture is still asked to stop. Captures returning 1, 0 and 1 give 0, and
                // an empty dictionary gives 1.
                foreach (DSCCapture3 cap in m_CaptureDict.Values)
                {
                    // get pointer to managed application
                    DsCDTAApplication* pDTAAppl = (DsCDTAApplication*)m_pDTAAppl;
                    // The same application pointer is cast on each pass and handed to every
                    // capture.
                    if (cap.stopCANorLINCapture(pDTAAppl) < 1)
                    {
                        anyError = 0;
                    }
                }
                return anyError;
            }
            else
            {
                // Find capture-instance
                if (hasError(!(m_CaptureDict.ContainsKey(lServiceId)), 0, "stopCANorLINCapture::Capture ServiceId not found.") != 0)
                {
                    return 0;
                }

                // get pointer to managed application
                DsCDTAApplication* pDTAAppl = (DsCDTAApplication*)m_pDTAAppl;

                // A non-negative id stops only that capture; the other captures keep their state.
                return m_CaptureDict[lServiceId].stopCANorLINCapture(pDTAAppl);
            }
        }

        unsafe public virtual int getCANorLINCapture(String sBoardName,
                                                     Int32 lServiceId,
                                                     IBusMonitoringData[] hMonitoringData)
        {
            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                String text = "getCapture:: Null pointer";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Find capture-instance
            if (hasError(!(m_CaptureDict.ContainsKey(lServiceId)), 0, "getCANorLINCapture::Capture ServiceId not found.") != 0)
            {
                return 0;
            }

            // The application id goes along with the buffers the capture fills.
            return m_CaptureDict[lServiceId].getCANorLINCapture(m_id, hMonitoringData);
        }

        /// <summary>
        /// No sanity check here, so the method answers from managed state even without a native
        /// application.
        /// </summary>
        public virtual int isActiveCANorLINCapture(String sBoardName, Int32 lServiceId)
        {
            // Decide whether to check a single service id or all of them [lServiceId < 0)
            if (lServiceId < 0)
            {
                // Check all capture services [lServiceId == -1)
                foreach (DSCCapture3 cap in m_CaptureDict.Values)
                {
                    // Returns 1 at the first active capture found; with no active capture, or an
                    // empty dictionary, the loop ends and 0 is returned.
                    if (cap.isActiveCANorLINCapture() > 0)
                    {
                        return 1;
                    }
                }
                return 0;
            }
            else
            {
                // Find capture-instance
                if (!m_CaptureDict.ContainsKey(lServiceId))
                {
                    // An unknown id simply counts as not active, with no diagnostic message.
                    return 0;
                }

                return m_CaptureDict[lServiceId].isActiveCANorLINCapture();
            }
        }

        /// <summary>
        /// A negative id gets no all-services handling here; it is looked up as a key and yields 0
        /// unless a capture was prepared under that id.
        /// </summary>
        public virtual int isPreparedCANorLINCapture(String sBoardName, Int32 lServiceId)
        {
            // Find capture-instance
            if (!m_CaptureDict.ContainsKey(lServiceId))
            {
                return 0;
            }

            return m_CaptureDict[lServiceId].isPreparedCANorLINCapture();
        }

        /// <summary>
        /// Returns false whatever the state.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean readWriteIsEmulated()
        {
            // State-independent

            return false;
        }

        public virtual int readByAddr(ref IVariableAddrInfo vAddrInfo)
        {
            // Validation comes before LazyInitCheck, so invalid address info never triggers the
            // deferred setup.
            if (vAddrInfo.Valid == false)
            {
                String text = "readByAddr::Invalid addr info.";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Init
            LazyInitCheck();

            // Type  
            switch (vAddrInfo.getType())
            {
                // A plain type and its CON variant take the same path. Unlike the application
                // class, the helper's int result is returned unchanged rather than turned into a
                // Boolean.
                case eIVAIType_t.IVAI_FLOAT32:
                case eIVAIType_t.IVAI_FLOAT32CON:
                    return readFLOAT32ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_FLOAT64:
                case eIVAIType_t.IVAI_FLOAT64CON:
                    return readFLOAT64ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_INT32:
                case eIVAIType_t.IVAI_INT32CON:
                    return readINT32ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_INT8:
                case eIVAIType_t.IVAI_INT8CON:
                    return readINT8ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_INT16:
                case eIVAIType_t.IVAI_INT16CON:
                    return readINT16ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_INT64:
                case eIVAIType_t.IVAI_INT64CON:
                    return readINT64ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_UINT8:
                case eIVAIType_t.IVAI_UINT8CON:
                    return readUINT8ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_UINT16:
                case eIVAIType_t.IVAI_UINT16CON:
                    return readUINT16ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_UINT32:
                case eIVAIType_t.IVAI_UINT32CON:
                    return readUINT32ByAddr(ref vAddrInfo);

                case eIVAIType_t.IVAI_UINT64:
                case eIVAIType_t.IVAI_UINT64CON:
                    return readUINT64ByAddr(ref vAddrInfo);

                // An unhandled type returns 0 without a diagnostic message.
                default:
                    return 0;
            }
        }

        public virtual int writeByAddr(IVariableAddrInfo vAddrInfo)
        {
            // Same validity gate and ordering as readByAddr; an invalid request never triggers the
            // deferred setup.
            if (vAddrInfo.Valid == false)
            {
                String text = "writeByAddr::Invalid addr info.";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[RTS3] " + msg);
                return 0;
            }

            // Init
            LazyInitCheck();

            // Type  
            switch (vAddrInfo.getType())
            {
                // Write dispatch mirrors readByAddr, but the address info is passed by value.
                case eIVAIType_t.IVAI_FLOAT32:
                case eIVAIType_t.IVAI_FLOAT32CON:
                    return writeFLOAT32ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_FLOAT64:
                case eIVAIType_t.IVAI_FLOAT64CON:
                    return writeFLOAT64ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_INT32:
                case eIVAIType_t.IVAI_INT32CON:
                    return writeINT32ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_INT8:
                case eIVAIType_t.IVAI_INT8CON:
                    return writeINT8ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_INT16:
                case eIVAIType_t.IVAI_INT16CON:
                    return writeINT16ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_INT64:
                case eIVAIType_t.IVAI_INT64CON:
                    return writeINT64ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_UINT8:
                case eIVAIType_t.IVAI_UINT8CON:
                    return writeUINT8ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_UINT16:
                case eIVAIType_t.IVAI_UINT16CON:
                    return writeUINT16ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_UINT32:
                case eIVAIType_t.IVAI_UINT32CON:
                    return writeUINT32ByAddr(vAddrInfo);

                case eIVAIType_t.IVAI_UINT64:
                case eIVAIType_t.IVAI_UINT64CON:
                    return writeUINT64ByAddr(vAddrInfo);

                // An unhandled type fails silently with 0.
                default:
                    return 0;
            }
        }


        // Diagnosis
        private void diagnosticOutput(String text)
        {
            // Tags every message from this class with the "[RTS3]" prefix.
            DiagnosticOutput.DiagnosticMessage("[RTS3] " + text);
        }

        private void recycle()
        {
            // cleanup() runs first so the current native pointers are dealt with before create()
            // assigns new ones.
            cleanup();
            create();
        }

        // Helpers
        private unsafe DsCDTAApplication* GetDTAApp()
        {
            // Plain cast of the stored void pointer; it yields null before setup.
            return (DsCDTAApplication*)m_pDTAAppl;
        }
        private unsafe DsCDTAApplConfiguration* GetDTAAppCfg()
        {
            return (DsCDTAApplConfiguration*)m_pDTAApplCfg;
        }
    }
}
