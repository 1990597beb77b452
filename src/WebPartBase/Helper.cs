/*
 * Writes error entries into a list titled "Logs" in the current web, creating the list and its
 * columns on first use. createList adds a generic list only when no list has the given title. Both
 * open or receive an SPWeb and depend on SPContext, and LogtoList also needs HttpContext for the
 * request URL.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Web;

namespace WebPartBase
{
    internal class Helper
    {
        /// <summary>
        /// Stored as text in the Severity choice column through ToString, and the three choices
        /// added to that column use the same names.
        /// </summary>
        public enum LogSeverity
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Each call adds one item holding the title, severity, description (callers pass a stack
        /// trace), message and the current request URL.
        /// </summary>
        public static void LogtoList(String title, LogSeverity severity, string description, string message)
        {
            // The site and web are reopened by the context's IDs inside using blocks, so they are
            // disposed here.
            using (SPSite site = new SPSite(SPContext.Current.Site.ID))
            {
                using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
                {
                    // The page request may be a GET, on which SharePoint refuses changes unless they
                    // are allowed on the web.
                    web.AllowUnsafeUpdates = true;

                    // When the list is missing it is created with its columns, and the first entry
                    // is written in that same branch; later calls take the else branch.
                    SPList log = web.Lists.TryGetList("Logs");
                    if (log == null)
                    {
                        web.Lists.Add("Logs", "List to log exceptions", SPListTemplateType.GenericList);
                        SPList spList = web.Lists["Logs"];
                        spList.Fields.CreateNewField(SPFieldType.Text.ToString(), " Title ");
                        spList.Fields.Add("Severity", SPFieldType.Choice, false);
                        // The choice field is fetched again and cast so its dropdown format and
                        // three choices can be set; field.Update persists them.
                        var field = (SPFieldChoice)spList.Fields["Severity"];
                        field.EditFormat = SPChoiceFormatType.Dropdown;
                        field.Choices.Add("Info");
                        field.Choices.Add("Warning");
                        field.Choices.Add("Error");
                        field.Update();
                        spList.Fields.Add("Message", SPFieldType.Note, false);
                        spList.Fields.Add("Description", SPFieldType.Note, false);
                        spList.Fields.Add("URL", SPFieldType.URL, false);
                        spList.Update();
                        SPListItem item = spList.Items.Add();
                        item["Title"] = title;
                        item["Severity"] = severity.ToString();
                        item["Description"] = description;
                        item["Message"] = message;
                        SPFieldUrlValue url = new SPFieldUrlValue();
                        url.Url = HttpContext.Current.Request.Url.ToString();
                        // The URL column takes an SPFieldUrlValue, not a plain string.
                        item["URL"] = url;
                        item.Update();
                        spList.Update();
                    }

                    else
                    {
                        // The existing list is assumed to already have the Severity, Description,
                        // Message and URL columns.
                        SPListItem item = log.Items.Add();
                        item["Title"] = title;
                        item["Severity"] = severity.ToString();
                        item["Description"] = description;
                        item["Message"] = message;
                        SPFieldUrlValue url = new SPFieldUrlValue();
                        url.Url = HttpContext.Current.Request.Url.ToString();
                        item["URL"] = url;
                        item.Update();
                        log.Update();
                    }
                }
            }
        }

        #region createList
        /// <summary>
        /// Creates a custom list unless a list with the given title already exists.
        /// </summary>
        public static void createList(SPWeb web, string listName)
        {
            // Titles are compared with ==, which is exact and case-sensitive, and the first match
            // returns without changes.
            try
            {
                //check if it exist first
                foreach (SPList item in web.Lists)
                {
                    if (item.Title == listName)
                    {
                        return;
                    }
                }
                //if not exit create the list

                Guid spGuid = web.Lists.Add(listName, "custom List", SPListTemplateType.GenericList);
                SPList list = web.Lists[spGuid];                                            //retreive the SPlist
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown, so the caller cannot tell whether the list
                // exists; e.ToString gives type, message and stack together.
                LogtoList("Unable to create List", LogSeverity.Error, e.StackTrace, e.ToString());
            }
        }
        #endregion
    }
}
