/*
 * Shared strings tie server-built markup to the client gallery: the element ID, class and tag
 * names, and a CAML query.
 */
using System;

namespace WebPartBase
{
    public class Constants
    {
        public static readonly string photosIDValue = "photos";
        public static readonly string photosClassValue = "galleryview";
        /// <summary>
        /// Selects folder items (FSObjType 1), newest created first.
        /// </summary>
        public static readonly string queryPicLib = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Number'>1</Value></Eq></Where><OrderBy><FieldRef Name='Created' Ascending='FALSE'/></OrderBy>";
        public static readonly string panelClassValue = "panel";
        public static readonly string HTMLControlValue = "ul";
        public static readonly string HTMLImageControlValue = "li";
        public static readonly string HTMLControlClassName = "class";
        public static readonly string HTMLControlClassValue = "filmstrip";


    }
}
