using System;
using System.Net;
using LanmeRia;

namespace ReadSensor
{
    ///<summary>
    /// Reads the sensor's identity, units and one sample: dotnet run --project examples/ReadSensor -- 127.0.0.1
    ///</summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            NetFT netFT = new NetFT(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"));
            string strForceUnits = netFT.readForceUnits();
            string strTorqueUnits = netFT.readTorqueUnits();
            double dCountsPerForce = netFT.readCountsPerForce();
            double dCountsPerTorque = netFT.readCountsPerTorque();
            Console.WriteLine("Serial number: " + netFT.readSerialNumber());
            Console.WriteLine("Configuration: " + netFT.readConfigurationName());
            Console.WriteLine("Units: " + strForceUnits + ", " + strTorqueUnits);

            NetFTRDTData sample = netFT.readOneSample();
            Console.Write("Sample " + sample.FTSequence + ":");
            for (int i = 0; i < NetFT.NUM_FT_AXES; i++)
            {
                // Axes 0 to 2 are forces and 3 to 5 torques, so each has its own divisor: 5000
                // counts over 100 counts per force gives 50.
                double dValue = sample.FTData[i] / (i < 3 ? dCountsPerForce : dCountsPerTorque);
                Console.Write(" " + dValue.ToString("G6") + " " + (i < 3 ? strForceUnits : strTorqueUnits));
            }
            Console.WriteLine();
        }
    }
}
