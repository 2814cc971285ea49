/*
 * Asks the countryCode endpoint, sending no query parameters, and reads its "iso" field into
 * IsoCountryCode.
 */
using System;
using System.Runtime.Serialization;

namespace Launcher.Publisher.Brarolia
{
    [Serializable]
    [DataContract]
    public class GeoCountryCode
    {
        [DataMember(Name = "iso")]
        public string IsoCountryCode;
    }
    
    public class GeoCountryCodeRequest : BaseRequest<GeoCountryCode>
    {
        protected override string EndPoint => "/api/client/v1/countryCode";
    }
}
