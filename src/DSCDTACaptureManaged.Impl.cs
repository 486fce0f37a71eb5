using System;
using System.Collections.Generic;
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
            m_result = new List<IDTACaptureResultManaged>();
        }

        /// <summary>
        /// Bytes of a variable of the given type on the board; 0 for a type that has none.
        /// Shared with DSCCapture3.
        /// </summary>
        internal static UInt32 sizeOfType(eIVAIType_t type)
        {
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
