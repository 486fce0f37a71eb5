/*
 * Holds one capture result for an application id and variable address: a step count and three
 * 64-bit values named as pointers to hardware times, application times and values. Clear zeroes
 * all four, and the constructor calls it, so a new result starts empty until SetData replaces all
 * four at once.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CmnDSValueAccessCore;

// C3 wrapper entities
//
namespace CmnDSValueAccessDTAWrapper
{
    public class DSCDTACaptureResultManaged : IDTACaptureResultManaged
    {
        // Data members 
        // ------------
        private UInt32 m_NumSteps;
        /// <summary>
        /// Kept as plain 64-bit integers, with zero treated by check() as having no data.
        /// </summary>
        private UInt64 m_HWTimePtr;
        private UInt64 m_AppTimePtr;
        private UInt64 m_ValuePtr;
        private IApplicationId m_id;
        private IVariableAddrInfo m_addrInfo;
        

        // Ctors/Dtors
        public DSCDTACaptureResultManaged(IApplicationId id, IVariableAddrInfo addrInfo)
        {
            m_id = id;
            m_addrInfo = addrInfo;
            // Without this call the counters would still start at zero as field defaults; Clear
            // makes the empty starting state explicit.
            Clear();
        }

        // Getters 
        // -------
        public virtual IApplicationId ApplicationId
        {
            get { return m_id; }
        }
        public virtual IVariableAddrInfo VariableAddrInfo
        {
            get { return m_addrInfo; }
        }
        public virtual UInt32 NumSteps
        {
            get { return m_NumSteps; }
        }
        public virtual UInt64 HWTimePtr
        {
            get { return m_HWTimePtr; }
        }
        public virtual UInt64 AppTimePtr
        {
            get { return m_AppTimePtr; }
        }
        public virtual UInt64 ValuePtr
        {
            get { return m_ValuePtr; }
        }

        // Manipulation 
        // ------------
        public virtual void Clear()
        {
            m_NumSteps = 0;
            m_HWTimePtr = 0;
            m_AppTimePtr = 0;
            m_ValuePtr = 0;
        }
        public virtual void SetData(UInt32 NumSteps, UInt64 HWTimePtr, UInt64 AppTimePtr, UInt64 ValuePtr)
        {
            m_NumSteps = NumSteps;
            m_HWTimePtr = HWTimePtr;
            m_AppTimePtr = AppTimePtr;
            m_ValuePtr = ValuePtr;
        }

        // Helpers
        [return: MarshalAs(UnmanagedType.U1)]
        private Boolean check(UInt32 index)
        {
            // An index is usable only below the step count: with 10 steps, indexes 0 to 9 pass and
            // 10 fails. A step count of zero rejects every index.
            if (index >= m_NumSteps)
            {
                return false;
            }

            // A zero in any of the three pointers means there is no data to index, so even an
            // index within range is rejected.
            if ((0 == m_HWTimePtr) || (0 == m_AppTimePtr) || (0 == m_ValuePtr))
            {
                return false;
            }

            return true;
        }
    }
}
