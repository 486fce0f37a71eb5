/*
 * Wraps one capture on the shared native application for a given application id. It holds raw
 * pointers to the application, the capture and its result, a wide-character buffer, a count of
 * configured variables and a list of managed result objects. The constructor passes the id and
 * application pointer to create(). IsActive and IsPrepared compare the integer state with the
 * state constants, and the Get helpers cast the stored void pointers back to typed native
 * pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CmnDSValueAccessCore;

// C3 wrapper entitites
//
namespace CmnDSValueAccessDTAWrapper
{
    public partial class DSCDTACaptureManaged : IDTACaptureManaged
    {
        // Static members
        // --------------
        static int StrLength = 1024;
        /// <summary>
        /// The state moves between these three values; because m_iCapState holds exactly one of
        /// them, IsActive and IsPrepared cannot both be true.
        /// </summary>
        static int s_icDTACaptureUnpreparedState = 0;
        static int s_icDTACapturePreparedState = 1;
        static int s_icDTACaptureActiveState = 2;

        // Data members 
        // ------------
        unsafe char* m_LPWSTRBuffer;

        /// <summary>
        /// Application pointer received at construction; it is not created by this object.
        /// </summary>
        unsafe void* m_pDTAAppl;
        unsafe void* m_pDTACapture;
        unsafe void* m_pDTACaptureResult;
        
        private int m_iCapState;
        private int m_iNumConfiguredVariables;

        private IApplicationId m_id;

        /// <summary>
        /// Managed result objects collected for this capture.
        /// </summary>
        List<IDTACaptureResultManaged> m_result;

        // Ctors/Dtors
        unsafe public DSCDTACaptureManaged(IApplicationId id, DsCDTAApplication* pDTAAppl)
        {
            // Init member data
            create(id, pDTAAppl);
        }

        // Getters 
        // -------
        public virtual IApplicationId ApplicationId
        {
            get { return m_id; }
        }

        // Manipulation 
        // -------
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsActive()
        {
            return (m_iCapState == s_icDTACaptureActiveState);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsPrepared()
        {
            return (m_iCapState == s_icDTACapturePreparedState);
        }

        // Diagnosis
        // ---------
        private void diagnosticOutput(String text)
        {
            DiagnosticOutput.DiagnosticMessage("[CAPMan3] " + text);
        }

        // Helpers
        // -------
        private unsafe DsCDTAApplication* GetDTAApp()
        {
            return (DsCDTAApplication*)m_pDTAAppl;
        }
        private unsafe DsCDTACapture* GetDTACapture()
        {
            return (DsCDTACapture*)m_pDTACapture;
        }
        private unsafe DsCDTACaptureResult* GetDTACaptureResult()
        {
            return (DsCDTACaptureResult*)m_pDTACaptureResult;
        }

    }
}
