/*
 * Serializable record of one remapping from an input on a source device to an input on a target
 * device. It also holds analog and enabled flags and a string property dictionary. Every value is
 * set once in the constructor, since the setters are private.
 */
using System;
using System.Collections.Generic;

namespace KeyboardOverdrive.Macros.Serialized
{
    [Serializable]
    public class InputRemapping
    {
        public bool IsEnabled { get; private set; }
        public bool IsAnalog { get; private set; }
        public string FromDevice { get; private set; }
        public string FromInput { get; private set; }
        public string ToDevice { get; private set; }
        public string ToInput { get; private set; }

        public Dictionary<string,string> Properties { get; private set; }

        public InputRemapping(string fromDevice, string fromInput, string toDevice, string toInput, bool isAnalog, bool isEnabled, Dictionary<string,string> props)
        {
            IsEnabled = isEnabled;
            FromDevice = fromDevice;
            FromInput = fromInput;
            ToDevice = toDevice;
            ToInput = toInput;
            IsAnalog = isAnalog;
            // Keeps the caller's dictionary itself, so later changes to it show through
            // Properties.
            Properties = props;
        }
    }
}
