/*
 * Reads and writes single board variables by address for the application layer. Each Read/Write
 * pair picks a C# type T for one variable type and checks that create has run and cleanup has not.
 * It then copies sizeof(T) bytes between a local T and the board through the native application
 * object. create takes the native configuration and application instances and marks the object
 * ready with s_icDTATrcInitState. cleanup releases them and sets s_icInitState, and every typed
 * method then refuses with 0.
 */
using System;
using CmnDSValueAccessCore;

namespace CmnDSValueAccessDTAWrapper
{
    // C3 wrapper entities: the members behind DSCDTAApplicationManaged.cs
    //
    public partial class DSCDTAApplicationManaged
    {
        // Internals
        // ---------
        private unsafe void create()
        {
            m_pDTAApplCfg = DsCDTAApplication.Configuration();
            m_pDTAAppl = DsCDTAApplication.Instance();
            m_iState = s_icDTATrcInitState;
        }

        /// <summary>
        /// Releases the shared native objects, for every client.
        /// </summary>
        private unsafe void cleanup()
        {
            DsCDTAApplication.Release();
            // The pointers are cleared after Release so the typed methods report an error instead
            // of using released objects.
            m_pDTAAppl = null;
            m_pDTAApplCfg = null;
            m_iState = s_icInitState;
        }

        // Typed access by address
        // -----------------------
        private unsafe int ReadTypedByAddr<T>(IApplicationId id, IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                // Either a null application or the init state means create has not run or cleanup
                // has, and no board is contacted.
                diagnosticOutput("[RTS3] Error: ReadByAddr::DTAAppl null pointer");
                return 0;
            }
            // The method returns 1 on success and 0 on either failure. The value reaches the
            // caller through vAddrInfo.Value, so the ref of the Read methods is never reassigned.
            if (!readValueByAddr<T>(GetDTAApp(), id.BoardOrIP, vAddrInfo))
            {
                diagnosticOutput("[RTS3] Error: ReadByAddr::Read refused by board '" + id.BoardOrIP + "'.");
                return 0;
            }
            return 1;
        }
        private unsafe int WriteTypedByAddr<T>(IApplicationId id, IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // Sanity!
            if ((null == m_pDTAAppl) || (s_icInitState == m_iState))
            {
                diagnosticOutput("[RTS3] Error: WriteByAddr::DTAAppl null pointer");
                return 0;
            }
            if (!writeValueByAddr<T>(GetDTAApp(), id.BoardOrIP, vAddrInfo))
            {
                diagnosticOutput("[RTS3] Error: WriteByAddr::Write refused by board '" + id.BoardOrIP + "'.");
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Reads the variable's bytes from the board and stores them, boxed as T, in its Value;
        /// shared with DSCRTSystemAccess3.
        /// </summary>
        internal static unsafe Boolean readValueByAddr<T>(DsCDTAApplication* pDTAAppl, String sBoard, IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // value lives on the stack and its address receives sizeof(T) bytes, for example 8 for
            // Double and 2 for Int16; on a refused read (Read returns 0) Value is left unchanged.
            T value;
            fixed (char* pBoard = sBoard)
            {
                if (0 == pDTAAppl->Read(pBoard, vAddrInfo.Address, &value, (UInt32)sizeof(T)))
                {
                    return false;
                }
            }
            // Value is boxed as T itself, so an INT16 read gives a boxed Int16 such as -3, not an
            // int.
            vAddrInfo.Value = value;
            return true;
        }
        /// <summary>
        /// Converts the variable's Value to T and writes its bytes to the board; shared with
        /// DSCRTSystemAccess3.
        /// </summary>
        internal static unsafe Boolean writeValueByAddr<T>(DsCDTAApplication* pDTAAppl, String sBoard, IVariableAddrInfo vAddrInfo) where T : unmanaged
        {
            // Convert.ChangeType turns the stored Value into T before the board is touched. The
            // int -3 becomes Int16 -3, and a double becomes an integer by rounding to nearest even
            // (2.5 to 2). A null, non-numeric or out-of-range Value, such as 40000 for Int16,
            // throws instead of returning false.
            T value = (T)Convert.ChangeType(vAddrInfo.Value, typeof(T));
            fixed (char* pBoard = sBoard)
            {
                // Write returns 0 when the board refuses, which becomes false.
                return (0 != pDTAAppl->Write(pBoard, vAddrInfo.Address, &value, (UInt32)sizeof(T)));
            }
        }

        /// <summary>
        /// Each wrapper maps one variable type to T (FLOAT32 to Single, INT8 to SByte, UINT8 to
        /// Byte and so on), and sizeof(T) equals what sizeOfType gives that type.
        /// </summary>
        private int ReadFLOAT32ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Single>(id, vAddrInfo);
        }
        private int WriteFLOAT32ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Single>(id, vAddrInfo);
        }
        private int ReadFLOAT64ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Double>(id, vAddrInfo);
        }
        private int WriteFLOAT64ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Double>(id, vAddrInfo);
        }
        private int ReadINT8ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<SByte>(id, vAddrInfo);
        }
        private int WriteINT8ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<SByte>(id, vAddrInfo);
        }
        private int ReadINT16ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Int16>(id, vAddrInfo);
        }
        private int WriteINT16ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Int16>(id, vAddrInfo);
        }
        private int ReadINT32ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Int32>(id, vAddrInfo);
        }
        private int WriteINT32ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Int32>(id, vAddrInfo);
        }
        private int ReadINT64ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Int64>(id, vAddrInfo);
        }
        private int WriteINT64ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Int64>(id, vAddrInfo);
        }
        private int ReadUINT8ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<Byte>(id, vAddrInfo);
        }
        private int WriteUINT8ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<Byte>(id, vAddrInfo);
        }
        private int ReadUINT16ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<UInt16>(id, vAddrInfo);
        }
        private int WriteUINT16ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<UInt16>(id, vAddrInfo);
        }
        private int ReadUINT32ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<UInt32>(id, vAddrInfo);
        }
        private int WriteUINT32ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<UInt32>(id, vAddrInfo);
        }
        private int ReadUINT64ByAddr(IApplicationId id, ref IVariableAddrInfo vAddrInfo)
        {
            return ReadTypedByAddr<UInt64>(id, vAddrInfo);
        }
        private int WriteUINT64ByAddr(IApplicationId id, IVariableAddrInfo vAddrInfo)
        {
            return WriteTypedByAddr<UInt64>(id, vAddrInfo);
        }
    }
}
