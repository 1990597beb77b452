// Does the host's part for the web part, as a SharePoint page would: sets up the current site and
// request, applies the properties and renders the web part to standard output.
// Usage: ImageSliderHost.exe LISTNAME [PICTURES [PANELWIDTH PANELHEIGHT]]
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;

namespace ImageSliderHost
{
    public static class Program
    {
        public const string SiteUrl = "http://localhost/sites/demo";

        static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("Usage: ImageSliderHost.exe LISTNAME [PICTURES [PANELWIDTH PANELHEIGHT]]");
                return 2;
            }
            SPWeb web = Start();
            if (args.Length > 1)
                Upload(web, args[0], args[1]);

            ImageSlider.ImageSlider.ImageSlider webPart = new ImageSlider.ImageSlider.ImageSlider();
            if (args[0] != "")
                webPart.ListName = args[0];
            if (args.Length == 4)
            {
                webPart.PanelWidth = int.Parse(args[2]);
                webPart.PanelHeight = int.Parse(args[3]);
            }
            Render(webPart, Console.Out);
            return 0;
        }

        /// <summary>
        /// Registers the site and makes it, its root web and a request for one of its pages current.
        /// </summary>
        public static SPWeb Start()
        {
            SPSite site = SPSite.Register(SiteUrl);
            SPWeb web = site.OpenWeb();
            SPContext.Current = new SPContext { Site = site, Web = web };
            HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", SiteUrl + "/default.aspx", ""), new HttpResponse(TextWriter.Null));
            return web;
        }

        /// <summary>
        /// Creates a picture library and uploads each subfolder of the folder on disk into it.
        /// </summary>
        static void Upload(SPWeb web, string listName, string pictures)
        {
            web.AllowUnsafeUpdates = true;
            SPList library = web.Lists[web.Lists.Add(listName, "", SPListTemplateType.PictureLibrary)];
            foreach (DirectoryInfo directory in new DirectoryInfo(pictures).GetDirectories())
            {
                SPFolder folder = library.RootFolder.SubFolders.Add(directory.Name);
                folder.Item["Created"] = directory.LastWriteTime;
                folder.Item.Update();
                foreach (FileInfo file in directory.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
                    folder.Files.Add(file.Name, File.ReadAllBytes(file.FullName));
            }
        }

        /// <summary>
        /// Runs the web part's lifecycle as a SharePoint page does, then renders it to the output.
        /// </summary>
        public static void Render(ImageSlider.ImageSlider.ImageSlider webPart, TextWriter output)
        {
            // SharePoint's web.config sets AutoID for its pages; under Mono a control outside a
            // hosted application can't read that configuration.
            webPart.ClientIDMode = ClientIDMode.AutoID;
            // No Page can be made outside a hosted application under Mono; FindControl reaches
            // EnsureChildControls, as the page lifecycle does before rendering.
            webPart.FindControl("photos");
            using (HtmlTextWriter writer = new HtmlTextWriter(output))
                webPart.RenderControl(writer);
        }
    }
}
