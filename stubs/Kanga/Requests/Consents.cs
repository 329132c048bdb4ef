// Stand-in for the Kanga SDK's consent request: records the player's answer to one consent.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json.Nodes;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Consents
    {
        // Puts {consentID, status, deviceTime} in the player's GDPRConsentRecord (hit 0), replacing an earlier one.
        public static void Update(string consentID, bool agreed, long deviceTime, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            string status = agreed ? "consented" : "refused";
            Backend.Send("Consents.Update " + consentID + " " + status, () => Backend.WithPlayer(null, player =>
            {
                string playerId = (string)player["objectID"];
                JsonObject record = Backend.Owned("GDPRConsentRecord", playerId).LastOrDefault() ?? new JsonObject { ["playerID"] = playerId, ["consents"] = new JsonArray() };
                JsonArray consents = (JsonArray)record["consents"];
                consents.RemoveAll(consent => consentID == (string)consent["consentID"]);
                consents.Add(new JsonObject { ["consentID"] = consentID, ["status"] = status, ["deviceTime"] = deviceTime });
                record["updatedAt"] = Backend.Now();
                return Backend.Answer(Backend.Save("GDPRConsentRecord", record), "player " + playerId);
            }), failCallback, successCallback);
        }
    }
}
