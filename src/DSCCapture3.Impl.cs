/*
 * Runs one native bus capture for a board. prepareCANorLINBusCapture creates the capture and
 * registers four variables for each monitoring slot. startCANorLINBusCapture empties the slots and
 * starts it. getCANorLINCapture fetches the sampled steps and appends one message per step to each
 * slot, and stopCANorLINCapture stops and deletes the capture. The native pointer is kept in
 * m_pDTACapture and cast back on each use, and m_iCapState moves from unprepared to prepared to
 * active, with stop returning it to unprepared from any state. Prepare and get agree on variable
 * order: slot i's fields sit at indices 4i to 4i+3.
 */
using System;
using CmnDSValueAccessCore;

// C3 wrapper entities: the members behind DSCCapture3.cs
//
namespace CmnDSValueAccessDTAWrapper
{
    public partial class DSCCapture3
    {
        // Internals
        private unsafe void create()
        {
            m_LPWSTRBuffer = null;
            m_pDTACapture = null;
            m_pDTACaptureResult = null;
            m_iCapState = s_icDTACaptureUnpreparedState;
        }

        /// <summary>
        /// Creates the native capture on the board of id, replacing one held before, and adds for
        /// each monitoring slot i the variables ID[i], SERVICE[i], DATA1[i] and DATA2[i].
        /// </summary>
        unsafe public int prepareCANorLINBusCapture(IApplicationId id,
                                                    DsCDTAApplication* pDTAAppl,
                                                    Int32 lServiceId,
                                                    IBusMonitoringData[] hMonitoringData,
                                                    IVariableAddrInfo[] sIDAddrInfo,
                                                    IVariableAddrInfo[] sSERVICEAddrInfo,
                                                    IVariableAddrInfo[] sDATA1AddrInfo,
                                                    IVariableAddrInfo[] sDATA2AddrInfo)
        {
            // Stopping first deletes any capture left from an earlier prepare; if CreateCapture
            // then fails, the object stays unprepared with no capture.
            stopCANorLINCapture(pDTAAppl);

            DsCDTACapture* pDTACapture;
            // fixed pins the board string so its characters can be passed as a pointer, which is
            // valid only inside the block.
            fixed (char* pBoard = id.BoardOrIP)
            {
                pDTACapture = pDTAAppl->CreateCapture(pBoard);
            }
            if (null == pDTACapture)
            {
                diagnosticOutput("[RTS3] Error: prepareCANorLINBusCapture::CreateCapture failed for service id " + lServiceId + ".");
                return 0;
            }
            m_pDTACapture = pDTACapture;

            for (int i = 0; i < hMonitoringData.Length; i++)
            {
                // Get reads these back by index in the order ID, SERVICE, DATA1, DATA2, and each
                // of the four arrays needs at least as many entries as there are slots.
                foreach (IVariableAddrInfo addrInfo in new IVariableAddrInfo[] { sIDAddrInfo[i], sSERVICEAddrInfo[i], sDATA1AddrInfo[i], sDATA2AddrInfo[i] })
                {
                    pDTACapture->AddVariable(addrInfo.Address, DSCDTACaptureManaged.sizeOfType(addrInfo.getType()));
                }
            }

            m_iCapState = s_icDTACapturePreparedState;
            return 1;
        }

        public unsafe int startCANorLINBusCapture(IBusMonitoringData[] hMonitoringData)
        {
            if (0 == isPreparedCANorLINCapture())
            {
                diagnosticOutput("[RTS3] Error: startCANorLINBusCapture::Capture not prepared.");
                return 0;
            }

            // Clearing here keeps a restarted capture from mixing its messages with those of the
            // previous run, since get only appends.
            foreach (IBusMonitoringData data in hMonitoringData)
            {
                data.Clear();
            }
            ((DsCDTACapture*)m_pDTACapture)->Start();
            m_iCapState = s_icDTACaptureActiveState;
            return 1;
        }

        /// <summary>
        /// Stops and deletes the native capture, if any; the capture is unprepared afterwards.
        /// </summary>
        unsafe public int stopCANorLINCapture(DsCDTAApplication* pDTAAppl)
        {
            if (null != m_pDTACapture)
            {
                DsCDTACapture* pDTACapture = (DsCDTACapture*)m_pDTACapture;
                pDTACapture->Stop();
                pDTAAppl->DeleteCapture(pDTACapture);
                m_pDTACapture = null;
                m_pDTACaptureResult = null;
            }
            m_iCapState = s_icDTACaptureUnpreparedState;
            return 1;
        }

        /// <summary>
        /// Fetches the steps sampled so far and adds, for each slot, one message a step.
        /// </summary>
        public unsafe int getCANorLINCapture(IApplicationId id, IBusMonitoringData[] hMonitoringData)
        {
            // Stop sets m_pDTACapture to null, so results must be got before stopping.
            if (null == m_pDTACapture)
            {
                diagnosticOutput("[RTS3] Error: getCANorLINCapture::No capture for board '" + id.BoardOrIP + "'.");
                return 0;
            }

            DsCDTACaptureResult* pResult = ((DsCDTACapture*)m_pDTACapture)->Fetch();
            m_pDTACaptureResult = pResult;
            for (int i = 0; i < hMonitoringData.Length; i++)
            {
                for (UInt32 s = 0; s < pResult->NumSteps; s++)
                {
                    // With two slots, slot 1 reads variables 4 to 7: the time comes from
                    // AppTime[s], then ID, SERVICE, DATA1 and DATA2 of step s.
                    hMonitoringData[i].AddMessage(pResult->AppTime[s], pResult->Values[4 * i][s], pResult->Values[4 * i + 1][s],
                                                  pResult->Values[4 * i + 2][s], pResult->Values[4 * i + 3][s]);
                }
            }
            return 1;
        }
    }
}
