/*
 * Drives one native variable capture on the board of m_id. Prepare creates it and registers each
 * variable with its byte size, and Start and Stop move it between prepared and active. GetResult
 * fetches the sampled steps and gives each result object the addresses of the native buffers.
 * m_result holds one result per prepared variable in the order passed to Prepare, and GetResult
 * pairs result k with Values[k]. Stop keeps the native capture, so results can still be fetched
 * after it; only the next Prepare deletes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CmnDSValueAccessCore;

// C3 wrapper entities: the members behind DSCDTACaptureManaged.cs
//
namespace CmnDSValueAccessDTAWrapper
{
    public partial class DSCDTACaptureManaged
    {
        // Internals
        // ---------
        private unsafe void create(IApplicationId id, DsCDTAApplication* pDTAAppl)
        {
            m_id = id;
            m_pDTAAppl = pDTAAppl;
            m_LPWSTRBuffer = null;
            m_pDTACapture = null;
            m_pDTACaptureResult = null;
            m_iNumConfiguredVariables = 0;
            m_iCapState = s_icDTACaptureUnpreparedState;
            // Each create makes a new list, so a list returned earlier keeps its old results when
            // Prepare starts over.
            m_result = new List<IDTACaptureResultManaged>();
        }

        // Implementation of IDTACaptureManaged interface (CmnDSValueAccessCore)
        // -------------------------------------------------------------------
        /// <summary>
        /// Creates the native capture on the board of m_id, replacing one held before, adds each
        /// variable and sets up one result per variable; refused while active.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean Prepare(IVariableAddrInfo[] vAddrInfos)
        {
            if (IsActive())
            {
                diagnosticOutput("[RTS3] Error: Prepare::Capture is active.");
                return false;
            }
            if (null != m_pDTACapture)
            {
                // The capture cannot be active here, so it is deleted without Stop. create then
                // resets the count, the state and the result list before the new capture is made.
                GetDTAApp()->DeleteCapture(GetDTACapture());
                create(m_id, GetDTAApp());
            }

            DsCDTACapture* pDTACapture;
            fixed (char* pBoard = m_id.BoardOrIP)
            {
                pDTACapture = GetDTAApp()->CreateCapture(pBoard);
            }
            // A failed CreateCapture after a reset leaves the object unprepared with an empty
            // result list.
            if (null == pDTACapture)
            {
                diagnosticOutput("[RTS3] Error: Prepare::CreateCapture failed for board '" + m_id.BoardOrIP + "'.");
                return false;
            }
            m_pDTACapture = pDTACapture;

            foreach (IVariableAddrInfo addrInfo in vAddrInfos)
            {
                pDTACapture->AddVariable(addrInfo.Address, sizeOfType(addrInfo.getType()));
                // Prepare({speed, gear}) gives result 0 for speed and result 1 for gear.
                m_result.Add(new DSCDTACaptureResultManaged(m_id, addrInfo));
            }
            m_iNumConfiguredVariables = vAddrInfos.Length;
            m_iCapState = s_icDTACapturePreparedState;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean Start()
        {
            if (!IsPrepared())
            {
                diagnosticOutput("[RTS3] Error: Start::Capture not prepared.");
                return false;
            }
            GetDTACapture()->Start();
            m_iCapState = s_icDTACaptureActiveState;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean Stop()
        {
            if (!IsActive())
            {
                diagnosticOutput("[RTS3] Error: Stop::Capture not active.");
                return false;
            }
            GetDTACapture()->Stop();
            // Stop returns to the prepared state, so Start may run again on the same variables.
            m_iCapState = s_icDTACapturePreparedState;
            return true;
        }

        /// <summary>
        /// Fetches the steps sampled so far and points each variable's result at its buffers, which
        /// stay valid until the next GetResult or Prepare.
        /// </summary>
        public virtual unsafe List<IDTACaptureResultManaged> GetResult()
        {
            if (null == m_pDTACapture)
            {
                diagnosticOutput("[RTS3] Error: GetResult::Capture not prepared.");
                // With no capture, the list returned is one that Prepare has not filled.
                return m_result;
            }

            m_pDTACaptureResult = GetDTACapture()->Fetch();
            DsCDTACaptureResult* pResult = GetDTACaptureResult();
            for (int k = 0; k < m_iNumConfiguredVariables; k++)
            {
                // Time and value buffers are handed over as UInt64 addresses, so result k sees all
                // NumSteps samples of variable k.
                m_result[k].SetData(pResult->NumSteps, (UInt64)pResult->HWTime, (UInt64)pResult->AppTime, (UInt64)pResult->Values[k]);
            }
            return m_result;
        }

        // Helpers
        // -------
        /// <summary>
        /// Bytes of a variable of the given type on the board; 0 for a type that has none.
        /// Shared with DSCCapture3.
        /// </summary>
        internal static UInt32 sizeOfType(eIVAIType_t type)
        {
            // Signed, unsigned and CON variants of one width share a size; any other type yields
            // 0, which goes to AddVariable as it is.
            switch (type)
            {
                case eIVAIType_t.IVAI_INT8:
                case eIVAIType_t.IVAI_INT8CON:
                case eIVAIType_t.IVAI_UINT8:
                case eIVAIType_t.IVAI_UINT8CON:
                    return 1;

                case eIVAIType_t.IVAI_INT16:
                case eIVAIType_t.IVAI_INT16CON:
                case eIVAIType_t.IVAI_UINT16:
                case eIVAIType_t.IVAI_UINT16CON:
                    return 2;

                case eIVAIType_t.IVAI_FLOAT32:
                case eIVAIType_t.IVAI_FLOAT32CON:
                case eIVAIType_t.IVAI_INT32:
                case eIVAIType_t.IVAI_INT32CON:
                case eIVAIType_t.IVAI_UINT32:
                case eIVAIType_t.IVAI_UINT32CON:
                    return 4;

                case eIVAIType_t.IVAI_FLOAT64:
                case eIVAIType_t.IVAI_FLOAT64CON:
                case eIVAIType_t.IVAI_INT64:
                case eIVAIType_t.IVAI_INT64CON:
                case eIVAIType_t.IVAI_UINT64:
                case eIVAIType_t.IVAI_UINT64CON:
                    return 8;

                default:
                    return 0;
            }
        }
    }
}
