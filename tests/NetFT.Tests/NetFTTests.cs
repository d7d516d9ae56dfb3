using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanmeRia;
using LanmeRia.Stubs;
using Xunit;

namespace LanmeRia.Tests
{
    ///<summary>
    /// Starts the sensor stand-in on an address of the tests' own, and a NetFT for it.
    ///</summary>
    public class SensorFixture : IDisposable
    {
        public static readonly IPAddress SENSOR_IP = IPAddress.Parse("127.0.0.2");
        public NetFTSensor Sensor = new NetFTSensor(SENSOR_IP);
        public NetFT NetFT;

        public SensorFixture()
        {
            Sensor.start();
            NetFT = new NetFT(SENSOR_IP);
        }

        public void Dispose()
        {
            Sensor.stop();
        }
    }

    [CollectionDefinition("Sensor")]
    public class SensorCollection : ICollectionFixture<SensorFixture>
    {
    }

    ///<summary>
    /// Reaches NetFT's protected page readers.
    ///</summary>
    public class PageReader : NetFT
    {
        public PageReader() : base(SensorFixture.SENSOR_IP)
        {
        }

        public void readPages()
        {
            Assert.Equal("Default", readTextBoxValue("config.htm", "cfgnam"));
            Assert.Equal("N", readSelectedComboBoxValue("config.htm", "cfgfu"));
            Assert.Equal("0", readCheckedRadioButtonValue("setting.htm", "setpke"));
            Assert.Equal("DS1001", readWebTableValue("setting.htm", "Serial Number:"));
            Assert.Equal("8", readAPIValue(CFGAPI, "setfltan"));

            // a prefix that does not end in '?' takes an '&' before the first input
            writeInputArray("config.cgi?cfgid=0", "cfgtfx", new float[] { 1.5f, 0, 0, 0, 0, 90 }, NUM_TRANSFORM_ELEMENTS);
            Assert.Equal("1.5", readTextBoxValue("config.htm", "cfgtfx0"));
            Assert.Equal(new[] { 1.5f, 0, 0, 0, 0, 90 }, readFloatTextBoxVector("config.htm", "cfgtfx", NUM_TRANSFORM_ELEMENTS));
            writeInputArray("setting.cgi?", "setbias", new short[] { 7, 8, 9, 10, 11, -12 }, 6);
            // The -12 checks that a negative bias survives the write and both the page and XML
            // readers.
            Assert.Equal(new[] { 7, 8, 9, 10, 11, -12 }, readInt32TextBoxVector("setting.htm", "setbias", 6));
            Assert.Equal(new[] { "7", "8", "9", "10", "11", "-12" }, readTextBoxArray("setting.htm", "setbias", 6));
            Assert.Equal(new[] { "7", "8", "9", "10", "11", "-12" }, readAPIArray(CFGAPI, "setbias"));
            writeInputArray("moncon.cgi?", "mce", new[] { 0, 1, 0, 1 }, 4);
            Assert.Equal(new[] { "0", "1", "0", "1" }, readRadioArray("moncon.htm", "mce", 4));

            writeInputArray("config.cgi?cfgid=0", "cfgtfx", new float[6], NUM_TRANSFORM_ELEMENTS);
            writeInputArray("setting.cgi?", "setbias", new short[6], 6);
            writeInputArray("moncon.cgi?", "mce", new int[4], 4);
        }

        public void readMissingFields()
        {
            // A page with a select that has no options, a select whose only option is not selected
            // and an unchecked radio button; none is named cfgfu or cfgnam.
            string page = "<select name=\"empty\"></select><select name=\"none\"><option>a</option></select>" +
                "<input type=\"radio\" name=\"off\" value=\"1\">";
            // A missing field throws FormatException, while a select that exists but has no
            // options gives an empty array rather than an error.
            Assert.Throws<FormatException>(() => getComboBoxOptions(page, "cfgfu"));
            Assert.Empty(getComboBoxOptions(page, "empty"));
            Assert.Throws<FormatException>(() => getSelectedComboBoxValue(page, "cfgfu"));
            Assert.Throws<FormatException>(() => getSelectedComboBoxValue(page, "none"));
            Assert.Throws<FormatException>(() => getTextBoxValue(page, "cfgnam"));
            // Assert.Throws requires the exact type, so an unchecked radio must throw a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => getCheckedRadioButtonValue(page, "off"));
            // The setting page's table has only Serial Number and MAC Address rows, so this label
            // is absent.
            Assert.Throws<FormatException>(() => readWebTableValue("setting.htm", "Part Number:"));
        }

        public void writeUnanswered()
        {
            // a page answers 200 and an unknown CGI 404: neither is the 302 of a write
            Assert.Throws<Exception>(() => writeInputArray("setting.htm?", "setbias", new short[6], 6));
            Assert.Throws<WebException>(() => writeInputArray("nosuch.cgi?", "setbias", new short[6], 6));
        }
    }

    [Collection("Sensor")]
    public class NetFTTests
    {
        private SensorFixture m_fixture;
        private NetFT nft;

        public NetFTTests(SensorFixture fixture)
        {
            m_fixture = fixture;
            // Every test uses this one NetFT, so anything set on it carries over between tests;
            // J02 changes credentials on a NetFT of its own.
            nft = fixture.NetFT;
            // a caller's culture may write decimals with a comma
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        }

        [Fact]
        public void J01_Connect()
        {
            NetFT connected = new NetFT(SensorFixture.SENSOR_IP);
            Assert.Equal("Default", connected.readXMLNodeValue("cfgAPI", "cfgnam"));
            Assert.Equal("FT1001", connected.readXMLNodeValue("calAPI", "calsn"));

            Stopwatch watch = Stopwatch.StartNew();
            Assert.ThrowsAny<Exception>(() => new NetFT(IPAddress.Parse("127.0.0.3")));
            Assert.True(watch.ElapsedMilliseconds >= 400, "two tries, each after a pause of 200 ms");
        }

        [Fact]
        public void J02_Credentials()
        {
            NetFT user = new NetFT(SensorFixture.SENSOR_IP);
            user.writeUserField1(2, "first");
            Assert.Equal("caluser", m_fixture.Sensor.LastUser);
            user.setUserNameAndPassword("operator", "secret");
            user.writeUserField1(2, "ua2");
            Assert.Equal("operator", m_fixture.Sensor.LastUser);
        }

        [Fact]
        public void J03_Identity()
        {
            // The serial number is the selected calibration's calsn, not the digital board's
            // DS1001 checked below.
            Assert.Equal("FT1001", nft.readSerialNumber());
            Assert.Equal("CAL-A-660", nft.readCalibrationType());
            Assert.Equal("2.1.0", nft.readFWRevision());
            Assert.Equal("C", nft.readDigitalHWRevision());
            Assert.Equal("DS1001", nft.readDigitalSerial());
            Assert.Equal("1.4", nft.readAnalogFWRevision());
            Assert.Equal("B", nft.readAnalogHWRevision());
            Assert.Equal("AS2002", nft.readAnalogueSerial());
            Assert.Equal("02:00:00:00:10:01", nft.readMAC());
            Assert.Equal("cal user a0", nft.readUserDefined1());
            Assert.Equal("cal user b0", nft.readUserDefined2());
        }

        [Fact]
        public void J04_Calibration()
        {
            Assert.Equal(new[] { "FT1001", "FT1002" }, nft.readAvailableCalibrations());
            Assert.Equal(0, nft.readSelectedCalibrationIndex());
            Assert.Equal("FT1001", nft.readSelectedCalibration());
            // Row 0 of calibration 0 is the first six of its 36 entries; entry k is 2 + c where k
            // is a multiple of 7 and 0.25 × (c + 1) elsewhere, so only k = 0 gives 2.
            Assert.Equal(new double[] { 2, 0.25, 0.25, 0.25, 0.25, 0.25 }, nft.readCalMatrix()[0]);
            nft.writeSelectedCalibration(0, 1);
            try
            {
                Assert.Equal(1, nft.readSelectedCalibrationIndex());
                Assert.Equal("FT1002", nft.readSelectedCalibration());
                // Row 1 holds entries 6 to 11 of calibration 1, where only k = 7 is a multiple of
                // 7, giving 3 in column 1 and 0.5 elsewhere.
                Assert.Equal(new double[] { 0.5, 3, 0.5, 0.5, 0.5, 0.5 }, nft.readCalMatrix()[1]);
                Assert.Equal(new[] { "32000", "32100", "32200", "32300", "32400", "32500" }, nft.readOffsets());
                Assert.Equal(new[] { "3", "3", "3", "4", "4", "4" }, nft.readGains());
                Assert.Equal("lbf", nft.readForceCalUnits());
                Assert.Equal("lbf-in", nft.readTorqueCalUnits());
            }
            finally
            {
                nft.writeSelectedCalibration(0, 0);
            }
            Assert.Equal("N", nft.readForceCalUnits());
        }

        [Fact]
        public void J05_ConfigurationRead()
        {
            Assert.Equal(new[] { "Default", "Light", "Spare" }, nft.readAvailableConfigurations());
            Assert.Equal(0, nft.readActiveConfiguration());
            Assert.Equal("Default", nft.readConfigurationName());
            Assert.Equal("N", nft.readForceUnits());
            Assert.Equal(2, nft.readForceUnitsIndex());
            Assert.Equal("N-m", nft.readTorqueUnits());
            Assert.Equal(3, nft.readTorqueUnitsIndex());
            // Counts per force and torque are 100 × (c + 1) and 1000 × (c + 1), which gives 100
            // and 1000 for configuration 0.
            Assert.Equal(100u, nft.readCountsPerForce());
            Assert.Equal(1000u, nft.readCountsPerTorque());
            // Configuration 1 alone has the lighter ratings; configurations 0 and 2 share these.
            Assert.Equal(new[] { 660f, 660, 1980, 60, 60, 60 }, nft.readMaxRatings());
            Assert.Equal(new[] { "lbf", "N", "klbf", "kN", "kgf", "gf" }, nft.readAvailableForceUnits());
            Assert.Equal(new[] { "lbf-in", "lbf-ft", "N-m", "N-mm", "kgf-cm", "kN-m" }, nft.readAvailableTorqueUnits());
            Assert.Equal(new[] { "in", "ft", "mm", "cm", "m" }, nft.readAvailableDistanceUnits());
            Assert.Equal(new[] { "degrees", "radians" }, nft.readAvailableAngleUnits());
        }

        [Fact]
        public void J06_ConfigurationWrite()
        {
            // Every write goes to configuration 2 while 0 stays active, so the name read next is
            // still Default.
            nft.writeConfigurationName(2, "Heavy Duty");
            // the zero-based unit indexes are sent shifted by one, as the form's codes
            nft.writeForceUnits(2, 3);
            nft.writeTorqueUnits(2, 5);
            // Distance unit 4 and angle unit 1 read back below as indexes 5 and 2, "m" and
            // "radians", by the same shift.
            nft.writeTransformInformation(2, 4, 1, new[] { 1.5f, 0, 0, 0, 0, 90 });
            nft.writeUserField1(2, "first");
            nft.writeUserField2(2, "second");
            Assert.Equal("Default", nft.readConfigurationName());
            nft.writeActiveConfiguration(2);
            try
            {
                Assert.Equal(2, nft.readActiveConfiguration());
                Assert.Equal("Heavy Duty", nft.readConfigurationName());
                Assert.Equal(4, nft.readForceUnitsIndex());
                Assert.Equal("kN", nft.readForceUnits());
                Assert.Equal(6, nft.readTorqueUnitsIndex());
                Assert.Equal("kN-m", nft.readTorqueUnits());
                Assert.Equal(new[] { 1.5f, 0, 0, 0, 0, 90 }, nft.readTransformValues());
                // The raw XML keeps a decimal point although the constructor sets a culture that
                // writes a comma.
                Assert.Equal("1.5;0;0;0;0;90", nft.readXMLNodeValue("cfgAPI", "cfgtfx"));
                Assert.Equal(5, nft.readTransformDistanceUnitsIndex());
                Assert.Equal("m", nft.readTransformDistanceUnits());
                Assert.Equal(2, nft.readTransformAngleUnitsIndex());
                Assert.Equal("radians", nft.readTransformAngleUnits());
                Assert.Equal("first", nft.readXMLNodeValue("cfgAPI", "cfgusra"));
                Assert.Equal("second", nft.readXMLNodeValue("cfgAPI", "cfgusrb"));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests find configuration 0 active
                // and named Spare again.
                nft.writeActiveConfiguration(0);
                nft.writeConfigurationName(2, "Spare");
            }
        }

        [Fact]
        public void J07_FilteringAndSampling()
        {
            Assert.Equal(new[] { "None", "Moving Average", "Low Pass" }, nft.readAvailableFilteringTypes());
            // The int and string overloads both set the filter type, which reads back as its code.
            nft.writeFilteringType(2);
            Assert.Equal("2", nft.readFilteringType());
            nft.writeFilteringType("0");
            Assert.Equal("0", nft.readFilteringType());
            nft.writePrebuiltLowpassFilter(9);
            Assert.Equal(9, nft.readPrebuiltLowpassFilterIndex());
            // Code 9 is named 1500 Hz; PrebuiltFilterCodesAreNamed checks further codes.
            Assert.Equal("1500 Hz", nft.readPrebuiltLowpassFilter());
            nft.writeFilteringAveragingNumber(16);
            Assert.Equal(16, nft.readFilteringAveragingNumber());
            nft.writeSamplingRate(500);
            Assert.Equal(500u, nft.readSamplingRate());
            nft.writePeaks("1");
            Assert.True(nft.readPeaksEnabled());
            nft.writePeaks("0");
            Assert.False(nft.readPeaksEnabled());

            nft.writeFilteringType(1);
            nft.writePrebuiltLowpassFilter(0);
            nft.writeFilteringAveragingNumber(8);
            nft.writeSamplingRate(1000);
        }

        [Fact]
        public void J08_BiasVector()
        {
            // Includes negative values and -32000, near the bottom of the short range.
            nft.writeBiasVector(new short[] { 1, -2, 300, -4, 5, -32000 });
            Assert.Equal(new short[] { 1, -2, 300, -4, 5, -32000 }, nft.readBiasVector());
            nft.writeBiasVector(new short[6]);
        }

        [Fact]
        public void J09_Communication()
        {
            // each on/off setting reads back as enabled, then as disabled
            void onOff(Action<string> write, Func<bool> read)
            {
                write("1");
                Assert.True(read());
                write("0");
                Assert.False(read());
            }
            // onOff writes 1 then 0, so every setting here ends disabled.
            onOff(v => nft.writeRDTEnabled(v == "1"), nft.readRDTEnabled);
            onOff(v => nft.writeFieldbusEnabled(v == "1"), nft.readFieldbusEnabled);
            onOff(v => nft.writeNetICEnabled(v == "1"), () => nft.readXMLNodeValue("cfgAPI", "comnetice") == "1");
            onOff(v => nft.writeDHCP(v == "1"), nft.readDHCPEnabled);
            onOff(nft.setDHCP, nft.readDHCPEnabled);
            onOff(nft.setEthernetInterface, nft.readEthernetIPEnabled);
            onOff(nft.setDeviceNetInterface, nft.readDeviceNetEnabled);
            onOff(nft.setQuickConnect, nft.readQuickConnectEnabled);
            onOff(nft.setMultiSync, nft.readMultiSynchEnabled);
            nft.writeRDTEnabled(true);

            nft.writeIPAddress(IPAddress.Parse("127.0.0.9"));
            Assert.Equal(IPAddress.Parse("127.0.0.9"), nft.readIPAddress());
            Assert.Equal("127.0.0.9", nft.getWebServerIP());
            nft.writeSubnetMask("255.255.0.0");
            Assert.Equal("255.255.0.0", nft.readSubnetMask());
            // writeSubnetMask takes a string and writeNetMask an IPAddress; both read back through
            // readSubnetMask.
            nft.writeNetMask(IPAddress.Parse("255.255.255.0"));
            Assert.Equal("255.255.255.0", nft.readSubnetMask());
            nft.writeDefaultGateway("127.0.0.253");
            Assert.Equal("127.0.0.253", nft.readDefaultGateway());
            nft.writeMultiUnitID("7");
            Assert.Equal("7", nft.readMultiUnitID());

            nft.writeIPAddress(SensorFixture.SENSOR_IP);
            nft.writeSubnetMask("255.0.0.0");
            nft.writeDefaultGateway("127.0.0.254");
            nft.writeMultiUnitID("0");
        }

        [Fact]
        public void J10_MonitorConditionsAndRelay()
        {
            // both conditions hold for every load
            nft.setOneMonitorCondition(1, 2, 0, 30000, "5");
            nft.setMonitorCondition(1, 1, 3, 1, -30000, "6");
            Assert.Equal(new[] { 1, 1 }, nft.getMonitorConditionsEnabled()[..2]);
            Assert.Equal(new[] { 2, 3 }, nft.getMonitorConditionsAxis()[..2]);
            Assert.Equal(new[] { 0, 1 }, nft.getMonitorConditionsComp()[..2]);
            Assert.Equal(new[] { 30000, -30000 }, nft.getMonitorConditionsValue()[..2]);
            Assert.Equal(new[] { "5", "6" }, nft.getMonitorConditionsOut()[..2]);
            nft.writeMonitorConditions("1");
            Assert.True(nft.readMonitorConditionsEnabled());
            Assert.Equal(3u, nft.readRunStat());
            nft.writeMonitorConditions("0");
            Assert.False(nft.readMonitorConditionsEnabled());
            // Turning monitoring off stops new latches but keeps the bits already set; only the
            // reset clears them.
            Assert.Equal(3u, nft.readRunStat());
            nft.resetRelayLatch();
            Assert.Equal(0u, nft.readRunStat());

            nft.writeRelayTrigger(true);
            Assert.True(nft.readRelayTrigger());
            nft.writeRelayBehavior(true);
            Assert.True(nft.readRelayBehavior());
            nft.writeRelayMomentaryOnTime(250);
            Assert.Equal(250, nft.readRelayMomentaryOnTime());
            // Puts back the relay defaults.
            nft.writeRelayTrigger(false);
            nft.writeRelayBehavior(false);
            nft.writeRelayMomentaryOnTime(100);
        }

        [Fact]
        public void J11_Streaming()
        {
            // startStreaming returns the UDP client the records arrive on; the timeout makes a
            // missing record fail the test instead of blocking it.
            UdpClient client = nft.startStreaming();
            client.Client.ReceiveTimeout = 2000;
            NetFTRDTData previous = nft.readStreamingSample(client);
            Assert.Equal(1u, previous.RDTSequence);
            for (int i = 0; i < 5; i++)
            {
                NetFTRDTData record = nft.readStreamingSample(client);
                Assert.Equal(previous.RDTSequence + 1, record.RDTSequence);
                Assert.True(record.FTSequence > previous.FTSequence);
                Assert.Equal(NetFT.NUM_FT_AXES, record.FTData.Length);
                previous = record;
            }
            nft.stopRDTOutput();
            client.Close();
        }

        [Fact]
        public void J12_Buffered()
        {
            nft.writeBufferedSize(6);
            Assert.Equal(6, nft.readBufferedSize());
            UdpClient client = nft.startBuffering();
            client.Client.ReceiveTimeout = 2000;
            NetFTRDTData[] records = nft.readBufferedSamples(client);
            nft.stopRDTOutput();
            client.Close();
            nft.writeBufferedSize(4);
            Assert.Equal(6, records.Length);
            for (int i = 0; i < records.Length; i++)
            {
                Assert.Equal(i + 1u, records[i].RDTSequence);
            }
        }

        [Fact]
        public void J13_OneSample()
        {
            // A single request gets one record, numbered 1 as the first of its command.
            NetFTRDTData record = nft.readOneSample();
            Assert.Equal(1u, record.RDTSequence);
            Assert.Equal(NetFT.NUM_FT_AXES, record.FTData.Length);
        }

        [Fact]
        public void J14_TcpForceTorque()
        {
            nft.OpenTCPInterface();
            // Element 0 is the status word and 1 to 6 the axes; with no zero taken, axis i reads
            // (i + 1) × 500 plus the sample count mod 50: 500 to 549 for axis 0, 3000 to 3049 for
            // axis 5.
            short[] reading = nft.SendTCPReadFTCommand(0, false, false);
            Assert.InRange(reading[1], 500, 549);
            Assert.InRange(reading[6], 3000, 3049);
            Assert.Equal(new short[6], nft.SendTCPReadFTCommand(0, false, true)[1..]);

            // Axis 0 above -30000 holds for any biased reading, so once monitoring is on, the next
            // sample latches a status bit.
            nft.setOneMonitorCondition(1, 0, 1, -30000, "1");
            nft.writeMonitorConditions("1");
            Assert.NotEqual(0, nft.SendTCPReadFTCommand(0, false, false)[0]);
            nft.writeMonitorConditions("0");
            // The latched bit stays after monitoring is off.
            Assert.NotEqual(0, nft.SendTCPReadFTCommand(0, false, false)[0]);
            Assert.Equal(0, nft.SendTCPReadFTCommand(0, true, false)[0]);
            Assert.Equal(0, nft.SendTCPReadFTCommand(0, false, false)[0]);
        }

        [Fact]
        public void J15_Maintenance()
        {
            string mac = nft.readMAC();
            nft.writeMACAddress("02:00:00:00:AA:BB");
            Assert.Equal("02:00:00:00:AA:BB", nft.readMAC());

            // The identity matrix is checked over all six axes by NUM_STRAIN_GAUGES columns; the
            // analog reset then brings back calibration 0's entry of 2.
            nft.writeIdentityCalMatrix();
            double[][] matrix = nft.readCalMatrix();
            for (int i = 0; i < NetFT.NUM_FT_AXES; i++)
            {
                for (int j = 0; j < NetFT.NUM_STRAIN_GAUGES; j++)
                {
                    Assert.Equal(i == j ? 1 : 0, matrix[i][j]);
                }
            }
            nft.resetAnalogEEPROM();
            Assert.Equal(2, nft.readCalMatrix()[0][0]);

            nft.writeConfigurationName(0, "Changed");
            nft.writeSubnetMask("255.255.255.128");
            // After this reset the configuration name is back to Default, but the MAC address and
            // network settings written before it are expected to survive.
            nft.resetDigitalEEPROM();
            Assert.Equal("Default", nft.readConfigurationName());
            Assert.Equal("02:00:00:00:AA:BB", nft.readMAC());
            Assert.Equal("255.255.255.128", nft.readSubnetMask());
            Assert.Equal(SensorFixture.SENSOR_IP, nft.readIPAddress());
            Assert.False(nft.readDHCPEnabled());
            // Puts back the MAC address and subnet mask read or set before.
            nft.writeMACAddress(mac);
            nft.writeSubnetMask("255.0.0.0");

            // the reset restarts the sensor's sample counter
            Assert.True(nft.readOneSample().FTSequence > 1);
            nft.resetNetFT();
            Thread.Sleep(500);
            Assert.Equal(1u, nft.readOneSample().FTSequence);
        }

        [Fact]
        public void J16_PageReaders()
        {
            new PageReader().readPages();
            // doSensorWebRequest returns the raw response, disposed by using; the monitor page
            // answers 200.
            using (HttpWebResponse response = nft.doSensorWebRequest("http://" + SensorFixture.SENSOR_IP + "/moncon.htm"))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
        }

        [Fact]
        public void PageWithoutTheFieldAskedFor()
        {
            new PageReader().readMissingFields();
        }

        [Fact]
        public void CgiWriteNotAnsweredWith302Throws()
        {
            new PageReader().writeUnanswered();
        }

        [Fact]
        public void PrebuiltFilterCodesAreNamed()
        {
            // Code 13 is expected to read as No Filter, as code 0 does.
            string[] names = { "No Filter", "838 Hz", "5 Hz", "1500 Hz", "3000 Hz", "No Filter" };
            int[] codes = { 0, 1, 8, 9, 12, 13 };
            for (int i = 0; i < codes.Length; i++)
            {
                nft.writePrebuiltLowpassFilter(codes[i]);
                Assert.Equal(names[i], nft.readPrebuiltLowpassFilter());
            }
            nft.writePrebuiltLowpassFilter(0);
        }

        [Fact]
        public void NoRdtOutputWhileDisabled()
        {
            nft.writeRDTEnabled(false);
            try
            {
                Assert.Throws<SocketException>(() => nft.readOneSample());
            }
            finally
            {
                nft.writeRDTEnabled(true);
            }
            // Once RDT is enabled again, a new request is numbered from 1.
            Assert.Equal(1u, nft.readOneSample().RDTSequence);
        }
    }
}
