using System.Collections.Generic;

namespace MIDRevitAddin
{
    /// <summary>
    ///     The part of a BCD's bcd.json that BIMPropertyService reads: the family's parameters (BIM properties).
    /// </summary>
    public class BCD
    {
        /// <summary>
        /// Null until set; readers check both Family and Parameters before use.
        /// </summary>
        public BCDFamily Family { get; set; }
    }

    public class BCDFamily
    {
        public List<BIMProperty> Parameters { get; set; }
    }

    /// <summary>
    ///     One parameter of the BCD family, as sent to the web app: its type id and its name (the label of the
    ///     type id when bcd.json gives no name).
    /// </summary>
    public class BIMProperty
    {
        public string Name { get; set; }

        public string TypeId { get; set; }
    }
}
