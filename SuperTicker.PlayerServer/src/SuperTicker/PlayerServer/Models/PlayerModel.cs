/*
 * Builds a player page view model from the current Nancy request: a page title in ViewBag, a
 * timestamp in Name, and quoted URL strings that include the request's base path.
 */
namespace SuperTicker.PlayerServer.Models
{
	public class PlayerModel
	{
		public string Name { get; set; }
		public string Root { get; set; }
		public string BasePath { get; set; }
		public string ResourceFolder { get; set; }
		public Nancy.NancyContext Context { get; set; }
		public Nancy.DynamicDictionary ViewBag { get; set; }

		public PlayerModel(WebModule webModule)
		{
			ViewBag = new Nancy.DynamicDictionary();
			ViewBag.Add("Title", "Chameleon");
			Name = System.DateTime.Now.ToString();
			// Wrapped in quotes for script use; an empty BasePath gives "/".
			BasePath = "\"" + webModule.Context.Request.Url.BasePath + "/\"";
			Root = "\"" + webModule.Context.Request.Url.SiteBase + webModule.Context.Request.Url.BasePath  + "/\"";
			ResourceFolder = "\"" + webModule.Context.Request.Url.SiteBase + webModule.Context.Request.Url.BasePath + "/project/\"";
			Context = webModule.Context;
		}
	}
}
