// Example: plays the host program and the board, and no more (see README).
using System;
using System.Collections.Generic;
using CmnDSValueAccessCore;
using CmnDSValueAccessDTAWrapper;

// The board name comes from the first argument, else the default shown; the same name goes to
// every capture call and to Step.
String board = (0 < args.Length) ? args[0] : "DS1006";
BoardId id = new BoardId(board);

// Typed write and read by address
DSCRTSystemAccess3 rts = new DSCRTSystemAccess3();
rts.init(id);
// Speed is an 8-byte float at 0x1000 and gear a 2-byte integer at 0x1008.
IVariableAddrInfo speed = new VariableAddrInfo(eIVAIType_t.IVAI_FLOAT64, 0x1000) { Value = 42.5 };
IVariableAddrInfo gear = new VariableAddrInfo(eIVAIType_t.IVAI_INT16, 0x1008) { Value = -3 };
Console.WriteLine("write: " + rts.writeByAddr(speed) + ", " + rts.writeByAddr(gear));
// Clearing both values shows that the numbers printed next were read back from the board, not left
// over from the write.
speed.Value = null;
gear.Value = null;
Console.WriteLine("read: " + rts.readByAddr(ref speed) + ", " + rts.readByAddr(ref gear) + " on " + rts.getSystemName()
                  + ": speed = " + speed.Value + ", gear = " + gear.Value);

// One bus capture of two messages, service id 7
IBusMonitoringData[] slots = { new BusMonitoringData() };
// There is one array per message field, in the order ID, SERVICE, DATA1, DATA2, each with one
// entry for the one slot. The fields lie 4 bytes apart at 0x2000 to 0x200C, matching the 4-byte
// size of UINT32.
IVariableAddrInfo[][] vars = new IVariableAddrInfo[4][];
for (int k = 0; k < 4; k++)
{
    vars[k] = new IVariableAddrInfo[] { new VariableAddrInfo(eIVAIType_t.IVAI_UINT32, (UInt64)(0x2000 + 4 * k)) };
}
Console.WriteLine("prepare: " + rts.prepareCANorLINBusCapture(board, 7, slots, vars[0], vars[1], vars[2], vars[3])
                  + ", start: " + rts.startCANorLINBusCapture(board, 7, slots));
for (int step = 1; step <= 2; step++)
{
    for (int k = 0; k < 4; k++)
    {
        // Step 1 writes 0x100 to 0x103 and step 2 writes 0x200 to 0x203 into the four fields.
        vars[k][0].Value = 0x100 * step + k;
        rts.writeByAddr(vars[k][0]);
    }
    DsCDTAApplication.Step(board, 0.01 * step);
}
// DSCCapture3 deletes its native capture on stop and refuses a get without one, so the get comes
// first.
Console.WriteLine("get: " + rts.getCANorLINCapture(board, 7, slots) + ", stop: " + rts.stopCANorLINCapture(board, -1));
foreach (var m in ((BusMonitoringData)slots[0]).Messages)
{
    Console.WriteLine($"  t = {m.Time}: id 0x{m.Id:X}, service 0x{m.Service:X}, data 0x{m.Data1:X} 0x{m.Data2:X}");
}

// The application's read of the same board
DSCDTAApplicationManaged app = new DSCDTAApplicationManaged();
IVariableAddrInfo again = new VariableAddrInfo(eIVAIType_t.IVAI_FLOAT64, 0x1000);
Console.WriteLine("application read: " + app.ReadByAddr(id, ref again) + ", speed = " + again.Value);

// One variable capture of speed and gear over two steps
IDTACaptureManaged capture = app.CreateCapture(id);
// Result k of the capture belongs to captured[k], so results[0] is speed and results[1] is gear.
IVariableAddrInfo[] captured = { speed, gear };
Console.WriteLine("prepare: " + capture.Prepare(captured) + ", start: " + capture.Start());
for (int step = 1; step <= 2; step++)
{
    speed.Value = 40.0 + step;
    gear.Value = step;
    app.WriteByAddr(id, speed);
    app.WriteByAddr(id, gear);
    DsCDTAApplication.Step(board, 0.01 * step);
}
Console.WriteLine("stop: " + capture.Stop());
unsafe
{
    List<IDTACaptureResultManaged> results = capture.GetResult();
    // The result exposes buffer addresses as UInt64, and they are cast back to pointers here.
    Double* times = (Double*)results[0].AppTimePtr;
    for (int s = 0; s < results[0].NumSteps; s++)
    {
        UInt64 speedBits = ((UInt64*)results[0].ValuePtr)[s];
        UInt64 gearBits = ((UInt64*)results[1].ValuePtr)[s];
        // Speed's 8 bytes are reinterpreted as a double, and the cast to Int16 keeps gear's low 16
        // bits.
        Console.WriteLine($"  t = {times[s]}: speed = {BitConverter.UInt64BitsToDouble(speedBits)}, gear = {(Int16)gearBits}");
    }
}
