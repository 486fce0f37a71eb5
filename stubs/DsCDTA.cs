// Stand-in for the native DTA API of the real-time board (DsCDTAApplication and friends): not the
// board's library. Each board name has a byte memory (kept across Release, unwritten bytes read 0),
// and a started capture samples its variables each time Step plays one step of the board's
// real-time task. Only the members that the wrapper, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// The configuration shared by all clients; no member is called.
/// </summary>
public unsafe struct DsCDTAApplConfiguration
{
}

public unsafe struct DsCDTAApplication
{
    // Static
    static DsCDTAApplication* s_pInstance;
    static DsCDTAApplConfiguration* s_pConfiguration;
    static Dictionary<(String, UInt64), Byte> s_memory = new Dictionary<(String, UInt64), Byte>();

    /// <summary>
    /// The one instance shared by all clients, created on first call.
    /// </summary>
    public static DsCDTAApplication* Instance()
    {
        if (null == s_pInstance)
        {
            s_pInstance = (DsCDTAApplication*)NativeMemory.AllocZeroed((nuint)sizeof(DsCDTAApplication));
        }
        return s_pInstance;
    }
    public static DsCDTAApplConfiguration* Configuration()
    {
        if (null == s_pConfiguration)
        {
            s_pConfiguration = (DsCDTAApplConfiguration*)NativeMemory.AllocZeroed((nuint)sizeof(DsCDTAApplConfiguration));
        }
        return s_pConfiguration;
    }
    /// <summary>
    /// Frees the shared instance, the configuration and every capture.
    /// </summary>
    public static void Release()
    {
        DsCDTACapture.DeleteAll();
        NativeMemory.Free(s_pInstance);
        NativeMemory.Free(s_pConfiguration);
        s_pInstance = null;
        s_pConfiguration = null;
    }

    public int Connect(char* board)
    {
        return (0 < BoardName(board).Length) ? 1 : 0;
    }
    public int Read(char* board, UInt64 addr, void* data, UInt32 size)
    {
        return Copy(BoardName(board), addr, (Byte*)data, size, false);
    }
    public int Write(char* board, UInt64 addr, void* data, UInt32 size)
    {
        return Copy(BoardName(board), addr, (Byte*)data, size, true);
    }
    public DsCDTACapture* CreateCapture(char* board)
    {
        String sBoard = BoardName(board);
        return (0 == sBoard.Length) ? null : DsCDTACapture.Create(sBoard);
    }
    public void DeleteCapture(DsCDTACapture* pCapture)
    {
        DsCDTACapture.Delete(pCapture);
    }

    /// <summary>
    /// One step of the board's real-time task: every started capture of the board samples.
    /// </summary>
    public static void Step(String board, Double appTime)
    {
        DsCDTACapture.Sample(board, appTime, (UInt64)Stopwatch.GetTimestamp());
    }

    // Helpers
    internal static String BoardName(char* board)
    {
        return (null == board) ? "" : new String(board);
    }
    internal static int Copy(String board, UInt64 addr, Byte* data, UInt32 size, Boolean write)
    {
        if (0 == board.Length)
        {
            return 0;
        }
        for (UInt32 i = 0; i < size; i++)
        {
            if (write)
            {
                s_memory[(board, addr + i)] = data[i];
            }
            else
            {
                data[i] = s_memory.GetValueOrDefault((board, addr + i));
            }
        }
        return 1;
    }
}

public unsafe struct DsCDTACapture
{
    // The managed side of each live capture
    class State
    {
        public DsCDTACapture* pCapture;
        public String Board;
        public List<(UInt64 Addr, UInt32 Size)> Variables = new List<(UInt64, UInt32)>();
        public Boolean Started;
        public List<(Double AppTime, UInt64 HWTime, UInt64[] Values)> Steps = new List<(Double, UInt64, UInt64[])>();
        public List<IntPtr> ResultBuffers = new List<IntPtr>();
    }
    static Dictionary<Int32, State> s_captures = new Dictionary<Int32, State>();
    static Int32 s_lastHandle;

    Int32 m_handle;

    public int AddVariable(UInt64 addr, UInt32 size)
    {
        if ((0 == size) || (8 < size))
        {
            return 0;
        }
        s_captures[m_handle].Variables.Add((addr, size));
        return 1;
    }
    public int Start()
    {
        State state = s_captures[m_handle];
        state.Steps.Clear();
        state.Started = true;
        return 1;
    }
    public int Stop()
    {
        s_captures[m_handle].Started = false;
        return 1;
    }
    /// <summary>
    /// The steps sampled since Start or the last Fetch; the buffers stay valid until the next Fetch
    /// or DeleteCapture.
    /// </summary>
    public DsCDTACaptureResult* Fetch()
    {
        State state = s_captures[m_handle];
        FreeResult(state);
        Int32 numSteps = state.Steps.Count;
        Int32 numVariables = state.Variables.Count;
        DsCDTACaptureResult* pResult = (DsCDTACaptureResult*)Alloc(state, sizeof(DsCDTACaptureResult));
        pResult->NumSteps = (UInt32)numSteps;
        pResult->HWTime = (UInt64*)Alloc(state, numSteps * sizeof(UInt64));
        pResult->AppTime = (Double*)Alloc(state, numSteps * sizeof(Double));
        pResult->Values = (UInt64**)Alloc(state, numVariables * sizeof(UInt64*));
        for (Int32 k = 0; k < numVariables; k++)
        {
            pResult->Values[k] = (UInt64*)Alloc(state, numSteps * sizeof(UInt64));
        }
        for (Int32 s = 0; s < numSteps; s++)
        {
            pResult->HWTime[s] = state.Steps[s].HWTime;
            pResult->AppTime[s] = state.Steps[s].AppTime;
            for (Int32 k = 0; k < numVariables; k++)
            {
                pResult->Values[k][s] = state.Steps[s].Values[k];
            }
        }
        state.Steps.Clear();
        return pResult;
    }

    // Helpers for DsCDTAApplication
    internal static DsCDTACapture* Create(String board)
    {
        DsCDTACapture* pCapture = (DsCDTACapture*)NativeMemory.AllocZeroed((nuint)sizeof(DsCDTACapture));
        pCapture->m_handle = ++s_lastHandle;
        s_captures[pCapture->m_handle] = new State { pCapture = pCapture, Board = board };
        return pCapture;
    }
    internal static void Delete(DsCDTACapture* pCapture)
    {
        FreeResult(s_captures[pCapture->m_handle]);
        s_captures.Remove(pCapture->m_handle);
        NativeMemory.Free(pCapture);
    }
    internal static void DeleteAll()
    {
        foreach (State state in new List<State>(s_captures.Values))
        {
            Delete(state.pCapture);
        }
    }
    internal static void Sample(String board, Double appTime, UInt64 hwTime)
    {
        foreach (State state in s_captures.Values)
        {
            if (!state.Started || (board != state.Board))
            {
                continue;
            }
            UInt64[] values = new UInt64[state.Variables.Count];
            for (Int32 k = 0; k < values.Length; k++)
            {
                fixed (UInt64* pValue = &values[k])
                {
                    DsCDTAApplication.Copy(board, state.Variables[k].Addr, (Byte*)pValue, state.Variables[k].Size, false);
                }
            }
            state.Steps.Add((appTime, hwTime, values));
        }
    }
    static void* Alloc(State state, Int32 size)
    {
        void* p = NativeMemory.AllocZeroed((nuint)Math.Max(size, 1));
        state.ResultBuffers.Add((IntPtr)p);
        return p;
    }
    static void FreeResult(State state)
    {
        foreach (IntPtr p in state.ResultBuffers)
        {
            NativeMemory.Free((void*)p);
        }
        state.ResultBuffers.Clear();
    }
}

public unsafe struct DsCDTACaptureResult
{
    public UInt32 NumSteps;
    public UInt64* HWTime;
    public Double* AppTime;
    /// <summary>
    /// Values[k][s]: variable k's bytes at step s, zero-extended.
    /// </summary>
    public UInt64** Values;
}
