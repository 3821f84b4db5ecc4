/*
 * Defines an empty, serializable fault type that has only a parameterless constructor.
 */
using System;


namespace MisaZo.Faults {

    [Serializable]
    public class SessionFault {
        public SessionFault() {
        }
    }

}
