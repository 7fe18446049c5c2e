/*
 * Contract for adding a document's navigation rows to a table, returning the menus created, and
 * signalling through an event when a refresh is needed.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using HNFieldMappingAdmin.Controls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin
{
    public interface INavigationProvider
    {
        event EventHandler RequiresRefreshEventHandler;
        HnMenu[] AddNavigationTableRows(Table table, HNDocument hnDocument);
        HnMenuItemClickEventHandler OnNonDefaultNavigationMenuItemClick { get; }
    }
}
