/*
 * Shows the images of a SharePoint picture library as a client-side slideshow. CreateChildControls
 * finds the library named by ListName, picks its newest folder and builds an outer "galleryview"
 * panel. That panel holds one slide panel per file in the folder, followed by a "filmstrip" list
 * of thumbnails of the same files. Render then writes the script tags that load jQuery and the
 * gallery plugin and start the plugin on that panel, renders the children, and adds a stylesheet
 * loader. Messages for the user are appended as labels through UserFriendly, and failures in
 * either phase are also logged through Helper.LogtoList.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using WebPartBase;

namespace ImageSlider.ImageSlider
{
    [ToolboxItemAttribute(false)]
    public class ImageSlider : WebPart
    {
        /// <summary>
        /// Backing field for ListName; when it is null or empty, CreateChildControls shows only a
        /// prompt to set it.
        /// </summary>
        string _listname;

        /// <summary>
        /// Shared scope stores one value for all users, and WebBrowsable exposes it in the tool
        /// pane.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ListName
        {
            get { return _listname; }
            set { _listname = value; }
        }
        /// <summary>
        /// Pixel height for each slide panel; zero or less leaves the panels unsized, and Render
        /// then passes a height of 300 to the plugin instead.
        /// </summary>
        int _panelheight;

        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        public int PanelHeight
        {
            get { return _panelheight; }
            set { _panelheight = value; }
        }

        /// <summary>
        /// Pixel width for each slide panel; zero or less leaves the panels unsized, and Render
        /// then passes a width of 800 to the plugin.
        /// </summary>
        int _panelwidth;

        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]

        public int PanelWidth
        {
            get { return _panelwidth; }
            set { _panelwidth = value; }
        }

        /// <summary>
        /// The outer panel is added to Controls before any lookup, so any message label added later
        /// renders after it.
        /// </summary>
        protected override void CreateChildControls()
        {

            try
            {
                // The ID and the galleryview class are what the script written in Render selects
                // to start the plugin.
                Panel Panel = new Panel();

                Panel.ID = Constants.photosIDValue;
                Panel.CssClass = Constants.photosClassValue;
                Controls.Add(Panel);
                Panel PanelInPanel;



                // A separate site and web are opened from the current URL inside using blocks, so
                // they are disposed without touching the context's own objects.
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        if (!string.IsNullOrEmpty(ListName))
                        {
                            // TryGetList returns null instead of throwing when no list has this
                            // title, which leads to the creation branch below.
                            SPList PicList = web.Lists.TryGetList(ListName);
                            if (PicList != null)
                            {
                                SPList MyPicLib = web.Lists[PicList.ToString()];
                                string Url = web.Url;


                                if (MyPicLib.Folders.Count != 0)
                                {
                                    // The query keeps folder items only, newest created first, and
                                    // RowLimit 1 returns just that newest folder; only files
                                    // directly inside it are shown.
                                    SPQuery qry = new SPQuery();
                                    qry.Query = Constants.queryPicLib;
                                    qry.RowLimit = 1;
                                    SPListItemCollection itemCollection = MyPicLib.GetItems(qry);
                                    if (itemCollection.Count > 0)
                                    {
                                        SPFolder imageFolder = itemCollection[0].Folder;
                                        SPFileCollection imageCollection = imageFolder.Files;
                                        // Each file becomes one slide: a panel with class panel
                                        // around an image whose URL is the web URL plus "/" plus
                                        // the file's relative URL, e.g. ".../sites/team" and
                                        // "Photos/Trip/a.jpg" give
                                        // ".../sites/team/Photos/Trip/a.jpg".
                                        foreach (SPFile file in imageCollection)
                                        {
                                            PanelInPanel = new Panel();

                                            PanelInPanel.CssClass = Constants.panelClassValue;
                                            Image image = new Image();

                                            image.ImageUrl = Url + "/" + file.Url;

                                            PanelInPanel.Controls.Add(image);

                                            // Sizes are set only when positive, so an unset
                                            // property leaves the size to the plugin options
                                            // written in Render.
                                            if (PanelHeight > 0)
                                                PanelInPanel.Height = PanelHeight;

                                            if (PanelWidth > 0)
                                                PanelInPanel.Width = PanelWidth;


                                            Panel FrameHolder = new Panel();
                                            PanelInPanel.Controls.Add(FrameHolder);
                                            Panel.Controls.Add(PanelInPanel);

                                        }

                                        // The thumbnail list is built in a second pass over the
                                        // same file collection, so the nth thumbnail matches the
                                        // nth slide.
                                        HtmlGenericControl FilmstripControl = new HtmlGenericControl(Constants.HTMLControlValue);
                                        FilmstripControl.Attributes.Add(Constants.HTMLControlClassName, Constants.HTMLControlClassValue);
                                        Panel.Controls.Add(FilmstripControl);
                                        foreach (SPFile file in imageCollection)
                                        {
                                            HtmlGenericControl listItemControl = new HtmlGenericControl(Constants.HTMLImageControlValue);

                                            Image ThumbnailImage = new Image();
                                            ThumbnailImage.ImageUrl = Url + "/" + file.Url;

                                            listItemControl.Controls.Add(ThumbnailImage);
                                            FilmstripControl.Controls.Add(listItemControl);
                                        }



                                    }
                                    else
                                    {
                                        UserFriendly("No folders found in the specified library");
                                    }

                                }
                                else
                                {
                                    UserFriendly("There are no items in the folder");
                                }
                            }
                            else
                            {
                                // A missing library is created as a picture library, with unsafe
                                // updates allowed on the web so the change is accepted during a
                                // page request, and the user is asked to upload images.
                                web.AllowUnsafeUpdates = true;
                                web.Lists.Add(ListName, "List to Upload images", SPListTemplateType.PictureLibrary);
                                PicList = web.Lists[ListName];
                                UserFriendly(PicList + " was created since it was not available please upload images into the pic library");
                            }
                        }
                        else
                        {
                            UserFriendly("Please enter a list name using webpart properties");
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Adding a label here keeps the page rendering with a message while the exception
                // details go to the log list.
                UserFriendly("Exception occured during loading of images, Please contact Admin");
                WebPartBase.Helper.LogtoList("Exception occured during loading of images, Please contact Admin", WebPartBase.Helper.LogSeverity.Error, ex.StackTrace, ex.Message);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Each call appends a new label at the end of Controls, so messages appear after any
        /// gallery markup already added.
        /// </summary>
        public void UserFriendly(string userFriendlyMessage)
        {
            Controls.Add(new Label()
            {
                // Set properties declaratively 
                Text = userFriendlyMessage
            }
            );
        }

        /// <summary>
        /// Replaces the whole output: loader scripts first, then the child controls through
        /// RenderContents, then the stylesheet script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                // Client script that attaches album.css to the page: createStyleSheet is used
                // where the browser has it, and otherwise a link element is appended to head.
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("var head = document.getElementsByTagName(\"head\")[0];");
                sb.AppendLine("if(document.createStyleSheet)");
                sb.AppendLine("{");
                sb.AppendLine(" document.createStyleSheet('" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/css/album.css');");
                sb.AppendLine("} else {");
                sb.AppendLine(" var css = document.createElement('link');");
                sb.AppendLine(" css.type = 'text/css';");
                sb.AppendLine(" css.rel = 'stylesheet';");
                sb.AppendLine(" css.href = '" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/css/album.css';");
                sb.AppendLine(" head.appendChild(css);");
                sb.AppendLine("}");

                // jQuery must load before the plugin and timer scripts because they extend the $
                // object.
                writer.WriteLine("<script type=\"text/javascript\" src=\"" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/jquery.js\"></script>");
                writer.WriteLine("<script type=\"text/javascript\" src=\"" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/script/Jgalleryview.js\"></script>");
                writer.WriteLine("<script type=\"text/javascript\" src=\"" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/script/Jtimers.js\"></script>");
                writer.WriteLine("<script type=\"text/javascript\">");
                writer.WriteLine("$(document).ready(function() {");
                writer.WriteLine(" $('.galleryview').galleryView({");
                // Default panel sizes are passed only for unset properties; when a size is set, it
                // comes only from the panels' own Height and Width.
                if (PanelWidth < 1)
                { writer.WriteLine("     panel_width: 800,"); }
                if (PanelHeight < 1)
                { writer.WriteLine("     panel_height: 300,"); }
                writer.WriteLine("     frame_width: 100,");
                writer.WriteLine("     frame_height: 100,");
                // img_path is the last option, so it has no trailing comma.
                writer.WriteLine("     img_path: '" + SPContext.Current.Site.Url + "/Style%20Library/ImageSlider/Images'");
                writer.WriteLine(" });");
                writer.WriteLine("});");
                writer.WriteLine("</script>");
                // Children render between the plugin start script and the stylesheet script, and
                // the document-ready wrapper delays the start until this markup exists.
                base.RenderContents(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.WriteLine(sb.ToString());
                writer.RenderEndTag();
            }
            catch (Exception ex)
            {
                UserFriendly("Exception occured during loading of images, Please contact Admin");
                // Rendering has already begun, so the new label would not be drawn by itself; the
                // last control, which is that label, is rendered explicitly.
                Controls[Controls.Count - 1].RenderControl(writer);
                WebPartBase.Helper.LogtoList("Exception occured during loading of images, Please contact Admin", WebPartBase.Helper.LogSeverity.Error, ex.StackTrace, ex.Message);
            }

        }
    }
}
