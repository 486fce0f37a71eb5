/*
 * Managed front end over a native application object. It hands out capture wrappers bound to that
 * application and routes typed reads and writes by address. ReadByAddr and WriteByAddr both reject
 * invalid address info, then switch on the value type, treating each plain type and its CON
 * variant alike. They turn the per-type helper's int result into a Boolean, where nonzero means
 * success. Reset only calls cleanup(), while recycle calls cleanup() and then create().
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CmnDSValueAccessCore;

namespace CmnDSValueAccessDTAWrapper
{
    // C3 wrapper entities
    //
    public partial class DSCDTAApplicationManaged : IDTAApplicationManaged
    {
        // static
        static private int s_icInitState = 0;
        /// <summary>
        /// Value for m_iState; s_icInitState (0) is the starting state.
        /// </summary>
        static private int s_icDTATrcInitState = 2;

        // Data members
        private double m_dMitPeriod;
        private double m_dMatPeriod;

        /// <summary>
        /// Kept as void* and turned back into a typed pointer by GetDTAApp; CreateCapture refuses
        /// to build captures while it is null.
        /// </summary>
        unsafe void* m_pDTAAppl; // being v15.1.0 this is a unique instance for all 3 clients!
        /// <summary>
        /// Turned back into its typed configuration pointer by GetDTAAppCfg.
        /// </summary>
        unsafe void* m_pDTAApplCfg; // being v15.1.0 this is a unique instance for all 3 clients!

        private int m_iState;
        private Boolean m_assertionRaised = false;  // avoid iterative assertions/exceptions

        /// <summary>
        /// Timer object held for this instance.
        /// </summary>
        CPrecisionTimer m_PerfTimer;

        // ctors/dtors 
        public DSCDTAApplicationManaged()
        {
            // Init member data
            create();
        }

        // Implementation of IDTAApplicationManaged interface (CmnDSValueAccessCore)
        // -------------------------------------------------------------------
        public virtual IDTACaptureManaged CreateCapture(IApplicationId id)
        {
            unsafe
            {
                // Without a native application there is nothing for a capture to attach to, so the
                // error is logged and null is returned; callers must check for null.
                if (null == m_pDTAAppl)
                {
                    String text = "CreateCapture::DTAAppl null pointer";
                    String msg = "[RTS3] Error: " + text;
                    DiagnosticOutput.DiagnosticMessage("[App3] " + msg);
                    return null;
                }
                // Each call builds a new wrapper around the same application pointer, so every
                // capture created here shares this one native application.
                return new DSCDTACaptureManaged(id, GetDTAApp());
            }
        }

        /// <summary>
        /// Releases resources through cleanup() without recreating them; recycle() is the variant
        /// that also calls create() again.
        /// </summary>
        public virtual void Reset()
        {
            cleanup();
        }

        /// <summary>
        /// The Boolean result is marshalled as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean ReadByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            // Invalid address info is logged and rejected before any type dispatch, so no read
            // helper ever sees it.
            if (vAddrInfo.Valid == false)
            {
                String text = "readByAddr::Invalid addr info.";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[App3] " + msg);
                return false;
            }

            // Type  
            switch (vAddrInfo.getType())
            {
                // A plain type and its CON variant take the same path. The helper's int result
                // becomes true only when nonzero: a helper returning 1 gives true, 0 gives false.
                case eIVAIType_t.IVAI_FLOAT32:
                case eIVAIType_t.IVAI_FLOAT32CON:
                    return ReadFLOAT32ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_FLOAT64:
                case eIVAIType_t.IVAI_FLOAT64CON:
                    return ReadFLOAT64ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT32:
                case eIVAIType_t.IVAI_INT32CON:
                    return ReadINT32ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT8:
                case eIVAIType_t.IVAI_INT8CON:
                    return ReadINT8ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT16:
                case eIVAIType_t.IVAI_INT16CON:
                    return ReadINT16ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT64:
                case eIVAIType_t.IVAI_INT64CON:
                    return ReadINT64ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT8:
                case eIVAIType_t.IVAI_UINT8CON:
                    return ReadUINT8ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT16:
                case eIVAIType_t.IVAI_UINT16CON:
                    return ReadUINT16ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT32:
                case eIVAIType_t.IVAI_UINT32CON:
                    return ReadUINT32ByAddr(id, ref vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT64:
                case eIVAIType_t.IVAI_UINT64CON:
                    return ReadUINT64ByAddr(id, ref vAddrInfo) != 0;

                // An unhandled type returns false without a diagnostic message, unlike the
                // invalid-address case above.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unlike ReadByAddr, the address info is not passed by ref here, so the write helpers
        /// cannot replace the caller's reference.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean WriteByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            // Same validity gate as ReadByAddr, with a write-specific message.
            if (vAddrInfo.Valid == false)
            {
                String text = "writeByAddr::Invalid addr info.";
                String msg = "[RTS3] Error: " + text;
                DiagnosticOutput.DiagnosticMessage("[App3] " + msg);
                return false;
            }

            // Type  
            switch (vAddrInfo.getType())
            {
                // Same pairing of plain and CON types and the same nonzero-to-true mapping as the
                // read switch.
                case eIVAIType_t.IVAI_FLOAT32:
                case eIVAIType_t.IVAI_FLOAT32CON:
                    return WriteFLOAT32ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_FLOAT64:
                case eIVAIType_t.IVAI_FLOAT64CON:
                    return WriteFLOAT64ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT32:
                case eIVAIType_t.IVAI_INT32CON:
                    return WriteINT32ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT8:
                case eIVAIType_t.IVAI_INT8CON:
                    return WriteINT8ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT16:
                case eIVAIType_t.IVAI_INT16CON:
                    return WriteINT16ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_INT64:
                case eIVAIType_t.IVAI_INT64CON:
                    return WriteINT64ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT8:
                case eIVAIType_t.IVAI_UINT8CON:
                    return WriteUINT8ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT16:
                case eIVAIType_t.IVAI_UINT16CON:
                    return WriteUINT16ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT32:
                case eIVAIType_t.IVAI_UINT32CON:
                    return WriteUINT32ByAddr(id, vAddrInfo) != 0;

                case eIVAIType_t.IVAI_UINT64:
                case eIVAIType_t.IVAI_UINT64CON:
                    return WriteUINT64ByAddr(id, vAddrInfo) != 0;

                // Unhandled types fail silently with false.
                default:
                    return false;
            }
        }
      

        // Diagnosis
        // ---------
        private void diagnosticOutput(String text)
        {
            // Tags every message from this class with the "[App3]" prefix.
            DiagnosticOutput.DiagnosticMessage("[App3] " + text);
        }

        // Internals
        // ---------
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
            // Plain cast of the stored void pointer; it yields null if the application was never
            // created.
            return (DsCDTAApplication*)m_pDTAAppl;
        }
        private unsafe DsCDTAApplConfiguration* GetDTAAppCfg()
        {
            return (DsCDTAApplConfiguration*)m_pDTAApplCfg;
        }
    }
}
