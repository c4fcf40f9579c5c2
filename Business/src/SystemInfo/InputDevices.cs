using System;
using System.Collections.Generic;

namespace Business.SystemInfo {
    /// <summary>
    /// Class use to get the information of the input devices.
    /// </summary>
    public class InputDevices {
        /// <summary>
        /// Get the keyboards followed by the pointing devices, each record ending with "DIV".
        /// </summary>
        /// <returns>return a list of datas</returns>
        public static List<Dictionary<string, string>> GetInputDevices() {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            list.AddRange(Keyboard.GetKeyboard());
            list.AddRange(Mouse.GetMouse());
            return list;
        }
    }
}
