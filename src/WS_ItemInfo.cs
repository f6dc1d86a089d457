/*
 * Holds one loaded spreadsheet row for one owner object, carrying its property name, type, scale
 * and resolved Modbus location.
 */
namespace Autogen_WS
{
    public class WS_ItemInfo
    {
        public string propName;
        public string propDescription;
        public int plc_index = 0;
        public string reg_type;
        public int mb_addr = -1;
        public string typeName;
        public double scale = 1.0;
        public string objectName;
        public WS_ItemInfo()
        {

        }

        /// <summary>
        /// Makes a field-by-field copy, so a per-layer entry can be changed without touching the
        /// one already stored.
        /// </summary>
        public WS_ItemInfo Clone()
        {
            WS_ItemInfo dup = new WS_ItemInfo();
            dup.propName = this.propName;
            dup.propDescription = this.propDescription;
            dup.plc_index = this.plc_index;
            dup.reg_type = this.reg_type;
            dup.mb_addr = this.mb_addr;
            dup.typeName = this.typeName;
            dup.scale = this.scale;
            dup.objectName = this.objectName;
            return dup;
        }


        /// <summary>
        /// Only the exact text "bool" gives bool; any other type name, including empty text or a
        /// different casing, becomes float.
        /// </summary>
        public string GetPropertyType()
        {
            if (this.typeName == "bool") return "bool";
            return "float";
        }


    }
}
