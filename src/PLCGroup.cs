/*
 * Defines the shape of the generated XML: a list of PLC devices by endpoint and a list of
 * variables that point into the device list by index. Load and Save hand the whole object to a
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using Misc;

namespace Autogen_WS
{
    public class PLCGroup
    {
        public List<PLCVariable> Variables = new List<PLCVariable>();
        public List<PLCDevice> Devices = new List<PLCDevice>();

        public void Load(string filepath)
        {
            SaveToXmlHepler.Load(filepath, this);
        }

        public void Save(string filepath)
        {
            SaveToXmlHepler.Save(filepath, this);
        }

        /// <summary>
        /// Mode holds the register kind digit from the translation table, Addr the zero-based
        /// Modbus address, and OwnerName either an Items[n] name or Accessory.
        /// </summary>
        public class PLCVariable
        {
            public int DeviceIndex { get; set; }

            public string Mode { get; set; }

            public int Addr { get; set; }

            public string Type { get; set; }

            public double Scale { get; set; }

            public string OwnerName { get; set; }

            public string PropertyName { get; set; }
        }
        public class PLCDevice
        {
            public IPEndPoint EP { get; set; }

        }
    }
}
