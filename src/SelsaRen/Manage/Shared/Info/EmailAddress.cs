using System.Runtime.Serialization;

namespace SelsaRen.Manage.Shared.Info
{
    /// <summary>
    /// A notification recipient; Checker is true when the address is selected.
    /// </summary>
    [DataContract]
    public class EmailAddress
    {
        [DataMember]
        public bool Checker { get; set; }

        [DataMember]
        public string Email { get; set; }
    }
}
