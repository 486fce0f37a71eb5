using System;
using System.IO;
using CmnDSValueAccessCore;
using CmnDSValueAccessDTAWrapper;
using Xunit;

// The wrapper and the stand-in share the native API's static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WrapperTests
{
    // Runs action and returns what it reported on standard error
    static String Reported(Action action)
    {
        // The old writer is kept so that the finally block can restore it even when the action
        // throws; otherwise later tests would write their reports into this StringWriter.
        TextWriter stderr = Console.Error;
        StringWriter report = new StringWriter();
        Console.SetError(report);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(stderr);
        }
        return report.ToString();
    }

    static DSCRTSystemAccess3 Init(String board)
    {
        DSCRTSystemAccess3 rts = new DSCRTSystemAccess3();
        rts.init(new BoardId(board));
        return rts;
    }

    [Fact]
    public void SystemAccessWritesAndReadsEachType()
    {
        DSCRTSystemAccess3 rts = Init("RW");
        // Value i goes to address 0x100 + 8 * i (0x100, 0x108, …), so even an 8-byte value cannot
        // overlap the next one. Assert.Equal on the boxed values also needs the read to return the
        // same CLR type that was written.
        Object[] values = { 1.5f, 2.25, (SByte)(-8), (Int16)(-300), -70000, -5000000000L,
                            (Byte)200, (UInt16)60000, 4000000000u, 18000000000000000000ul };
        eIVAIType_t[] types = { eIVAIType_t.IVAI_FLOAT32, eIVAIType_t.IVAI_FLOAT64CON, eIVAIType_t.IVAI_INT8,
                                eIVAIType_t.IVAI_INT16, eIVAIType_t.IVAI_INT32, eIVAIType_t.IVAI_INT64,
                                eIVAIType_t.IVAI_UINT8, eIVAIType_t.IVAI_UINT16, eIVAIType_t.IVAI_UINT32, eIVAIType_t.IVAI_UINT64 };
        for (int i = 0; i < types.Length; i++)
        {
            IVariableAddrInfo info = new VariableAddrInfo(types[i], (UInt64)(0x100 + 8 * i)) { Value = values[i] };
            Assert.Equal(1, rts.writeByAddr(info));
            // Clearing Value proves that the read, and not the earlier assignment, sets it.
            info.Value = null;
            Assert.Equal(1, rts.readByAddr(ref info));
            Assert.Equal(values[i], info.Value);
        }
        Assert.Equal("RW", rts.getSystemName());
    }

    [Fact]
    public void SystemAccessRefusesWithAReport()
    {
        IVariableAddrInfo info = new VariableAddrInfo(eIVAIType_t.IVAI_INT32, 0x10);
        IVariableAddrInfo invalid = new VariableAddrInfo(eIVAIType_t.IVAI_INT32, 0x10, false);
        DSCRTSystemAccess3 rts = new DSCRTSystemAccess3();
        int result = 1;

        // rts was never initialized, so the read is refused with a report and returns 0.
        Assert.Contains("Null pointer/init state", Reported(() => result = rts.readByAddr(ref info)));
        Assert.Equal(0, result);
        Assert.Contains("Invalid addr info", Reported(() => result = Init("RW").readByAddr(ref invalid)));
        Assert.Equal(0, result);
        // An empty board name makes Connect return 0, and the report quotes the empty name.
        Assert.Contains("Connect to board '' failed", Reported(() => result = Init("").readByAddr(ref info)));
        Assert.Equal(0, result);
    }

    [Fact]
    public void BusCaptureCollectsOneMessageAStepPerSlot()
    {
        DSCRTSystemAccess3 rts = Init("BUS");
        BusMonitoringData[] slots = { new BusMonitoringData(), new BusMonitoringData() };
        IVariableAddrInfo[][] vars = new IVariableAddrInfo[4][];
        for (int k = 0; k < 4; k++)
        {
            vars[k] = new IVariableAddrInfo[2];
            for (int i = 0; i < 2; i++)
            {
                // Slot i, message k sits at 0x400 + 16 * i + 2 * k. For example, slot 1, message 3
                // is at 0x416. Each UInt16 takes 2 bytes, so slot 0 uses 0x400–0x407 and slot 1
                // uses 0x410–0x417 with no overlap.
                vars[k][i] = new VariableAddrInfo(eIVAIType_t.IVAI_UINT16, (UInt64)(0x400 + 16 * i + 2 * k));
            }
        }

        Assert.Equal(1, rts.prepareCANorLINBusCapture("BUS", 5, slots, vars[0], vars[1], vars[2], vars[3]));
        Assert.Equal(1, rts.isPreparedCANorLINCapture("BUS", 5));
        Assert.Equal(1, rts.startCANorLINBusCapture("BUS", 5, slots));
        Assert.Equal(1, rts.isActiveCANorLINCapture("BUS", 5));
        // Service id -1 is asked as well as 5. After stopCANorLINCapture with -1,
        // isActiveCANorLINCapture with -1 reports 0.
        Assert.Equal(1, rts.isActiveCANorLINCapture("BUS", -1));
        for (int step = 1; step <= 2; step++)
        {
            for (int k = 0; k < 4; k++)
            {
                for (int i = 0; i < 2; i++)
                {
                    // For step 2, slot 1, message 3 the value is 2000 + 10 + 3 = 2013, which fits
                    // in a UInt16.
                    vars[k][i].Value = 1000 * step + 10 * i + k;
                    rts.writeByAddr(vars[k][i]);
                }
            }
            // Each step samples the current memory with app time 0.5 * step, so it yields one
            // message per slot.
            DsCDTAApplication.Step("BUS", 0.5 * step);
        }
        Assert.Equal(1, rts.getCANorLINCapture("BUS", 5, slots));
        Assert.Equal(1, rts.stopCANorLINCapture("BUS", -1));

        Assert.Equal(0, rts.isActiveCANorLINCapture("BUS", -1));
        // Each message is (app time, message 0…3). Slot 1 holds both steps in order.
        Assert.Equal(new[] { (0.5, 1010ul, 1011ul, 1012ul, 1013ul), (1.0, 2010ul, 2011ul, 2012ul, 2013ul) }, slots[1].Messages);
        Assert.Equal((0.5, 1000ul, 1001ul, 1002ul, 1003ul), slots[0].Messages[0]);
    }

    [Fact]
    public void BusCaptureRefusesAnUnknownServiceId()
    {
        DSCRTSystemAccess3 rts = Init("BUS");
        IVariableAddrInfo info = new VariableAddrInfo(eIVAIType_t.IVAI_INT32, 0x10);
        rts.readByAddr(ref info);
        IBusMonitoringData[] slots = { new BusMonitoringData() };
        int start = 1, stop = 1, get = 1;

        String report = Reported(() =>
        {
            // Service id 9 was never prepared, so each of the three calls returns 0 and names
            // itself in the report.
            start = rts.startCANorLINBusCapture("BUS", 9, slots);
            stop = rts.stopCANorLINCapture("BUS", 9);
            get = rts.getCANorLINCapture("BUS", 9, slots);
        });
        Assert.Equal((0, 0, 0), (start, stop, get));
        Assert.Contains("startCANorLINBusCapture::Capture ServiceId not found.", report);
        Assert.Contains("stopCANorLINCapture::Capture ServiceId not found.", report);
        Assert.Contains("getCANorLINCapture::Capture ServiceId not found.", report);
    }

    [Fact]
    public void ResetRefusesReadsUntilInit()
    {
        DSCRTSystemAccess3 rts = Init("RST");
        IVariableAddrInfo info = new VariableAddrInfo(eIVAIType_t.IVAI_INT32, 0x10);
        Assert.Equal(1, rts.readByAddr(ref info));

        // After reset the read is refused until init is called again.
        rts.reset();
        Assert.Equal(0, rts.readByAddr(ref info));
        rts.init(new BoardId("RST"));
        Assert.Equal(1, rts.readByAddr(ref info));
    }

    [Fact]
    public void ApplicationWritesReadsAndCreatesCaptures()
    {
        BoardId id = new BoardId("APP");
        DSCDTAApplicationManaged app = new DSCDTAApplicationManaged();
        IVariableAddrInfo info = new VariableAddrInfo(eIVAIType_t.IVAI_INT64CON, 0x20) { Value = -12L };
        Assert.True(app.WriteByAddr(id, info));
        info.Value = null;
        Assert.True(app.ReadByAddr(id, ref info));
        Assert.Equal(-12L, info.Value);

        IVariableAddrInfo shared = new VariableAddrInfo(eIVAIType_t.IVAI_UINT8, 0x30) { Value = 77 };
        // This write goes through a second wrapper on board "APP". Memory is keyed by board name,
        // so app reads the byte back as (Byte)77.
        Init("APP").writeByAddr(shared);
        Assert.True(app.ReadByAddr(id, ref shared));
        Assert.Equal((Byte)77, shared.Value);
        IVariableAddrInfo invalid = new VariableAddrInfo(eIVAIType_t.IVAI_UINT8, 0x30, false);
        Assert.False(app.ReadByAddr(id, ref invalid));

        IDTACaptureManaged capture = app.CreateCapture(id);
        Assert.Same(id, capture.ApplicationId);
        Assert.False(capture.IsPrepared() || capture.IsActive());
        // After Reset, CreateCapture reports a null application and returns null instead of a
        // capture.
        app.Reset();
        Assert.Contains("CreateCapture::DTAAppl null pointer", Reported(() => capture = app.CreateCapture(id)));
        Assert.Null(capture);
    }

    [Fact]
    public unsafe void VariableCaptureGivesEachVariableItsSteps()
    {
        BoardId id = new BoardId("CAP");
        DSCDTAApplicationManaged app = new DSCDTAApplicationManaged();
        IDTACaptureManaged capture = app.CreateCapture(id);
        IVariableAddrInfo[] vars = { new VariableAddrInfo(eIVAIType_t.IVAI_INT8, 0x50), new VariableAddrInfo(eIVAIType_t.IVAI_UINT32CON, 0x60) };
        Boolean result = true;

        // Start before Prepare fails with a report.
        Assert.Contains("Start::Capture not prepared.", Reported(() => result = capture.Start()));
        Assert.False(result);
        Assert.True(capture.Prepare(vars) && capture.IsPrepared());
        Assert.True(capture.Start() && capture.IsActive());
        for (int step = 1; step <= 3; step++)
        {
            vars[0].Value = -step;
            vars[1].Value = 100000 * step;
            // The writes come before Step, so step n samples -n and 100000 * n at app time 0.25 *
            // n.
            app.WriteByAddr(id, vars[0]);
            app.WriteByAddr(id, vars[1]);
            DsCDTAApplication.Step("CAP", 0.25 * step);
        }
        // Stop returns the capture to the prepared state; a second Stop is refused because it is
        // no longer active.
        Assert.True(capture.Stop() && capture.IsPrepared());
        Assert.Contains("Stop::Capture not active.", Reported(() => result = capture.Stop()));
        Assert.False(result);

        var results = capture.GetResult();
        Assert.Equal(2, results.Count);
        for (int k = 0; k < 2; k++)
        {
            Assert.Same(vars[k], results[k].VariableAddrInfo);
            Assert.Same(id, results[k].ApplicationId);
            Assert.Equal(3u, results[k].NumSteps);
        }
        // Each variable's values are UInt64 per step, zero-extended from its bytes. For example,
        // INT8 -1 is stored as the byte 0xFF and read as 255, and the cast to SByte below turns it
        // back into -1.
        UInt64* int8Values = (UInt64*)results[0].ValuePtr;
        UInt64* uint32Values = (UInt64*)results[1].ValuePtr;
        // Every variable shares the step times, so the times of result 1 serve for both.
        Double* times = (Double*)results[1].AppTimePtr;
        for (int s = 0; s < 3; s++)
        {
            Assert.Equal((SByte)(-(s + 1)), (SByte)int8Values[s]);
            Assert.Equal(100000ul * (ulong)(s + 1), uint32Values[s]);
            Assert.Equal(0.25 * (s + 1), times[s]);
        }
    }
}
