/*
 * Requests application info from the appInfo endpoint and reads the JSON reply into AppInfo
 * through its data-contract names. The constructor stores the query parameters, and the inherited
 * RequestAsync builds the URL from them and downloads the result.
 */
using System;
using System.Runtime.Serialization;
using Launcher.Diagnostics;
using Launcher.Utils;

namespace Launcher.Publisher.Brarolia
{
    [Serializable]
    [DataContract]
    public class AppInfo
    {
        [DataMember(Name = "serverAddress")]
        public string ServerAddress;

        [DataMember(Name = "cdnAddress")]
        public string CdnAddress;

        [DataMember(Name = "hotfixCdnAddress")]
        public string HotfixCdnAddress;

        [DataMember(Name = "isMaintenance")]
        public bool IsMaintenance;

        [DataMember(Name = "isWhitelist")]
        public bool IsWhitelist;

        [DataMember(Name = "updateState")]
        public string UpdateState;

        [DataMember(Name = "updateUrl")]
        public string UpdateUrl;

        /// <summary>
        /// Marked not required, so a reply without currentTime still deserializes and this field
        /// stays null.
        /// </summary>
        [DataMember(Name = "currentTime", IsRequired = false)]
        public string CurrentTime;
    }
    
    public class AppInfoRequest : BaseRequest<AppInfo>
    {
        protected override string EndPoint => "/api/client/v1/appInfo";

        /// <summary>
        /// Parameters are stored here, so each new instance already carries them when RequestAsync
        /// runs.
        /// </summary>
        public AppInfoRequest()
        {
            SetParameter("appVer", AssemblyInfo.VersionString);
            SetParameter("platform", "launcher");
            SetParameter("deviceId", SecurityUtils.GetDeviceUniqueIdentifier());
        }
    }
}
