/*
 * Carries a license response as a data contract with two serialized members: an integer success
 * value and a code string.
 */
using System.Runtime.Serialization;

namespace Valdanix.DrareVan.Activation.Models
{
    [DataContract]
    public class LicenseResponceModel
    {
        [DataMember]
        public int success { get; set; }

        [DataMember]
        public string code { get; set; }
    }
}
