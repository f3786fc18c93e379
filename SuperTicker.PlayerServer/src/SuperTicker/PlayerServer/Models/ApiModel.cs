/*
 * Builds a view model from the web module's current request, holding a page title, the site root
 * and project URLs as quoted strings, and the Nancy context.
 */
namespace SuperTicker.PlayerServer.Models
{
	public class ApiModel
	{
		public string Name { get; set; }
		public string Root { get; set; }
		public string ResourceFolder { get; set; }
		public Nancy.NancyContext Context { get; set; }
		public Nancy.DynamicDictionary ViewBag { get; set; }

		public ApiModel(WebModule webModule)
		{
			ViewBag = new Nancy.DynamicDictionary();
			ViewBag.Add("Title", "Chameleon - API");
			Name = System.DateTime.Now.ToString();
			Root = "\"" + webModule.Context.Request.Url.SiteBase + "/\"";
			ResourceFolder = "\"" + webModule.Context.Request.Url.SiteBase + "/project/\"";
			Context = webModule.Context;
		}
	}
}
