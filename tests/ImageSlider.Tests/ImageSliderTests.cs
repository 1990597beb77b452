using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using WebPartBase;
using Xunit;
using static ImageSliderHost.Program;

namespace ImageSlider.Tests
{
    /// <summary>
    /// Each test starts a fresh site as the start does; they share SPContext and HttpContext, so
    /// they run one at a time in this one class.
    /// </summary>
    public class ImageSliderTests
    {
        /// <summary>
        /// The assertions compare this text exactly, both in the rendered span and in the Title of
        /// the log entry.
        /// </summary>
        const string Failure = "Exception occured during loading of images, Please contact Admin";

        /// <summary>
        /// A zero size leaves that side to the web part's default; the gallery test expects 300 for
        /// height and 800 for width.
        /// </summary>
        static string RenderWebPart(string listName, int panelWidth = 0, int panelHeight = 0)
        {
            StringWriter output = new StringWriter();
            Render(new ImageSlider.ImageSlider { ListName = listName, PanelWidth = panelWidth, PanelHeight = panelHeight }, output);
            return output.ToString();
        }

        static SPFolder AddFolder(SPList library, string name, DateTime created, params string[] files)
        {
            // SubFolders.Add has already stamped Created with the current time, so the given date
            // replaces it. The second Update returns early, since the item is already in the list.
            SPFolder folder = library.RootFolder.SubFolders.Add(name);
            folder.Item["Created"] = created;
            folder.Item.Update();
            foreach (string file in files)
                folder.Files.Add(file, new byte[] { 1 });
            return folder;
        }

        [Fact]
        public void GalleryShowsTheNewestFolderSizedByTheProperties()
        {
            SPWeb web = Start();
            web.AllowUnsafeUpdates = true;
            SPList library = web.Lists[web.Lists.Add("Pics", "", SPListTemplateType.PictureLibrary)];
            // Files are added as b then a and the expected URLs keep that order. The "new"
            // folder's 2024 date makes it the newest, so "old" must not appear.
            AddFolder(library, "new", new DateTime(2024, 5, 1), "b.jpg", "a.jpg");
            AddFolder(library, "old", new DateTime(2023, 5, 1), "old.jpg");
            string[] urls = { SiteUrl + "/Pics/new/b.jpg", SiteUrl + "/Pics/new/a.jpg" };

            string html = RenderWebPart("Pics", 640, 0);
            // A regular expression with escaped URLs; each \s* lets whitespace appear between
            // tags.
            string panels = "<div id=\"photos\" class=\"galleryview\">\\s*" + string.Concat(urls.Select(url =>
                "<div class=\"panel\" style=\"width:640px;\">\\s*<img src=\"" + Regex.Escape(url) + "\" /><div>\\s*</div>\\s*</div>"));
            Assert.Matches(panels + "<ul class=\"filmstrip\"><li><img src=\"" + Regex.Escape(urls[0])
                + "\" /></li><li><img src=\"" + Regex.Escape(urls[1]) + "\" /></li></ul>", html);
            Assert.DoesNotContain("old.jpg", html);
            Assert.DoesNotContain("panel_width", html);
            Assert.Contains("panel_height: 300,", html);
            // Swapping double quotes for single quotes lets either quoting style in the output
            // match.
            foreach (string file in new[] { "jquery.js", "script/Jgalleryview.js", "script/Jtimers.js", "css/album.css", "Images'" })
                Assert.Contains("'" + SiteUrl + "/Style%20Library/ImageSlider/" + file, html.Replace('"', '\''));

            html = RenderWebPart("Pics", 0, 480);
            Assert.Equal(2, Regex.Matches(html, "<div class=\"panel\" style=\"height:480px;\">").Count);
            Assert.Contains("panel_width: 800,", html);
            Assert.DoesNotContain("panel_height", html);
        }

        [Fact]
        public void GuidanceAsksForANameCreatesAMissingLibraryAndTellsOfAnEmptyOne()
        {
            SPWeb web = Start();
            Assert.Contains("<span>Please enter a list name using webpart properties</span>", RenderWebPart(null));

            // The second render finds the library that the first one created, now empty.
            Assert.Contains("<span>Holiday was created since it was not available", RenderWebPart("Holiday"));
            Assert.Equal(SPListTemplateType.PictureLibrary, web.Lists.TryGetList("Holiday").BaseTemplate);

            Assert.Contains("<span>There are no items in the folder</span>", RenderWebPart("Holiday"));
        }

        [Fact]
        public void FailureShowsTheMessageAndLogsEachToTheLogsList()
        {
            SPWeb web = Start();
            web.AllowUnsafeUpdates = true;
            // The title changes but the URL name stays "Pics", so a lookup by title fails, and
            // adding "Pics" again throws because that URL name is already taken.
            web.Lists[web.Lists.Add("Pics", "", SPListTemplateType.PictureLibrary)].Title = "Renamed";

            Assert.Contains("<span>" + Failure + "</span>", RenderWebPart("Pics"));
            SPList logs = web.Lists.TryGetList("Logs");
            Assert.All(new[] { "Severity", "Message", "Description", "URL" }, field => Assert.NotNull(logs.Fields[field]));
            SPListItem entry = Assert.Single(logs.Items);
            Assert.Equal(Failure, entry["Title"]);
            Assert.Equal("Error", entry["Severity"]);
            Assert.Contains("Pics", (string)entry["Message"]);
            Assert.Equal(SiteUrl + "/default.aspx", ((SPFieldUrlValue)entry["URL"]).Url);

            // A second failure adds its entry to the same Logs list.
            RenderWebPart("Pics");
            Assert.Equal(2, logs.Items.Count);
        }

        [Fact]
        public void CreateListAddsAGenericListOnce()
        {
            SPWeb web = Start();
            web.AllowUnsafeUpdates = true;
            Helper.createList(web, "Tasks");
            // The second call must leave just one list titled Tasks.
            Helper.createList(web, "Tasks");
            SPList list = Assert.Single(web.Lists, l => l.Title == "Tasks");
            Assert.Equal(SPListTemplateType.GenericList, list.BaseTemplate);
        }
    }
}
