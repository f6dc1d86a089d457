using System;
using System.Collections.Generic;
using System.Net;

namespace Autogen_WS
{
    public class PLCGroup
    {
        public void Load(string filepath)
        {
            Misc.SaveToXmlHepler.Load(filepath, this);
        }
        public void Save(string filepath)
        {
            Misc.SaveToXmlHepler.Save(filepath, this);
        }
        public class PLCDevice
        {
            public IPEndPoint EP { get; set; }
        }
        public class PLCVariable
        {
            /// <summary>
            /// DeviceIndex selects the controller for this variable, so it stays tied to positions
            /// in Devices.
            /// </summary>
            public int DeviceIndex { get; set; }
            public string Mode { get; set; }
            public int Addr { get; set; }
            public string Type { get; set; }
            public double Scale { get; set; }
            public string OwnerName { get; set; }
            public string PropertyName { get; set; }
        }
        /// <summary>
        /// Both lists start empty rather than null, so code can add to or iterate a new group
        /// before any load. Load fills this existing instance in place.
        /// </summary>
        public List<PLCGroup.PLCDevice> Devices = new List<PLCDevice>();
        public List<PLCGroup.PLCVariable> Variables = new List<PLCVariable>();
    }
}
