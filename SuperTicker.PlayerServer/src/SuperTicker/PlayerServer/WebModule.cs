/*
 * Maps the player server's HTTP routes onto a per-request Instance object, so each handler is a
 * thin forwarder. The constructor registers every GET and POST route once. At request time a
 * handler reads the Instance stored in the request context under "instance", calls the matching
 * method and passes it the raw Request. Routes registered with the true flag run asynchronously
 * and await the Instance call. Most results are returned as the Instance produces them, while the
 * show and default routes serialize data with Instance.ReturnObjectAsJson.
 */
using Nancy;
using SuperTicker.PlayerServer.Core;
using SuperTicker.PlayerServer.Models;
using System;

namespace SuperTicker.PlayerServer
{
    public class WebModule : NancyModule
    {
        /// <summary>
        /// Yields null when nothing is stored under "instance" or the stored item is not an
        /// Instance; handlers dereference it without a check, so the key must be set before a route
        /// runs.
        /// </summary>
        private Instance CurrentInstance
        {
            get
            {                
                if (Context.Items.TryGetValue("instance", out object thisInst))
                    return thisInst as Instance;

                return null;
            }
        }

        public WebModule()
        {
            // The root page renders the "player" view with a model built from this module and does
            // not read CurrentInstance here.
            Get["/"] = parameters => { return View["player", new PlayerModel(this)];};

            Get["/api/rundown", true] = async (x, ct) => {
               return await CurrentInstance.GetRundownAsync(Request);
            };

            Get["/api/show"] = parameters =>
            {
                // **
                // ** If ANY of these are specified, we kinda have to ignore the rest
                // ** because we'll either have all the data or be returning the complete show list.
                // **
                if (Request.Query.id != null || Request.Query.code != null)
                {
                    // When both id and code are given, both are passed on and a miss reports the
                    // id; e.g. ?code=abc with no match returns the text "No show found with code:
                    // abc.".
                    var showData = CurrentInstance.GetShow(Request, (long?)Request.Query.id, (string)Request.Query.code);

                    // ** If the incoming show data is NULL, there's no show with that ID or Code.
                    if (showData != null)
                        return Instance.ReturnObjectAsJson(showData);
                    else
                        return Instance.ReturnText(Request.Query.id != null ? $"No show found with ID: {(long?)Request.Query.id}." : $"No show found with code: {(string)Request.Query.code}.");
                }
                else
                    return Instance.ReturnObjectAsJson(CurrentInstance.GetAllShows(Request));
            };

            Get["/api/media", true] = async (x,ct) => { return await CurrentInstance.GetMediaAsync(Request); };
            Get["/api/promoart"] = parameters => { return CurrentInstance.GetPromoArt(Request); };
            Get["/api/avatar"] = parameters => { return CurrentInstance.GetAvatar(Request); };
            Get["/api/fbuserimage"] = parameters => { return CurrentInstance.GetFbUserImage(Request); };
            Get["/api/camerafeed"] = parameters => { return CurrentInstance.GetCameraFeed(Request); };
            Get["/api/querymedia"] = _ => { return CurrentInstance.GetQueryMedia(Request); };
            Get["/api/urlmedia"] = _ => { return Instance.GetUrlMedia(Request); }; // ** static.
            Get["/api/default"] = _ => 
            {
                // **
                // ** Get the CURRENT SHOW for this instance.
                // **
                var currentShow = CurrentInstance.GetCurrentShow(Request, CurrentInstance.Settings.PlayerSettings.Name);

                return Instance.ReturnObjectAsJson(currentShow);
            };

            Get["api/project"] = parameters => { return CurrentInstance.GetProject(Request); };
            Get["api/projectdata"] = parameters => { return CurrentInstance.GetProjectData(Request); };
            
            // Both POST routes hand the whole Request to the Instance, which builds the response.
            Post["api/asrun"] = parameters => { return CurrentInstance.ProcessAsRun(Request); };
            Post["api/snipedone"] = parameters => { return CurrentInstance.SnipeDone(Request); };

            Get["/manual", true] = async (x, ct) => 
            {
                // The since and timeout query values are passed as they arrive, so how missing or
                // malformed values are read depends on GetCommandsAsync.
                return await CurrentInstance.GetCommandsAsync(Request, Request.Query["since"], Request.Query["timeout"]);
            };
                
            Get["api/loadedprojects"] = parameters => { return CurrentInstance.GetManualProjects(Request); };
            Get["api/manualdata"] = parameters => { return CurrentInstance.GetManualProjectData(Request); };
            Get["api/resource"] = parameters => { return CurrentInstance.GetResourceFile(Request); };

            // Like /api/default, this is keyed by the name in the instance's player settings, but
            // the call is awaited.
            Get["api/showchange", true] = async (x, ct) => { return await CurrentInstance.GetShowChangeAsync(Request, CurrentInstance.Settings.PlayerSettings.Name); };
        }
    }
}
