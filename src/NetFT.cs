using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace LanmeRia
{
    public class NetFT
    {
        protected const string CFGAPI = "cfgAPI";
        protected const string CALAPI = "calAPI";

        protected const string MANUF_CGI = "manuf.cgi?";

        private const string DEFAULT_CAL_USER = "caluser";
        private const string DEFAULT_CAL_PASSWORD = "<PASSWORD>";


        public const int NUM_FT_AXES = 6;
        public const int NUM_STRAIN_GAUGES = 6;
		// The command is always 8 bytes long in this documentation:
		internal const int RDT_COMMAND_LENGTH = 8;
        private const int SAMPLE_WAIT = 100;
        public const int NUM_TRANSFORM_ELEMENTS = 6;

        //Filename for config HTML
        private const string CONFIG_PAGE = "config.htm";
        protected const string USER_PREBUILT_FILTER = "setuserfilter";

        //filename for setting HTML for user            
        private const string USER_PAGE = "setting.htm";    // The new Net F/T name
        private const string USER_CGI = "setting.cgi?";   // The new Net F/T name

        //Form input names
        public const string USER_CONFIGURATION_SELECT = "setcfgsel";
        public const string USER_FILTER_SELECT = "setflt";
        public const string USER_AVERAGINGNUMBER_INPUT = "setfltan";
        public const string USER_PEAKSENABLE_RADIO = "setpke";
        public const string COMM_SAMPLINGRATE_INPUT = "comrdtrate";
        public const string USER_BIAS_INPUT_PREFIX = "setbias";
        public const string USER_MONITORENABLE_RADIO = "setmce";

        //Config.htm Names
        public const string CONFIG_FORCEUNITS_LISTBOX = "cfgfu";
        public const string CONFIG_TORQUEUNITS_LISTBOX = "cfgtu";
        public const string CONFIG_DISTUNITS_LISTBOX = "cfgtdu";
        public const string CONFIG_ANGLEUNITS_LISTBOX = "cfgtau";
        public const string CONFIG_ACTIVECONFIG_INPUT = "cfgid";
        public const string CONFIG_CALSELECT_COMBOBOX = "cfgcalsel";
        public const string CONFIG_NAME_TEXTBOX = "cfgnam";
        public const string CONFIG_CGI = "config.cgi?";
        public const string CONFIG_TRANSFORMVALUES_PREFIX = "cfgtfx";

        //Comm.htm Names
        private const string COMMUNICATION_PAGE = "comm.htm";	// The new Net F/T sets NetIC & RDT Comm in one Comm Page
        private const string COMMUNICATION_CGI = "comm.cgi?";
        public const string COMMUNICATION_RDT_ENABLED_INPUT = "comrdte";
        public const string COMMUNICATION_NETIC_ENABLED_INPUT = "comnetice";
        public const string COMMUNICATION_BUFFERSIZE_INPUT = "comrdtbsiz";
        public const string COMMUNICATION_FIELDBUS_INPUT = "fieldbusenabled";

        //MonitorRelay.htm Names
        private const string MONITOR_RELAY_PAGE = "moncon.htm";
        private const string MONITOR_RELAY_CGI = "moncon.cgi?";


        private IPAddress m_ipaNetFT;
        private CredentialCache m_CredentialCache;
        private bool m_bAuthenticate = false;
        private TcpClient m_tcp = null;

        // Settings names: *********************************************************
        private string CAL_SN = "calsn";                                       // *
        private string CAL_PN = "calpn";                                       // *
        private string CAL_MTX = "calmtx";                                     // *
        private string sCAL_FU = "scalfu";                                     // *
        private string sCAL_TU = "scaltu";                                     // *
        private string CAL_GGN = "calggn";                                     // *
        private string CAL_GOF = "calgof";                                     // *
        private string CAL_USRA = "calusra";                                   // *
        private string CAL_USRB = "calusrb";                                   // *
        private string RUN_STAT = "runstat";
        private string CFG_NAM = "cfgnam";                                     // *
        private string CFG_CALSEL = "cfgcalsel";                               // *
        private string CFG_CALSN = "cfgcalsn";                                 // *
        private string CFG_FU = "cfgfu";                                       // *
        private string sCFG_FU = "scfgfu";                                     // *
        private string CFG_TU = "cfgtu";                                       // *
        private string sCFG_TU = "scfgtu";                                     // *
        private string CFG_TFX = "cfgtfx";                                     // *
        private string CFG_TDU = "cfgtdu";                                     // *
        private string sCFG_TDU = "scfgtdu";                                   // *
        private string CFG_TAU = "cfgtau";                                     // *
        private string sCFG_TAU = "scfgtau";                                   // *
        private string CFG_CPF = "cfgcpf";                                     // *
        private string CFG_CPT = "cfgcpt";                                     // *
        private string CFG_MR = "cfgmr";                                       // *
        private string SET_CFGSEL = "setcfgsel";                               // *
        private string SET_FLT = "setflt";                                     // *
        private string SET_FLTAN = "setfltan";                                 // *
        private string SET_PKE = "setpke";                                     // *
        private string SET_MCE = "setmce";                                     // *
        private string SET_BIAS = "setbias";                                   // *
        private string MCE = "mce";                                            // *
        private string MCX = "mcx";                                            // *
        private string MCC = "mcc";                                            // *
        private string MCV = "mcv";                                            // *
        private string MCO = "mco";                                            // *
        private string MC_RELAY_TRIGGER = "mcandcodes";                        // *
        private string MC_RELAY_BEHAVIOR = "mcfloating";                       // *
        private string MC_RELAY_ONTIME = "mcresettime";                        // *
        private string SET_USERFILTER = "setuserfilter";                       // *
        private string COM_NETIP = "comnetip";                                 // *
        private string COM_NETMSK = "comnetmsk";                               // *
        private string COM_NETGW = "comnetgw";                                 // *
        private string COM_NETDHCP = "comnetdhcp";                             // *
        private string COM_EIPE = "comeipe";                                   // *
        private string COM_DNE = "comdnte";                                    // *
        private string COM_DNTQCE = "comdntqce";                               // *
        private string COM_RDTE = "comrdte";                                   // *
        private string COM_RDTMSYN = "comrdtmsyn";                             // *
        private string COM_RDTMUID = "comrdtmuid";                             // *
        private string COM_RDTBSIZ = "comrdtbsiz";                             // *
        private string COM_FIELDBUS = "fieldbusenabled";                       // *
        protected string MFG_DIGREV = "mfgdigrev";                             // *
        protected string MFG_DIGSN = "mfgdigsn";                               // *
        protected string MFG_DIGHWA = "mfgdighwa";                             // *
        private string MFG_DIGVER = "mfgdigver";                               // *
        protected string MFG_ANAREV = "mfganarev";                             // *
        private string MFG_ANAFW = "mfganafw";                                 // *
        protected string MFG_ANASN = "mfganasn";                               // *

        private string NETFTCFGAPI = "netftapi2.xml";
        private string NETFTCALAPI = "netftcalapi.xml";
        private XmlDocument cfgAPI = new XmlDocument();
        private XmlDocument calAPI = new XmlDocument();
        private bool outDatedCache = true;

        public NetFT(IPAddress ipa)
        {
            m_ipaNetFT = ipa;
            updateAPIs();
        }

        public void updateAPIs()
        {
            // Both XML API documents are cached until a CGI write or readRunStat marks them stale;
            // after that, every lookup reloads both.
            if (!outDatedCache) return;
            int tryCount = 0;
            Exception e = null;
            // Two attempts are made in total; if both fail, the last exception is rethrown, and
            // the cache stays marked stale.
            while (tryCount < 2)
            {
                try
                {
                    // The sensor needs time between the two back-to-back requests, so the pause
                    // runs before every attempt, including the first.
                    System.Threading.Thread.Sleep(200); // Uhg.. But it takes time for the FT to receive both requests..
                    string strCfgURL = "http://"+m_ipaNetFT+"/"+NETFTCFGAPI;
                    string strCalURL = "http://" + m_ipaNetFT + "/" + NETFTCALAPI;
                    cfgAPI.Load(new StringReader(readWebPageText(strCfgURL)));
                    calAPI.Load(new StringReader(readWebPageText(strCalURL)));
                    // The cache is marked fresh only after both documents load, so if the second
                    // load fails, the next call fetches both again.
                    outDatedCache = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception reading Net F/T APIs: " + ex.Message +
                        "\nStack Trace: \n" + ex.StackTrace);
                    e = ex;
                    tryCount++;
                    continue;
                }
                return;
            }
            throw e;
        }
        /// <summary>
        /// Only CFGAPI and CALAPI are recognized, and any other name gives null; a tag missing from
        /// the document also gives null, so callers that read InnerText then throw
        /// NullReferenceException.
        /// </summary>
        private XmlNode getXmlNodeByTagName(string theDoc, string tagName)
        {
            updateAPIs();
            switch (theDoc)
            {
                case (CFGAPI):
                    {
                        XmlNodeList nodelist = cfgAPI.GetElementsByTagName(tagName);
                        // Only the first element with the tag is used; any later duplicates are
                        // ignored.
                        return nodelist[0];
                    }
                case (CALAPI):
                    {
                        XmlNodeList nodelist = calAPI.GetElementsByTagName(tagName);
                        return nodelist[0];

                    }
                default:
                    return null;
            }
        }
        public int readBufferedSize()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_RDTBSIZ);
            // The text must be a plain integer, or int.Parse throws.
            return int.Parse(thisnode.InnerText);
        }

        public void writeBufferedSize(int iNewBufferSize)
        {
            this.writeCommunicationValue(COMMUNICATION_BUFFERSIZE_INPUT, iNewBufferSize.ToString());
        }
      
        ///<summary>
        /// Sets username and password credentials for a NetFT sesnor.
        ///
        ///This must be called or else the NetFT Class will use default values for
        ///each of the sensors.
        ///</summary>
        ///<param name="strUsername">Standard NetFT Username</param>
        ///<param name="strPassword">Standard NetFT Password</param>

        public void setUserNameAndPassword(string strUsername, string strPassword)
        {
            m_CredentialCache = new System.Net.CredentialCache();
            m_CredentialCache.Add(new System.Uri(WebServerRoot), "Basic", new System.Net.NetworkCredential(strUsername, strPassword));
            m_bAuthenticate = true;
        }

        ///<summary>
        /// Returns the root URL of teh NetFT (where all web pages can be found)
        ///</summary>

        protected string WebServerRoot
        {
            get
            {
                return "http://" + m_ipaNetFT.ToString() + "/";
            }
        }

        ///<summary>
        /// IP Address of the NetFT
        ///</summary>

        public IPAddress SensorIP
        {
            get
            {
                return m_ipaNetFT;
            }
        }

        ///<summary>
        /// Writes a calibration to a specified config
        ///</summary>

        public void writeSelectedCalibration(int iConfigIndex, int iCalibrationIndex)
        {
            writeConfigurationValue(iConfigIndex, CONFIG_CALSELECT_COMBOBOX, iCalibrationIndex.ToString());
        }

        ///<summary>
        /// This guy writes force units
        ///</summary>
        
        public void writeForceUnits(int iConfigIndex, int iForceUnitIndex)
        {
            // The web form's unit list is one-based, so the caller's zero-based index is shifted
            // up by one; for example, 0 is sent as "1".
            iForceUnitIndex++;
            writeConfigurationValue(iConfigIndex, CONFIG_FORCEUNITS_LISTBOX, iForceUnitIndex.ToString());
        }

        public void writeTorqueUnits(int iConfigIndex, int iTorqueUnitIndex)
        {
            iTorqueUnitIndex++;
            writeConfigurationValue(iConfigIndex, CONFIG_TORQUEUNITS_LISTBOX, iTorqueUnitIndex.ToString());
        }

        public void writeTransformInformation(int iConfigIndex, int iDistanceUnitIndex, int iAngleUnitIndex, float[] afTransformValues)
        {
            // Distance and angle unit indexes are shifted from zero-based to the form's one-based
            // values, in the same way as force and torque units.
            iDistanceUnitIndex++;
            iAngleUnitIndex++;
            string uriString = CONFIG_CGI + CONFIG_ACTIVECONFIG_INPUT + "=" + iConfigIndex.ToString() +
                "&" + CONFIG_DISTUNITS_LISTBOX + "=" + iDistanceUnitIndex.ToString() +
                "&" + CONFIG_ANGLEUNITS_LISTBOX + "=" + iAngleUnitIndex.ToString();
            // afTransformValues must hold at least NUM_TRANSFORM_ELEMENTS (6) values, or indexing
            // throws.
            for (int i = 0; i < NUM_TRANSFORM_ELEMENTS; i++)
            {
                uriString += "&" + CONFIG_TRANSFORMVALUES_PREFIX + i.ToString() + "=" + afTransformValues[i].ToString(CultureInfo.InvariantCulture);
            }
            writeSensorCGIValue(uriString);
        }

        ///<summary>
        /// Open a socket and send a request for the NetFT to begin streaming buffered data.
        ///</summary>

        public UdpClient startBuffering()
        {
            UdpClient udpcReceiveData;

            // Start receiving data
            udpcReceiveData = new UdpClient();

            // The UdpClient is not bound before the send, so the command's send binds it to an
            // ephemeral port; the caller keeps this client to receive the buffered data on that
            // same port.
            NetFTRDTCommand cmdStartBuffering = new NetFTRDTCommand(
                NetFTRDTCommand.CommandMode.BUFFERED, 
                0);
            cmdStartBuffering.sendCommandToNetFT(udpcReceiveData, m_ipaNetFT);
            return udpcReceiveData;
        }

        ///<summary>
        /// Send a request for streaming data.  The class will receive "infinite" streaming data until stopRDTOutput()
        /// is called.
        ///</summary>
        public UdpClient startStreaming()
        {
            UdpClient udpcReceiveData;

            // Start receiving data
            udpcReceiveData = new UdpClient();

            // The same client that sent the start command must be used for reads, because the
            // sensor replies to the sender's port; the caller owns it and must stop the output and
            // dispose it.
            NetFTRDTCommand cmdStartStreaming = new NetFTRDTCommand(
                NetFTRDTCommand.CommandMode.FAST,
                0);
            cmdStartStreaming.sendCommandToNetFT(udpcReceiveData, m_ipaNetFT);
            return udpcReceiveData;
        }

        ///<summary>
        /// Sends command to UDP RDT server to stop sending data
        ///</summary>

        public void stopRDTOutput()
        {
            // A fresh, unbound client sends the stop command; the stop is addressed to the sensor,
            // so it does not need to come from the streaming socket.
            UdpClient udpcSendStop = new UdpClient();

            NetFTRDTCommand cmdStopOutput = new NetFTRDTCommand(
                NetFTRDTCommand.CommandMode.STOP,
                0);
            cmdStopOutput.sendCommandToNetFT(udpcSendStop, m_ipaNetFT);
            udpcSendStop.Close();
        }

        ///<summary>
        /// Reads samples of streaming mode from the NetFT
        ///</summary>

        public NetFTRDTData readStreamingSample(UdpClient udpcReadData)
        {
            return NetFTRDTData.receive(udpcReadData);
        }

        ///<summary>
        /// Reads buffered data from the NetFT
        ///</summary>

        public NetFTRDTData[] readBufferedSamples(UdpClient udpcReadBufferedData)
        {
            return NetFTRDTData.receiveBuffered(udpcReadBufferedData);
        }

        ///<summary>
        /// Reads a single sample from the NetFT.
        ///
        /// This function sends a request to the NetFT, and then it reads the next incoming
        /// sample.  This sample is not guaranteed to have been sampled during or after
        /// the current time, as data is constantly being read by the NetFT sensor; therefore
        /// it could have been sampled prior to the call.
        ///</summary>

        public NetFTRDTData readOneSample()
        {
            using UdpClient udpcReadSample = new UdpClient();
            // The receive timeout is SAMPLE_WAIT (100 ms); if no reply arrives in that time, the
            // receive fails instead of blocking.
            udpcReadSample.Client.ReceiveTimeout = SAMPLE_WAIT;

            // SLOW mode with a count of 1 asks for exactly one sample; the client is closed on return.
            NetFTRDTCommand cmdOneSample = new NetFTRDTCommand(
                NetFTRDTCommand.CommandMode.SLOW,
                1);
            cmdOneSample.sendCommandToNetFT(udpcReadSample, m_ipaNetFT);
            return (NetFTRDTData.receive(udpcReadSample));
        }

        ///<summary>
        /// Returns the number of counts per force unit.
        ///</summary> 
        public uint readCountsPerForce()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_CPF);
            return uint.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the number of counts per torque unit.
        ///</summary> 
        public uint readCountsPerTorque()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_CPT);
            return uint.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns whether or not peaks are enabled.
        ///</summary> 
        public bool readPeaksEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_PKE);
            string results = thisnode.InnerText;
            // Any value other than 0 counts as enabled.
            if (int.Parse(results) == 0) return false;
            else return true;
        }

        ///<summary>
        /// Returns whether or not monitor conditions are enabled.
        ///</summary> 
        public bool readMonitorConditionsEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_MCE);
            string results = thisnode.InnerText;
            if (int.Parse(results) == 0) return false;
            else return true;
        }


        ///<summary>
        /// Returns the serial number of the calibration that is being used.
        ///</summary> 

        public string readSerialNumber()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_SN);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the force units that are being used.
        ///</summary> 

        public string readForceCalUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, sCAL_FU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the torque units which are being used.
        ///</summary> 
        public string readTorqueCalUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, sCAL_TU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the name of the calibration that is being used.
        ///</summary> 
        public string readCalibrationType()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_PN);
            return thisnode.InnerText;
        }

        protected string readAPIValue(string api, string node)
        {
            return getXmlNodeByTagName(api, node).InnerText;
        }

        protected string[] readAPIArray(string api, string node)
        {
            return readAPIValue(api, node).Split(';');
        }

        /// <summary>
        /// Reads something from a table on the website
        /// </summary>
        /// <param name="strPage"></param>
        /// <param name="strValueName"></param>
        /// <returns></returns>

        protected string readWebTableValue(string strPage, string strValueName)
        {
            string strPageText = readWebPageText(WebServerRoot + strPage);
            return getWebTableValue(strPageText, strValueName);
        }

        public string readFWRevision()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_DIGVER);
            return thisnode.InnerText;
        }


        /// <summary>
        /// Gets digital hardware revision
        /// </summary>
        /// <returns></returns>
        public string readDigitalHWRevision()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_DIGREV);
            return thisnode.InnerText;
        }

        protected string getWebTableValue(string strPageText, string strValueName)
        {
            string strStartTag;
            // On the firmware row, the value cell's opening tag carries attributes, so the match
            // stops at "<td" without the closing ">".
            if (strValueName.Contains("Firmware Version:"))
            {
                strStartTag = strValueName + "</td><td";
            }
            else
            {
                strStartTag = strValueName + "</td><td>";
            }
            string strEndTag = "</td>";

            // If IndexOf returns -1, the start index ends up at Length - 1, which is below Length,
            // and that is what the not-found check relies on.
            int iStartIndex = strPageText.IndexOf(strStartTag) + strStartTag.Length;
            

            if (iStartIndex < strStartTag.Length)
            {
                throw new FormatException(strValueName + " not found in web form code.\n\nWeb form text: \n" + strPageText);
            }

            strPageText = strPageText.Substring(iStartIndex);
            // If no closing "</td>" follows the value, IndexOf returns -1 and Substring throws.
            strPageText = strPageText.Substring(0, strPageText.IndexOf(strEndTag));
            return strPageText;
        }

        public string readAnalogFWRevision()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_ANAFW);
            return thisnode.InnerText;
        }

        public string readAnalogHWRevision()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_ANAREV);
            return thisnode.InnerText;
        }

        public string readAnalogueSerial()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_ANASN);
            return thisnode.InnerText;
        }

        /// <summary>
        /// Returns the serial number of the digital board.
        /// </summary>
        /// <returns></returns>
        public string readDigitalSerial()
        {
            return readXMLNodeValue(CFGAPI, MFG_DIGSN);
        }
        public string readMAC()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MFG_DIGHWA);
            return thisnode.InnerText;

        }

        ///<summary>
        /// Returns name of current configuration that is being used.
        ///</summary> 
        public string readConfigurationName()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_NAM);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns RUNSTAT variable (STD_STALE == RDT_STALE).
        ///</summary> 
        public uint readRunStat()
        {
            // RUNSTAT is always re-fetched, so the cache is flagged stale before the lookup
            // reloads both XML documents.
            outDatedCache = true; // reading this variable must update the cache
            return
                uint.Parse(getXmlNodeByTagName(CFGAPI, RUN_STAT).InnerText.Substring(2),
                    System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        ///<summary>
        /// Returns the force units which are used in the current configuration.
        ///</summary> 

        public string readForceUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, sCFG_FU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the torque units which are used in the current configuration.
        ///</summary> 

        public string readTorqueUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, sCFG_TU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the first user-defined string.
        ///</summary> 

        public string readUserDefined1()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_USRA);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the second user-defined string.
        ///</summary> 

        public string readUserDefined2()
        {
            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_USRB);
            return thisnode.InnerText;
        }


        ///<summary>
        /// Returns the transform distance units which are used in the current configuration.
        ///</summary> 

        public string readTransformDistanceUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, sCFG_TDU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns the transform angle units which are used in the current configuration.
        ///</summary> 

        public string readTransformAngleUnits()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, sCFG_TAU);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Returns values of the transform to be applied.
        ///</summary> 

        public float[] readTransformValues()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_TFX);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            float[] results = new float[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = float.Parse(astrValues[i], CultureInfo.InvariantCulture);
            }
            return results;
        }

        ///<summary>
        /// Reads available force units
        ///</summary> 
        public string[] readAvailableForceUnits()
        {
            return readComboBoxOptions(CONFIG_PAGE, CONFIG_FORCEUNITS_LISTBOX);
        }

        ///<summary>
        /// Reads available torque units.
        ///</summary> 
        public string[] readAvailableTorqueUnits()
        {
            return readComboBoxOptions(CONFIG_PAGE, CONFIG_TORQUEUNITS_LISTBOX);
        }

        ///<summary>
        /// Reads available distance units for transform.
        ///</summary> 
        public string[] readAvailableDistanceUnits()
        {
            return readComboBoxOptions(CONFIG_PAGE, CONFIG_DISTUNITS_LISTBOX);
        }

        ///<summary>
        /// Returns the current configuration.
        ///</summary> 
        public int readActiveConfiguration()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_CFGSEL);
            return int.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the calibration which is currently being used.
        ///</summary> 

        public string readSelectedCalibration()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_CALSN);
            return thisnode.InnerText;
        }
        
		///<summary>
        /// Reads available calibrations
        ///</summary> 
        public string[] readAvailableCalibrations()
        {
            return readComboBoxOptions(CONFIG_PAGE, CONFIG_CALSELECT_COMBOBOX);
        }

        ///<summary>
        /// Returns all of the selectable angle units.
        ///</summary> 

        public string[] readAvailableAngleUnits()
        {
            return readComboBoxOptions(CONFIG_PAGE, CONFIG_ANGLEUNITS_LISTBOX);
        }

        protected string[] readComboBoxOptions(string strPage, string strComboBoxName)
        {
            string strPageText = readWebPageText(WebServerRoot + strPage);
            return getComboBoxOptions(strPageText, strComboBoxName);
        }
        
        protected string[] getComboBoxOptions(string strPageText, string strComboBoxName)
        {
            // The select-box name is inserted into the pattern unescaped, so regex metacharacters
            // in the name would change the pattern.
            Regex regSelectBox = new Regex(
                "<\\s*select[^>]*name\\s*=\\s*\"" + strComboBoxName + "\"[^>]*>"+
                "((?:\\s*<option[^>]*>[^<]*</option\\s*>\\s*)*)</select[^>]*>");
            Match matchSelectBox = regSelectBox.Match(strPageText);
            if (!matchSelectBox.Success)
            {
                throw new FormatException("No match for listbox with name " + strComboBoxName + ".\n\nHTML Code:\n" + strPageText);
            }
            Regex regOptions = new Regex("<\\s*option[^>]*>([^<]*)</option\\s*>");
            // The matches are counted first so the array can be sized exactly, then the match
            // chain is walked a second time from its start to fill it; an empty select box gives
            // an empty array.
            Match matchOption = regOptions.Match(matchSelectBox.Value);
            Match matchTemp = matchOption;
            int iCount = 0;
            while (matchTemp.Success)
            {
                iCount++;
                matchTemp = matchTemp.NextMatch();
            }
            string[] results = new string[iCount];
            for (iCount = 0; iCount < results.Length; iCount++)
            {
                results[iCount] = matchOption.Groups[1].Value;
                matchOption = matchOption.NextMatch();
            }
            return results;
        }

        /// <summary>
        /// Returns a vector consisting of the numbers contained in the specific text boxes.  A number in the array
        /// may be null if the repsective textbox does not contain a floating point number.
        /// </summary>
        /// <param name="strPage">HTML page containing the setting boxes.</param>
        /// <param name="strPrefix">The common prefix of the input fields, e.g. cfgtfx</param>
        /// <param name="iNumElements">The number of elements to read</param>
        /// <returns>An </returns>
        protected float[] readFloatTextBoxVector(string strPage, string strPrefix, int iNumElements)
        {
            string[] astrElements = readTextBoxArray(strPage, strPrefix, iNumElements);
            float[] aflResults = new float[iNumElements];
            for (int i = 0; i < iNumElements; i++)
            {
                aflResults[i] = float.Parse(astrElements[i], CultureInfo.InvariantCulture);
            }
            return aflResults;
        }

        protected int[] readInt32TextBoxVector(string strPage, string strPrefix, int iNumElements)
        {
            string[] astrElements = readTextBoxArray(strPage, strPrefix, iNumElements);
            int[] aiResults = new int[iNumElements];
            for (int i = 0; i < iNumElements; i++)
            {
                aiResults[i] = int.Parse(astrElements[i], System.Globalization.NumberStyles.Any);
            }
            return aiResults;
        }

        protected void writeInputArray(string strCGIPageURIPrefix, string strInputPrefix, Array a, int iNumElements)
        {
            string strURI = strCGIPageURIPrefix;
            // "&" is added only when the prefix does not already end in "?"; for example,
            // "setting.cgi?" becomes "setting.cgi?setbias0=...".
            if (strURI.Length != strURI.LastIndexOf("?") + 1)
            {
                strURI += "&"; //?input=value&input2=value&... (allow trailing & for compatability
            }
            // Element 0 is always written, so `a` must be non-empty, and it must hold at least
            // iNumElements values.
            strURI += strInputPrefix + "0=" + Convert.ToString(a.GetValue(0), CultureInfo.InvariantCulture);
            for (int i = 1; i < iNumElements; i++)
            {
                strURI += "&" + strInputPrefix + i.ToString() + "=" + Convert.ToString(a.GetValue(i), CultureInfo.InvariantCulture);
            }
            writeSensorCGIValue(strURI);
        }

        protected string[] readTextBoxArray(string strPage, string strTextBoxPrefix, int iNumElements)
        {
            string strWebText = readWebPageText(WebServerRoot + strPage);
            string[] results = new string[iNumElements];
            for (int i = 0; i < iNumElements; i++)
            {
                results[i] = getTextBoxValue(strWebText,
                    strTextBoxPrefix + i.ToString());
            }
            return results;
        }

        protected string[] readRadioArray(string strPage, string strRadioButtonPrefix, int iNumElements)
        {
            string strWebText = readWebPageText(WebServerRoot + strPage);
            string[] results = new string[iNumElements];
            for (int i = 0; i < iNumElements; i++)
            {
                results[i] = getCheckedRadioButtonValue(strWebText, strRadioButtonPrefix + i.ToString());
            }
            return results;
        }

		///<summary>
        /// Reads the settings for all 4 of the Relay Monitor Conditions.  The Monitor Conditions turn digital pins 
        /// from low to high when certain sensed values exceed or fall below a designated threshold value.
        ///</summary> 
        public int[] getMonitorConditionsEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MCE);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            int[] results = new int[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = int.Parse(astrValues[i]);
            }
            return results;
        }//getMonitorConditionsEnabled()

        ///<summary>
        /// Reads the settings for all 4 of the Relay Monitor Conditions.  The Monitor Conditions turn digital pins 
        /// from low to high when certain sensed values exceed or fall below a designated threshold value.
        ///</summary> 
        public int[] getMonitorConditionsAxis()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MCX);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            int[] results = new int[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = int.Parse(astrValues[i]);
            }
            return results;
        }//getMonitorConditionsAxis()

        ///<summary>
        /// Reads the settings for all 4 of the Relay Monitor Conditions.  The Monitor Conditions turn digital pins 
        /// from low to high when certain sensed values exceed or fall below a designated threshold value.
        ///</summary> 
        public int[] getMonitorConditionsComp()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MCC);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            int[] results = new int[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = int.Parse(astrValues[i]);
            }
            return results;
        }//getMonitorConditionsComp()

        ///<summary>
        /// Reads the settings for all 4 of the Relay Monitor Conditions.  The Monitor Conditions turn digital pins 
        /// from low to high when certain sensed values exceed or fall below a designated threshold value.
        ///</summary> 
        public int[] getMonitorConditionsValue()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MCV);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            int[] results = new int[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = int.Parse(astrValues[i]);
            }
            return results;
        }//getMonitorConditionsValue()

        ///<summary>
        /// Reads the settings for all 4 of the Relay Monitor Conditions.  The Monitor Conditions turn digital pins 
        /// from low to high when certain sensed values exceed or fall below a designated threshold value.
        ///</summary> 
        public string[] getMonitorConditionsOut()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MCO);
            string thisstring = thisnode.InnerText;
            string[] results = thisstring.Split(';');

            return results;
        }//getMonitorConditionsOut()

        public string getWebServerIP()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_NETIP);
            return thisnode.InnerText;
        }

        public string readSubnetMask()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_NETMSK);
            return thisnode.InnerText;
        }

        public string readDefaultGateway()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_NETGW);
            return thisnode.InnerText;
        }


        ///<summary>
        /// Builds a 2-dimensional array containing all of the calibration matrix's values.
        ///</summary> 

        public double[][] readCalMatrix()
        {
            // The matrix text must hold at least 36 semicolon-separated numbers; row i takes
            // elements 6*i through 6*i+5, so for example row 2 uses elements 12-17.
            double[][] results = new double[NUM_FT_AXES][];

            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_MTX);

            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');
            int j;
            for (int i = 0; i < NUM_FT_AXES; i++)
            {
                
                double[] currentRow = new double[NUM_STRAIN_GAUGES];
                int z = 0;
                for (j = i * NUM_STRAIN_GAUGES; j < (i * NUM_STRAIN_GAUGES) + NUM_STRAIN_GAUGES; j++)
                {
                    currentRow[z] = double.Parse(astrValues[j], CultureInfo.InvariantCulture);
                    z++;
                }
                results[i] = currentRow;
            }
            return results;
        }

        ///<summary>
        /// Returns offsets in counts
        ///</summary> 
        public string[] readOffsets()
        {

            XmlNode thisnode = getXmlNodeByTagName(CALAPI, CAL_GOF);

            string thisstring = thisnode.InnerText;
            return thisstring.Split(';');
        }

        ///<summary>
        /// Returns the gains of the calibration.
        ///</summary> 
        public string[] readGains()
        {
            string thisstring = readXMLNodeValue(CALAPI, CAL_GGN);
            return thisstring.Split(';');
        }

        /// <summary>
        /// Reads an xml node and returns the inner text value as a string
        /// </summary>
        /// <param name="API">Sensor API to be used (cfgAPI or calAPI)</param>
        /// <param name="tag">XML node element to be queried</param>
        /// <returns></returns>
        public string readXMLNodeValue(string API, string tag)
            {
            return getXmlNodeByTagName(API,tag).InnerText;
            }

        ///<summary>
        /// This method writes the analog factory defaults to the Net F/T. Please be sure to set the user name
        /// and password prior to calling this method.
        /// 
        /// (Note: This method is very similar to the resetDigitalEEPROM() method. )
        ///</summary> 
        public void resetAnalogEEPROM()
        {
            writeSensorCGIValue("maint.cgi?cmd=anadef");
        }

        public void writeDHCP(bool bDHCP)
        {
            writeCommunicationValue(COM_NETDHCP, bDHCP ? "1" : "0");
        }

        ///<summary>
        /// Sends a raw reset request to the NetFT's web server.
        ///</summary>
        public void resetNetFT()
        {
            // This raw request always authenticates with the default calibration credentials, not
            // with any set through setUserNameAndPassword.
            string strRequest = "GET /maint.cgi?cmd=mcureset HTTP/1.1\r\n" +
                "Authorization: Basic " +
                Convert.ToBase64String(Encoding.ASCII.GetBytes(DEFAULT_CAL_USER + ":" + DEFAULT_CAL_PASSWORD)) + "\r\n" +
                "Host: 192.168.20.2\r\n" +
                "Connection: Close\r\n\r\n";
            byte[] abRequest = Encoding.ASCII.GetBytes(strRequest);
            TcpClient tcpReset = new TcpClient(m_ipaNetFT.ToString(), 80);
            tcpReset.NoDelay = true;
            tcpReset.Client.Send(abRequest);
            // Close(0) closes the socket at once without waiting for a reply, because the device
            // resets.
            tcpReset.Client.Close(0);
        }

        ///<summary>
        /// This method writes the digital factory defaults to the Net F/T. Please be sure to set the user name
        /// and password prior to calling this method.
        /// 
        /// (Note: This method is very similar to the resetAnalogEEPROM() method. )
        ///</summary>
        public void resetDigitalEEPROM()
        {
            // The network settings are read before the factory default is written, so they can be
            // restored afterwards; the default write overwrites them.
            string oldMAC = readMAC();
            string oldIPAddress = getWebServerIP();
            string oldSubnetMask = readSubnetMask();
            string oldDefaultGateway = readDefaultGateway();
            bool bDHCPEnabled = readDHCPEnabled();

            // After this call the instance keeps the default credentials, replacing any the caller
            // set before.
            setUserNameAndPassword(DEFAULT_CAL_USER, DEFAULT_CAL_PASSWORD);
            
            //if you do not sleep the 2nd and 3rd command will fail
            System.Threading.Thread.Sleep(1000);
            writeSensorCGIValue("maint.cgi?cmd=digdef");
   
            System.Threading.Thread.Sleep(1000);
            // A placeholder network identity is written first and the originals are restored
            // afterwards; each write is spaced one second apart, so this method takes about
            // fourteen seconds.
            writeMACAddress("00:16:BD:FF:FF:FF");
            System.Threading.Thread.Sleep(1000);
            writeIPAddress(IPAddress.Parse("192.168.0.1"));
            System.Threading.Thread.Sleep(1000);
            writeSubnetMask("192.168.0.1");
            System.Threading.Thread.Sleep(1000);
            writeDefaultGateway("192.168.0.1");
            System.Threading.Thread.Sleep(1000);
            setDHCP("0");
            System.Threading.Thread.Sleep(1000);
            // DHCP is switched off and then on before the restore, and the final state follows the
            // value read at the start.
            setDHCP("1");
            System.Threading.Thread.Sleep(1000);
            //This section is to restore the values as they were supposed to be
            writeMACAddress(oldMAC);
            System.Threading.Thread.Sleep(1000);
            writeIPAddress(IPAddress.Parse(oldIPAddress));
            System.Threading.Thread.Sleep(1000);
            writeSubnetMask(oldSubnetMask);
            System.Threading.Thread.Sleep(1000);
            writeDefaultGateway(oldDefaultGateway);
            System.Threading.Thread.Sleep(1000);
            if (bDHCPEnabled)
                setDHCP("1");
            else
                setDHCP("0");
        }

        ///<summary>
        /// This method writes a network MAC address that is designated by the user. Please be sure
        /// to set the user name and password prior to using this method.
        ///
        /// Note: In order to use the existing MAC address that is stored in the current Net F/T,  
        /// the user must call the method "String NetFT.readMAC()" first and record the
        /// value of the existing Mac address.
        ///</summary>

        public void writeMACAddress(string sMac)
        {

            writeSensorCGIValue(MANUF_CGI + MFG_DIGHWA + "=" + sMac);
        }

        /// <summary>
        /// Writes identity matrix to the calibration matrix.  This can be used in the
        /// event that a sensor has lost all calibration information.  The NetFT needs 
        /// to have a user name and password set prior to calling this method!
        /// </summary>
        public void writeIdentityCalMatrix()
        {
            // The calibration credentials replace any user credentials for the rest of this
            // instance's life.
            setUserNameAndPassword(DEFAULT_CAL_USER, DEFAULT_CAL_PASSWORD);
            string sSelectedCalibration = readSelectedCalibrationIndex().ToString();
            // This writes a 6x6 identity in row-major order: elements 0, 7, 14, 21, 28 and 35 are
            // 1, and the rest are 0.
            string webCommand = "calmtx.cgi?calid=" + sSelectedCalibration
                + "&calmtx0=1&calmtx1=0&calmtx2=0&calmtx3=0&calmtx4=0&calmtx5=0"
                + "&calmtx6=0&calmtx7=1&calmtx8=0&calmtx9=0&calmtx10=0&calmtx11=0"
                + "&calmtx12=0&calmtx13=0&calmtx14=1&calmtx15=0&calmtx16=0&calmtx17=0"
                + "&calmtx18=0&calmtx19=0&calmtx20=0&calmtx21=1&calmtx22=0&calmtx23=0"
                + "&calmtx24=0&calmtx25=0&calmtx26=0&calmtx27=0&calmtx28=1&calmtx29=0"
                + "&calmtx30=0&calmtx31=0&calmtx32=0&calmtx33=0&calmtx34=0&calmtx35=1";
            writeSensorCGIValue(webCommand);
        }

        public string readMultiUnitID()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_RDTMUID);
            return thisnode.InnerText;
        }

        public bool readDHCPEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_NETDHCP);
            string results = thisnode.InnerText;
            // Any text other than the exact string "Disabled" counts as enabled, including an
            // empty value.
            if (results.Equals("Disabled")) return false;
            else return true;


        }

        public bool readEthernetIPEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_EIPE);
            string results = thisnode.InnerText;
            if (results.Equals("Disabled")) return false;
            else return true;
        }

        public bool readDeviceNetEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_DNE);
            string results = thisnode.InnerText;
            if (results.Equals("Disabled")) return false;
            else return true;
        }

        public bool readQuickConnectEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_DNTQCE);
            string results = thisnode.InnerText;
            if (results.Equals("Disabled")) return false;
            else return true;
        }

        public bool readMultiSynchEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_RDTMSYN);
            string results = thisnode.InnerText;
            if (results.Equals("Disabled")) return false;
            else return true;
        }

        public bool readFieldbusEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_FIELDBUS);
            string results = thisnode.InnerText;
            // Unlike the "Disabled" checks above, only "1" counts as enabled for this setting.
            return results.Equals("1");
        }

        public void writeFieldbusEnabled(bool enabled)
        {
            this.writeCommunicationValue(COMMUNICATION_FIELDBUS_INPUT, enabled ? "1" : "0");
        }

        public bool readRelayTrigger()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MC_RELAY_TRIGGER);
            string results = thisnode.InnerText;
            return results.Equals("1");
        }

        public void writeRelayTrigger(bool all)
        {
            // This writes through comm.cgi, while the value is read back from the config API.
            this.writeCommunicationValue(MC_RELAY_TRIGGER, all ? "1" : "0");
        }

        public bool readRelayBehavior()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MC_RELAY_BEHAVIOR);
            string results = thisnode.InnerText;
            return results.Equals("1");
        }

        public void writeRelayBehavior(bool momentary)
        {
            this.writeCommunicationValue(MC_RELAY_BEHAVIOR, momentary ? "1" : "0");
        }

        public int readRelayMomentaryOnTime()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, MC_RELAY_ONTIME);
            string results = thisnode.InnerText;
            return int.Parse(results);
        }

        public void writeRelayMomentaryOnTime(int onTime)
        {
            this.writeCommunicationValue(MC_RELAY_ONTIME, onTime.ToString());
        }

        protected string readSelectedComboBoxValue(string strPage, string strComboBoxName)
        {
            string strPageText = readWebPageText(WebServerRoot + strPage);
            return getSelectedComboBoxValue(strPageText, strComboBoxName);
        }

        protected string getSelectedComboBoxValue(string strPageText, string strComboBoxName)
        {
            Regex regSelectBox = new Regex(
                "<\\s*select[^>]*name\\s*=\\s*\"" + strComboBoxName + "\"[^>]*>"+
                "(?:\\s*<\\s*option[^>]*>[^<]*</option>)*"+
                "</\\s*select\\s*>");
            Regex regSelectedOption = new Regex(
                "<\\s*option[^>]*selected[^>]*>([^<]*)</option\\s*>");
            Match matchSelectBox = regSelectBox.Match(strPageText);
            if (!matchSelectBox.Success)
            {
                throw new FormatException(strComboBoxName + " select box not found in HTML.\n\nHTML Code:\n" + strPageText);
            }
            MatchCollection matchSelectedOptions = regSelectedOption.Matches(matchSelectBox.Value);
            if (0 == matchSelectedOptions.Count)
            {
                throw new FormatException("Selected option not found in " + strComboBoxName + ".\n\nHTML Code:\n" + strPageText);
            }

            // If several options are marked selected, the first one wins.
            return matchSelectedOptions[0].Groups[1].Value;
        }

        protected string readTextBoxValue(string strPage, string strTextBoxName)
        {
            string strPageText = readWebPageText(WebServerRoot + strPage);
            return getTextBoxValue(strPageText, strTextBoxName);
        }

        protected string getTextBoxValue(string strPageText, string strTextBoxName)
        {
            Regex reg = new Regex(
                @"<\s*input[^>]*name\s*=\s*""" + strTextBoxName + @"[^>]*value\s*=\s*""([^""]*)""",
                RegexOptions.IgnoreCase);
            Match match = reg.Match(strPageText);
            if (!match.Success)
            {
                throw new FormatException("A textbox with the name " +
                    strTextBoxName + "was not found in the HTML code.\n\nHTML Code:\n" +
                    strPageText);
            }
            return match.Groups[1].Value.Trim();
        }


        ///<summary>
        /// Sends a request to the website and returns the response as a string.
        ///</summary>

        protected string readWebPageText(string strURL)
        {
            // Have to use the doSensorWebRequest, because if credentials aren't provided it uses the default
            // cached password
            HttpWebResponse sensorResponse = doSensorWebRequest(strURL);
            // Any status other than 200 throws; redirects are not followed, so a 302 also counts
            // as a failure here.
            if (HttpStatusCode.OK != sensorResponse.StatusCode)
            {
                string strStatus = sensorResponse.StatusCode.ToString();
                sensorResponse.Close();
                throw new Exception("Bad response to requesting " +
                    strURL + ": " + strStatus);
            }
            StreamReader srPageReader = new System.IO.StreamReader(sensorResponse.GetResponseStream(),
                Encoding.ASCII);
            string strPageText = srPageReader.ReadToEnd();
            // The response stream and the response are both closed, which releases the connection
            // when KeepAlive is off.
            sensorResponse.GetResponseStream().Close(); // Have to close both
            sensorResponse.Close();
            return strPageText;
        }
        public HttpWebResponse doSensorWebRequest(string strURI)
        {
            return doSensorWebRequest(strURI, 10000);
        }


        public HttpWebResponse doSensorWebRequest(string strURI, int http_timeout)
        {

            HttpWebRequest NetFTWebRequest = (HttpWebRequest)WebRequest.Create(strURI);

            // The default calibration credentials are always attached; user credentials replace
            // them only after setUserNameAndPassword has been called.
            System.Net.CredentialCache credCache = new System.Net.CredentialCache();
            credCache.Add(new System.Uri(strURI), "basic",
                new System.Net.NetworkCredential(DEFAULT_CAL_USER,
                DEFAULT_CAL_PASSWORD));
            NetFTWebRequest.Credentials = credCache;
            // Auto-redirect is off because a successful CGI write answers with 302 Found, and
            // writeSensorCGIValue checks for that status directly.
            NetFTWebRequest.AllowAutoRedirect = false;
            if (m_bAuthenticate) // If user has supplied different credentials
            {
                NetFTWebRequest.Credentials = m_CredentialCache;
                // PreAuthenticate sends the user credentials from the first request on, instead of
                // waiting for a 401 challenge.
                NetFTWebRequest.PreAuthenticate = true;
            }
            NetFTWebRequest.Timeout = http_timeout;
            NetFTWebRequest.KeepAlive = false;
            return (HttpWebResponse)NetFTWebRequest.GetResponse();
        }

        private void writeConfigurationValue(int iConfigIndex, string strInputName, string strValue)
        {
            writeSensorCGIValue(CONFIG_CGI + CONFIG_ACTIVECONFIG_INPUT + "=" + iConfigIndex.ToString() +
                "&" + strInputName + "=" + Uri.EscapeDataString(strValue));
        }

        public void writeConfigurationName(int iConfigIndex, string strName)
        {
            writeConfigurationValue(iConfigIndex, CONFIG_NAME_TEXTBOX, strName);
        }

        protected void writeSensorCGIValue(string strURISuffix)
        {
            HttpWebResponse sensorResponse = doSensorWebRequest(WebServerRoot + strURISuffix);
            // Only 302 Found counts as success for a CGI write; any other status throws.
            if (HttpStatusCode.Found != sensorResponse.StatusCode)
            {
                string strStatus = sensorResponse.StatusCode.ToString();
                sensorResponse.Close();
                throw (new Exception("Error setting CGI value.  Status = " +
                    strStatus +
                    ", URI = " + strURISuffix + "."));
            }
            sensorResponse.GetResponseStream().Close();
            sensorResponse.Close();
            // Every successful write marks both XML caches stale, so the next read fetches fresh
            // values.
            outDatedCache = true; // a value has been written.  cache must be updated :)
        }

        ///<summary>
        /// Returns the axis' maximum ratings.
        ///</summary> 

        public float[] readMaxRatings()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_MR);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            float[] results = new float[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = float.Parse(astrValues[i], CultureInfo.InvariantCulture);
            }
            return results;

        }



        private void writeUserSettingValue(string strInputName, string strValue)
        {
            writeSensorCGIValue(USER_CGI + strInputName + "=" + strValue);
        }

        private void writeMonitorRelaySettingValue(string strInputName, string strValue)
        {
            writeSensorCGIValue(MONITOR_RELAY_CGI + strInputName + "=" + strValue);
        }

        /// <summary>
        /// This method will set a single monitor condition based on the four parameters included. The relay number (or monitor condition number) 
        /// must be specified from 1-4
        /// </summary>
        /// <param name="enabled"></param>
        /// <param name="axis"></param>
        /// <param name="compare"></param>
        /// <param name="value"></param>
        /// <param name="output"></param>
        public void setOneMonitorCondition(int enabled, int axis, int compare, int value, string output)
        {
            string url;
            // This always writes to condition slot 0.
            url = "moncon.cgi?mce0=" + enabled;
            // Each monitor field is written in its own request, with a 300 ms pause after each, so
            // one call makes five requests and takes about 1.5 s.
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcx0=" + axis;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcc0=" + compare;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcv0=" + value;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mco0=" + output;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);

        }
        public void setMonitorCondition(int conditionIndex, int enabled, int axis, int compare, int value, string output)
        {
            string url;
            // conditionIndex is put into the field names unchecked.
            url = "moncon.cgi?mce" + conditionIndex + "=" + enabled;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcx" + conditionIndex + "=" + axis;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcc" + conditionIndex + "=" + compare;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mcv" + conditionIndex + "=" + value;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
            url = "moncon.cgi?mco" + conditionIndex + "=" + output;
            writeSensorCGIValue(url);
            System.Threading.Thread.Sleep(300);
        }

        /// <summary>
        /// This method resets the NetFTs relay system.
        /// After the relay has been reset, it will reflect the state of the digital output lines (if enabled).
        /// </summary>
        public void resetRelayLatch()
        {
            writeSensorCGIValue("rundata.cgi?cmd=mcreset");
           
        }
        public void writeMonitorConditions(string val)
        {

            writeMonitorRelaySettingValue(USER_MONITORENABLE_RADIO, val);
        }

		///<summary>
        /// Writes peaks
        ///</summary> 
        public void writePeaks(string val)
        {
            writeUserSettingValue(USER_PEAKSENABLE_RADIO, val);
        }

        ///<summary>
        /// Writes type of filtering.
        ///</summary> 
        public void writeFilteringType(string val)
        {
            writeUserSettingValue(USER_FILTER_SELECT, val);
        }

        ///<summary>
        /// Writes the first user-defined string
        ///</summary> 
        public void writeUserField1(int ConfigIndex, string val)
        {
            writeConfigurationValue(ConfigIndex, "cfgusra", val);
        }


        ///<summary>
        /// Writes the second user-defined string
        ///</summary> 

        public void writeUserField2(int ConfigIndex, string val)
        {
            writeConfigurationValue(ConfigIndex, "cfgusrb", val);
        }

        ///<summary>
        /// Reads available configurations
        ///</summary> 
        public string[] readAvailableConfigurations()
        {
            return readComboBoxOptions(USER_PAGE, USER_CONFIGURATION_SELECT);
        }

        ///<summary>
        /// Writes the current configuration.
        ///</summary> 
        public void writeActiveConfiguration(int iConfigIndex)
        {
            writeUserSettingValue(USER_CONFIGURATION_SELECT, iConfigIndex.ToString());
        }

        ///<summary>
        /// Returns the index which corresponds to the filtering type that is being used.
        ///</summary> 
        public string readFilteringType()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_FLT);
            return thisnode.InnerText;
        }

        ///<summary>
        /// Reads available filtering types.
        ///</summary> 
        public string[] readAvailableFilteringTypes()
        {
            return readComboBoxOptions(USER_PAGE, USER_FILTER_SELECT);
        }

        ///<summary>
        /// Writes type of filtering.
        ///</summary> 
        public void writeFilteringType(int iFilterIndex)
        {
            writeUserSettingValue(USER_FILTER_SELECT, iFilterIndex.ToString());
        }

        ///<summary>
        ///Write pre-made low pass filter (precombined filtering type and averaging)
        ///</summary>
        public void writePrebuiltLowpassFilter(int index)
        {
            writeUserSettingValue(USER_PREBUILT_FILTER, index.ToString());
        }

        ///<summary>
        /// Returns the number of readings that are averaged to produce the result.  
        /// This setting currently exists only in Moving Average filtering type.
        ///</summary> 
        public byte readFilteringAveragingNumber()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_FLTAN);
            // byte.Parse throws for values above 255.
            return byte.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Sets the averaging number, which will be used with moving average filtering.
        ///</summary> 
        public void writeFilteringAveragingNumber(byte bAveragingNumber)
        {
            writeUserSettingValue(USER_AVERAGINGNUMBER_INPUT, bAveragingNumber.ToString());
        }

        ///<summary>
        /// Reads the rate at which the NetFT samples.
        ///</summary> 
        public uint readSamplingRate()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COMM_SAMPLINGRATE_INPUT);
            return uint.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Sets the rate at which the ethernet transform reads the strain gauges.  If the sampling rate is
        /// not one of the permissible values for the DAC, the sampling rate will be set to the closest rate
        /// at which the DAC can sample.
        ///</summary> 
        public void writeSamplingRate(uint uiSampleRate)
        {
            writeUserSettingValue(COMM_SAMPLINGRATE_INPUT, uiSampleRate.ToString());
        }

        ///<summary>
        /// Returns the current bias vector.  Bias vector consists of 6 int16's.  Bias, in this case, is
        /// subtracted from the offset values which exist in the calibration file.
        ///</summary> 
        public short[] readBiasVector()
        {

            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_BIAS);
            string thisstring = thisnode.InnerText;
            string[] astrValues = thisstring.Split(';');

            short[] results = new short[astrValues.Length];
            for (int i = 0; i < results.Length; i++)
            {
                // Each bias value must fit in an Int16, or the parse throws OverflowException.
                results[i] = short.Parse(astrValues[i]);
            }
            return results;


        }

        ///<summary>
        /// Sets the current bias vector to a new bias.  The bias vector consists of
        /// 6 int16's, which represent the amount the transform will be biased from
        /// the original calibrated zero.
        ///</summary> 
        public void writeBiasVector(short[] aiNewVector)
        {
            // Exactly six values are sent; a shorter array throws, and any values beyond six are
            // ignored.
            writeInputArray(USER_CGI, USER_BIAS_INPUT_PREFIX, aiNewVector, NUM_FT_AXES);
        }

        protected string getCheckedRadioButtonValue(string strPageText, string strRadioButtonName)
        {
            Regex reg = new Regex(
                "<\\s*input[^>]*name\\s*=\\s*\"" + strRadioButtonName + "\"[^>]*>");
            MatchCollection matches = reg.Matches(strPageText);
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                // The first input that contains "checked" anywhere in its tag is taken; if it has
                // no value attribute, an empty string is returned.
                if (match.Value.Contains("checked"))
                {
                    Regex regValue = new Regex("value\\s*=\\s*\"([^\"]*)\"");
                    Match matchValue = regValue.Match(match.Value);
                    return matchValue.Groups[1].Value;
                }
            }

            throw new Exception("No checked radio button with the name " + strRadioButtonName +
                " was found.  HTML code: \n\n" + strPageText);
        }

        protected string readCheckedRadioButtonValue(string strURI, string strRadioButtonName)
        {
            return getCheckedRadioButtonValue(readWebPageText(WebServerRoot + strURI), strRadioButtonName);
        }

        public bool readRDTEnabled()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, COM_RDTE);
            string results = thisnode.InnerText;
            if (results.Equals("Disabled")) return false;
            else return true;
        }

        protected void writeCommunicationValue(string strInputName, string strInputValue)
        {
            writeSensorCGIValue(COMMUNICATION_CGI + strInputName + "=" + strInputValue);
        }

        public void writeIPAddress(IPAddress ipAddress)
        {
            writeCommunicationValue(COM_NETIP, ipAddress.ToString());
        }

        public IPAddress readIPAddress()
        {
            // Parse throws if the stored text is not a valid IP address.
            return IPAddress.Parse(this.readXMLNodeValue(NetFT.CFGAPI, COM_NETIP));
        }
        
        public void writeSubnetMask(string val)
        {
            writeCommunicationValue(COM_NETMSK, val);
        }

        public void writeDefaultGateway(string val)
        {
            writeCommunicationValue(COM_NETGW, val);
        }
        
        public void writeMultiUnitID(string val)
        {
            writeCommunicationValue("comrdtmuid", val);
        }

        public void writeNetMask(IPAddress ipAddress)
        {
            writeCommunicationValue("comnetmsk",ipAddress.ToString());
        }
        
        public void setEthernetInterface(string val)
        {
            writeCommunicationValue("comeipe", val);

        }
        
        public void setDeviceNetInterface(string val)
        {
            writeCommunicationValue("comdnte", val);
        }

        public void setDHCP(string val)
        {
            writeCommunicationValue(COM_NETDHCP, val);
        }

        public void setQuickConnect(string val)
        {
            writeCommunicationValue("comdntqce", val);
        }

        public void setMultiSync(string val)
        {
            writeCommunicationValue("comrdtmsyn", val);
        }

        public void writeRDTEnabled(bool bRDTEnabled)
        {
            writeCommunicationValue(COMMUNICATION_RDT_ENABLED_INPUT, bRDTEnabled ? "1" : "0");
        }

        public void writeNetICEnabled(bool bNetICEnabled)
        {
            writeCommunicationValue(COMMUNICATION_NETIC_ENABLED_INPUT, bNetICEnabled ? "1" : "0");
        }

        ///<summary>
        /// Returns the index which corresponds to the calibration that is being used.
        ///</summary> 
        public int readSelectedCalibrationIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_CALSEL);
            return int.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the index of the force units.
        ///</summary> 
        public int readForceUnitsIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_FU);
            return int.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the index of the torque units.
        ///</summary> 
        public int readTorqueUnitsIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_TU);
            return int.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the index of the distance units.
        ///</summary> 
        public int readTransformDistanceUnitsIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_TDU);
            return int.Parse(thisnode.InnerText);
        }

        ///<summary>
        /// Returns the index of the angle units.
        ///</summary> 

        public int readTransformAngleUnitsIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, CFG_TAU);
            return int.Parse(thisnode.InnerText);
        }

        /// <summary>
        /// Reads the pre-built filter in place
        /// </summary>
        /// <returns></returns>
        public int readPrebuiltLowpassFilterIndex()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_USERFILTER);
            return int.Parse(thisnode.InnerText);
        }

        #region TCP F/T
        ///<summary>
        ///  Connect to the NetFT's TCP/IP based F/T interface. The device listens for 
        /// connections on port 49151.
        ///</summary> 
        public void OpenTCPInterface()
        {
            // Any earlier TCP connection is closed first, so at most one connection is held open
            // for each NetFT instance.
            if (null != m_tcp)
                m_tcp.Close();
            m_tcp = new TcpClient(m_ipaNetFT.ToString(), 49151);
            m_tcp.NoDelay = true;
        }

        ///<summary>
        ///The TCP/IP interface responds essentially the same as the UDP RDT interface, except one
        /// F/T data sample is returned for each F/T query. This function returns the latest force-torque
        /// sample after sending the "read" query. The bitmap enables monitor conditions,
        /// the resetLatch over-writes the current sent relay states, and the bias demands an 
        /// electronic bias of the NetFT's current force/torque values.
        ///</summary> 
        public Int16[] SendTCPReadFTCommand(ushort mcEnableBitmap, bool resetLatch, bool bias)
        {
            // Read command packet
            byte[] readCommand = new byte[20];
            // The 20-byte read command is all zeros except the monitor-condition bitmap, written
            // big-endian into bytes 16-17, and two flag bits in byte 19; the ushort is cast to
            // Int16 only so HostToNetworkOrder accepts it, and its bit pattern is kept.
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)mcEnableBitmap)).CopyTo(readCommand, 16);
            // Care about the two least-significant bits of this byte
            if (resetLatch) readCommand[19] |= 0x2;
            // Both flags can be set together; for example, resetLatch and bias give byte 19 the
            // value 0x3.
            if (bias) readCommand[19] |= 0x1;
            m_tcp.GetStream().Write(readCommand, 0, readCommand.Length);

            // Read response
            byte[] readResponse = new byte[16];
            // The reply may come in several segments, so all 16 bytes are read before the parse.
            m_tcp.GetStream().ReadExactly(readResponse, 0, readResponse.Length);

            // Seven big-endian Int16 values are taken from bytes 2 through 15 of the response, and
            // bytes 0-1 are skipped; for example, value i comes from offset 2 + 2*i, so the last
            // one sits at bytes 14-15.
            Int16[] result = new Int16[7];
            for (int i = 0; i < 7; i++)
            {
                result[i] = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(readResponse, 2 + (2 * i)));
            }
            return result;
        }
        #endregion


        // Returns the pre-built filter with a descriptive name instead
        // of the opaque values which pre-built filter = 12, etc
        public string readPrebuiltLowpassFilter()
        {
            XmlNode thisnode = getXmlNodeByTagName(CFGAPI, SET_USERFILTER);
            // The numeric codes do not follow frequency order: 0 means no filter, 1-8 step down
            // from 838 Hz to 5 Hz, and 9-12 step up from 1500 Hz to 3000 Hz; any other code also
            // reads as "No Filter".
            switch (int.Parse(thisnode.InnerText))
            {
                case 0:
                    {
                         return "No Filter";
                    }
                case 12:
                    {
                         return "3000 Hz";
                    }
                case 11:
                    {
                         return "2500 Hz";
                    }
                case 10:
                    {
                         return "2000 Hz";
                    }
                case 9:
                    {
                         return "1500 Hz";
                    }
                case 1:
                    {
                         return "838 Hz";
                    }
                case 2:
                    {
                         return "326 Hz";
                    }
                case 3:
                    {
                         return "152 Hz";
                    }
                case 4:
                    {
                         return "73 Hz";
                    }
                case 5:
                    {
                         return "35 Hz";
                    }
                case 6:
                    {
                         return "18 Hz";
                    }
                case 7:
                    {
                         return "8 Hz";
                    }
                case 8:
                    {
                         return "5 Hz";
                    }
                default:
                    {
                         return "No Filter";
                    }
            }
        }

    }//NetFT class
}//Namespace
