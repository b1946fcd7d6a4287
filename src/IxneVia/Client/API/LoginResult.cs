/*
 * Bundles login outcome, registration date, servers and whitelist; UpdatesInfo and SystemParams
 * start as new empty objects, while XmppServers and InternalWhitelist start null.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.Client.API
{
    public class LoginResult
    {
        public eAPIResult Result;
        public UpdatesResult UpdatesInfo = new UpdatesResult();

        public DateTime RegistrationDate;

        public ServerInfo[] XmppServers { get; set; }
        public List<string> InternalWhitelist;
        public List<SystemParam> SystemParams = new List<SystemParam>();
    }
}
