/*
 * Holds an instrument's identity and network settings as Bindable values and maps its type to the
 * database name that queries use.
 */
using FlowHubCommon.Models;
using NetCoreUtils.Bindable;
using System;

namespace FlowHubGUI.Model
{
    /// <summary>
    /// Instrument class provided with ObservableObject being Bindable
    /// </summary>
    public class Instrument : ObservableObject
    {

        /// <summary>
        /// Every text value starts empty and the type starts as UltraVis, so DatabaseName works on
        /// a new instance.
        /// </summary>
        public Instrument()
        {
            Name = new Bindable<string>("");
            Type = new Bindable<string>("");
            LastRetrieved = new Bindable<string>("");
            IpAddress = new Bindable<string>("");
            SubnetMask = new Bindable<string>("");
            Gateway = new Bindable<string>("");
            SerialNumber = new Bindable<string>("");
            InstrumentType = new Bindable<InstrumentTypes>(InstrumentTypes.UltraVis);
        }


        /// <summary>
        /// These are init-only, so the Bindable wrappers are fixed after construction, though their
        /// values can still change through them.
        /// </summary>
        public Bindable<string> Gateway { get; init;}
        public Bindable<InstrumentTypes> InstrumentType { get; init; }
        public Bindable<string> IpAddress { get; init; }
        public Bindable<string> LastRetrieved { get; init; }
        public Bindable<string> Name { get; init; }
        public Bindable<string> SerialNumber { get; init; }
        public Bindable<string> SubnetMask { get; init; }
        public Bindable<string> Type { get; init; }



        /// <summary>
        /// Gets the database name to query based on the instrument type
        /// </summary>
        public string DatabaseName()
        {
            // UltraVis maps to ultravis and CAV5 maps to CAV5. Any other type throws
            // NotImplementedException, so callers must hold one of these two.
            switch (InstrumentType.Unboxed)
            {
                case InstrumentTypes.UltraVis: 
                    return "ultravis";
                case InstrumentTypes.CAV5:
                    return "CAV5";
                default: throw new NotImplementedException();
            }
        }
    }
}
