/*
 * Runs a self-test against a connected hub through its connection manager and reports each step
 * through an IProgress<string>. RunTests first writes a test configuration that sets the serial
 * ports to 38,400 baud. On Mini units it then checks serial flash, FRAM and NFC EEPROM by writing
 * random data and reading it back, reading dev-board power first unless the tag is MUX_BUFFER. It
 * then loops each NMEA 0183 output into its paired input and finally drives the relays against the
 * digital inputs. A failing step throws TestFailureException, which ends the sequence.
 */
using System.Buffers.Binary;
using nHubLib.DeviceComms;
using nHubLib.Diagnostics;

namespace nHubLib
{
    public class SelfTester
    {
        private readonly nHubDevice _device;
        private readonly string _applicationTag;
        private readonly DeviceInformation _deviceInformation;
        /// <summary>
        /// Set by each public entry point. A null progress is replaced by a Progress&lt;string&gt;
        /// with no handler, so Report can always call it.
        /// </summary>
        private IProgress<string> Progress { get; set; }

        public SelfTester(USBComms.IConnectionManager connectionManager)
        {
            _device = new nHubDevice(connectionManager);
            _deviceInformation = connectionManager.DeviceInformation;
            // A missing tag is stored as "UNKNOWN". That value never matches the MUX_BUFFER check
            // in HubMother, and it is written back in the test configuration.
            _applicationTag = _deviceInformation.ApplicationTag ?? "UNKNOWN";
        }

        public async Task<bool> RunTests(IProgress<string> progress, CancellationToken ct)
        {
            Progress = progress ?? new Progress<string>();
            // Starts as passed, and any failing check clears it. Only TestFailureException is
            // turned into a false result; cancellation and device errors propagate to the caller.
            TestPassed = true;
            await ExecuteTests(ct);
            return TestPassed;
        }

        private async Task Report(string message)
        {
            Progress.Report(message);
            // Yielding after each message lets the caller's context process the report before the
            // next blocking device call.
            await Task.Yield();
        }

        private async Task ExecuteTests(CancellationToken ct)
        {
            try
            {
                await Report("Starting tests...");
                // The configuration is written first, so every port runs at the loopback baud rate
                // before any traffic is sent.
                await ConfigureSystemForTesting(38_400, Progress);

                if (IsMini)
                {
                    if (!HubMother)
                    {
                        await ReadDevBoard(ct);
                    }
                    await TestSerialFlash(ct);
                    await TestFRAM(ct);
                    await TestNFCEeprom(ct);
                }

                await TestAllNmea0183Ports(ct);
                // no digital IO for nHub Mini
                if (IsMini && !HubMother)
                {
                    await TestMiniDigitalIO();
                }
                else
                {
                    await TestDigitalIO();
                }
            }
            catch (TestFailureException ex)
            {
                await Report($"Test failed: {ex.Message}");
                TestPassed = false;
            }
        }

        private ushort ReadIna232Register(byte registerAddress)
        {
            // Sends the register address as a one-byte write, then reads two bytes from I2C
            // address 0x48 and combines them most significant byte first.
            var response = _device.I2CRead(true, 0x48, [registerAddress], 2);
            return BinaryPrimitives.ReadUInt16BigEndian(response);
        }

        private async Task ReadDevBoard(CancellationToken ct)
        {
            const float rShunt = 0.075F;

            var currentReg = ReadIna232Register(1);
            var voltageReg = ReadIna232Register(2);
            // Both registers are read as signed 16-bit values. The shunt voltage is 2.5 µV per
            // count and the supply voltage 1.6 mV per count, and current is the shunt voltage over
            // 0.075 Ω. A current count of 3000 gives 7.5 mV and 0.1 A, and a voltage count of 7500
            // gives 12.000 V.
            var voltsSense = (short)currentReg * 2.5E-06f;
            var voltsIn = (short)voltageReg * 1.6E-3F;
            var amps = voltsSense / rShunt;
            // Readings just below zero, down to -0.1 A, are shown as 0, so a small offset with no
            // load does not print as negative current.
            if (amps < 0F && amps > -0.1F)
            {
                amps = 0;
            }
            await Report($"DevBoard: Supply voltage {voltsIn:F3}V, current {amps:F3}A");
        }

        private bool IsMini => _deviceInformation.ProductType == ProductType.nHubMini;

        private bool HubMother => _applicationTag == "MUX_BUFFER";

        private async Task TestFRAM(CancellationToken ct)
        {
            await Report("Testing FRAM...");
            // Writes 4096 bytes (2 × 2048) of random data from address 0. Fresh random data each
            // run means leftover contents from an earlier pass cannot match by chance.
            var testData = MakeMemoryTestData(2 * 2048);
            _device.WriteFRAM(0, testData);
            var readData = _device.ReadFRAM(0, testData.Length);
            if (!readData.SequenceEqual(testData))
            {
                throw new TestFailureException("FRAM test failed");
            }
            await Report("FRAM test passed");
        }

        private async Task TestNFCEeprom(CancellationToken ct)
        {
            await Report("Testing NFC...");

            const int nfcEepromSizeBytes = 4096;
            var testData = MakeMemoryTestData(nfcEepromSizeBytes);
            await Report("Writing NFC...");
            // Each memory test overwrites the start of the device, and its previous contents are
            // not restored.
            _device.WriteNFCEEPROM(0, testData);
            await Report("Reading NFC...");
            var readData = _device.ReadNFCEEPROM(0, testData.Length);
            if (!readData.SequenceEqual(testData))
            {
                throw new TestFailureException("NFC-EEPROM test failed");
            }
            await Report("NFC-EEPROM test passed");
        }

        private async Task TestSerialFlash(CancellationToken ct)
        {
            const int serialFlashSizeBytes = 4096;
            var testData = MakeMemoryTestData(serialFlashSizeBytes);

            await Report("Writing to SerialFlash");
            _device.WriteSerialFlash(0, testData);
            await Report("Reading SerialFlash");
            var readBack = _device.ReadSerialFlash(0, testData.Length);
            if (!readBack.SequenceEqual(testData))
            {
                throw new TestFailureException("SerialFlash test failed");
            }

            await Report("SerialFlash test passed");
        }

        private static byte[] MakeMemoryTestData(int length)
        {
            var random = new Random();
            var testData = new byte[length];
            random.NextBytes(testData);
            return testData;
        }

        private static async Task TestMiniDigitalIO()
        {
            await Task.Yield();
        }

        private async Task TestDigitalIO()
        {
            // Results are ANDed, so all four relay combinations run and report before a single
            // exception covers any failure.
            var pass = true;

            // Expected inputs (in1, in2, in3) for each relay state: both off gives 1,0,0; relay 1
            // on gives 1,0,1; relay 2 on gives 0,1,0; both on gives 0,0,1.
            await SetRelays(false, false);
            pass &= await VerifyDigitalInputs(in1: true, in2: false, in3: false, "Both relays off");

            await SetRelays(true, false);
            pass &= await VerifyDigitalInputs(in1: true, in2: false, in3: true, "Relay 1 on");

            await SetRelays(false, true);
            pass &= await VerifyDigitalInputs(in1: false, in2: true, in3: false, "Relay 2 on");

            await SetRelays(true, true);
            pass &= await VerifyDigitalInputs(in1: false, in2: false, in3: true, "Both relays on");

            // The relays are switched off at the end whatever the result, without the settle
            // delay.
            _device.SetRelays(false, false);

            if (!pass)
            {
                throw new TestFailureException("Digital IO test failed");
            }
        }

        private async Task SetRelays(bool relay1, bool relay2)
        {
            _device.SetRelays(relay1, relay2);
            // The 500 ms pause gives the inputs time to follow the relays before they are sampled.
            await Task.Delay(500);
        }

        private async Task<bool> VerifyDigitalInputs(bool in1, bool in2, bool in3, string testType)
        {
            var info = _device.GetSystemInfo();
            // Only the first three digital inputs are compared. A mismatch clears TestPassed and
            // reports expected and actual states as ON/OFF lists, but does not throw.
            var inputsState0 = info.DigitalInputState[0];
            var inputsState1 = info.DigitalInputState[1];
            var inputsState2 = info.DigitalInputState[2];
            if (inputsState0 != in1 || inputsState1 != in2 || inputsState2 != in3)
            {
                TestPassed = false;
                await Report(
                    $"FAIL: {testType} - expected {(in1 ? "ON" : "OFF")},{(in2 ? "ON" : "OFF")},{(in3 ? "ON" : "OFF")}, actual {(inputsState0 ? "ON" : "OFF")},{(inputsState1 ? "ON" : "OFF")},{(inputsState2 ? "ON" : "OFF")}");

                return false;
            }

            await Report($"Digital test {testType} - passed");
            return true;
        }

        public Task TestAllNmea0183Ports(IProgress<string> progress, CancellationToken ct)
        {
            // Lets a caller run just the loopback stage. Unlike RunTests, it neither writes the
            // test configuration nor catches TestFailureException.
            Progress = progress ?? new Progress<string>();
            return TestAllNmea0183Ports(ct);
        }

        private async Task TestAllNmea0183Ports(CancellationToken ct)
        {
            // The counters are cleared, so each port's byte totals cover only this test's traffic.
            _device.ClearStatusCounters();

            PortIndex[] outputs;
            PortIndex[] inputs;
            if (IsMini && !HubMother)
            {
                // Ports are paired by index: MiniOutTx with MiniIn, MiniUart23Tx with
                // MiniUart01Rx, MiniUart01Tx with MiniUart23Rx, and MiniUart45Tx with
                // MiniUart45Rx. Both arrays must stay the same length, because the loop indexes
                // inputs by the outputs count.
                outputs = [
                    PortIndex.MiniOutTx,
                    PortIndex.MiniUart23Tx,
                    PortIndex.MiniUart01Tx,
                    PortIndex.MiniUart45Tx
                ];

                inputs = [
                    PortIndex.MiniIn,
                    PortIndex.MiniUart01Rx,
                    PortIndex.MiniUart23Rx,
                    PortIndex.MiniUart45Rx
                ];
            }
            else
            {
                inputs = [PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6];
                outputs = [PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5, PortIndex.Out6];
            }

            for (var i = 0; i < outputs.Length; i++)
            {
                // Cancellation is checked before each pair, as well as while waiting for input.
                ct.ThrowIfCancellationRequested();
                await TestNmeaSerialChannel(inputs[i], outputs[i], ct);
            }
        }

        private async Task TestNmeaSerialChannel(PortIndex inputPort, PortIndex outputPort, CancellationToken ct)
        {
            // Clearing the input's trace first keeps records from earlier traffic from being taken
            // as this test's reply.
            _device.ClearTraceBuffer(inputPort);

            var testString = $"Test Sentence On Port {outputPort}";
            // The sentence gets its checksum and CR LF added. For Out1 the text is 26 characters
            // and the sent string is 32.
            var txString = new NmeaSentence('$', testString).ToTxString();
            // CR LF is spelled out as <CR><LF> so the string can be compared with the received
            // record's printable form.
            var referenceString = txString.Replace("\r\n", "<CR><LF>");
            _device.TransmitData(outputPort, txString);
            var outPortStatus = _device.GetPortStatus(outputPort);
            // The bytes already counted plus those counted in the current second must equal the
            // full string length.
            var totalTx = outPortStatus.bytesTransferred + outPortStatus.bytesInCurrentSecond;
            Verify(txString.Length, totalTx, $"Bytes transmitted on port {outputPort}");

            var record = await WaitForInputData(inputPort, ct);
            // If no valid record arrives within the wait, receivedString is null, and the
            // comparison below fails.
            var receivedString = record?.AsPrintableString;

            var inPortStatus = _device.GetPortStatus(inputPort);
            var totalRx = inPortStatus.bytesTransferred + inPortStatus.bytesInCurrentSecond;

            if (receivedString != referenceString)
            {
                throw new TestFailureException($"Received data mismatch - expected '{referenceString}' actual '{receivedString}'");
            }
            // The received byte count must equal the sent count, so extra or lost bytes fail even
            // when the first record matches.
            Verify(totalTx, totalRx, $"Input port {inputPort} did not received data from {outputPort} correctly");
            await Report($"Port {outputPort}: Loopback test passed");
        }

        private async Task<Trace.ITraceRecord?> WaitForInputData(PortIndex port, CancellationToken ct)
        {
            // Polls the trace every 25 ms for up to one second and returns the first valid record.
            // Null means the wait timed out, and cancellation throws from the check or from the
            // delay.
            var endAt = DateTime.UtcNow.AddMilliseconds(1_000);
            while (DateTime.UtcNow < endAt)
            {
                ct.ThrowIfCancellationRequested();
                var records = _device.ReadTrace(port);
                foreach (var record in records)
                {
                    if (record.IsValid)
                    {
                        return record;
                    }
                }
                await Task.Delay(25, ct);
            }
            return null;
        }

        public async Task ConfigureSystemForTesting(int baudRate, IProgress<string> progress)
        {
            Progress = progress ?? new Progress<string>();

            _device.ClearStatusCounters();

            // Starts from a new configuration carrying only the application tag, so any setting
            // not changed below keeps the value a new SystemConfiguration holds.
            var systemConfiguration = new SystemConfiguration
            {
                ApplicationTag = _applicationTag
            };
            foreach (var port in PortUtilities.AllNHubPorts)
            {
                // Mini units skip the GNSS ports.
                if (IsMini && (port == PortIndex.GnssIn || port == PortIndex.GnssOut))
                {
                    continue;
                }
                if (PortUtilities.IsSerialOutput(port))
                {
                    systemConfiguration.GetPortConfig(port).BaudRate = baudRate;
                }
                else if (PortUtilities.IsSerialInput(port))
                {
                    // Inputs get their output mask cleared as well as the baud rate, while outputs
                    // only get the baud rate. Ports that are neither keep the values they were
                    // created with.
                    systemConfiguration.GetPortConfig(port).OutputMask = 0;
                    systemConfiguration.GetPortConfig(port).BaudRate = baudRate;
                }
            }
            await Report("Writing configuration...");
            // The blocking configuration write runs on the thread pool, so the caller's context
            // stays free while it completes.
            await Task.Run(() => _device.WriteConfiguration(systemConfiguration));
            await Report("Configuration written");
        }

        void Verify(int expected, int actual, string message)
        {
            if (expected != actual)
            {
                TestPassed = false;
                // Clears TestPassed before throwing, and the message reports the expected and
                // actual values.
                throw new TestFailureException("Test fail {0} - expect {1}, actual {2}", message, expected, actual);
            }
        }

        private bool TestPassed { get; set; }
    }
}
