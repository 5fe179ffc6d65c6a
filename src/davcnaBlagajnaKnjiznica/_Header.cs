using System;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The header of a request: its unique message id and the time it was made.
    /// </summary>
    public class _Header
    {
        public Guid MessageID { get; set; }
        public string DateTime { get; set; }
    }
}
