/*
 * Holds one capture's state: raw unmanaged pointers to a capture object, its result and a
 * wide-character buffer, plus an integer state that is unprepared (0), prepared (1) or active (2).
 * The constructor hands setup to create(), and the two helpers report the state as 1 or 0.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CmnDSValueAccessCore;

// C3 wrapper (C++/CLI) entitites
//
namespace CmnDSValueAccessDTAWrapper
{
    public partial class DSCCapture3
    {
        // Static 
        static int StrLength = 1024; 
        /// <summary>
        /// m_iCapState holds one of these three values, so the two helpers below can never both
        /// return 1.
        /// </summary>
        static int s_icDTACaptureUnpreparedState = 0;
        static int s_icDTACapturePreparedState = 1;
        static int s_icDTACaptureActiveState = 2;

        // Member data 
        unsafe char* m_LPWSTRBuffer;
        unsafe void* m_pDTACapture;
        unsafe void* m_pDTACaptureResult;
        private int m_iCapState;

        // Ctors/Dtors
        public DSCCapture3()
        {
            // Init member data
            unsafe
            {
                create();
            }
        }

        // Helpers
        public int isActiveCANorLINCapture()
        {
            // Returns an int rather than a Boolean because DSCRTSystemAccess3 tests the result
            // with "> 0" and passes it straight back.
            return (m_iCapState == s_icDTACaptureActiveState) ? 1 : 0;
        }
        public int isPreparedCANorLINCapture()
        {
            return (m_iCapState == s_icDTACapturePreparedState) ? 1 : 0;
        }

        // Diagnosis
        private void diagnosticOutput(String text)
        {
            DiagnosticOutput.DiagnosticMessage("[CAP3] " + text);
        }
    }
}
