/*
 * Builds the updates page. It marks the updates entry active in the left menu, reads matching rows
 * from updates_offline sorted by name, and fills spUpdateList with a header row, then one
 * ucUpdatesTableRow per update. Toolbar-style separators sit between the rows.
 */
using PrivaZo.Classes;
using PrivaZo.Dialogs;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo.ucWindows
{
    public class Updates
    {
        public string Name { get; set; }
        public string UpdateDate { get; set; }
        public string UpdateVersion { get; set; }

        public string UpdateComment { get; set; } 

    }
    public partial class ucwUpdates : UserControl
    {
        Alert exitAlert = null;

        public ucwUpdates()
        {
            InitializeComponent();

            //reset for updates
            spUpdateList.Children.Clear();

            // Switches the left menu highlight from the start page to updates.
            LeftMenu.buttonStartSite.isActive = false;
            LeftMenu.buttonUpdates.isActive = true;


             // Always lists the 'Fragenkatalog' row, plus updates whose name matches the caption
             // of an accessed module. Globals.sAccessedIDS is inlined into IN (...); without licensed
             // modules that is IN (), which SQLite accepts, and only the catalogue row is listed.
             string sql_UpdateList = $"SELECT * FROM updates_offline WHERE name='Fragenkatalog' OR name IN (SELECT caption FROM modules WHERE id IN ({Globals.sAccessedIDS})) ORDER BY name ASC";

            List<Dictionary<string, string>> Updates_Offline = Globals.db.Execute(sql_UpdateList);


            UserControls.ucUpdatesTableRow rowHeader = new UserControls.ucUpdatesTableRow();
            rowHeader.UpdateName = "Name";
            rowHeader.UpdateDate = "Geändert am";
            rowHeader.UpdateVersion = "Version";
            rowHeader.UpdateComment = "Beschreibung";
            rowHeader.isHeader = true;
            // The header reuses the row control with isHeader set and is always followed by one
            // separator, even when no updates match.
            spUpdateList.Children.Add(rowHeader);

            Separator partingAfterHeader = new Separator();
            partingAfterHeader.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);        
            spUpdateList.Children.Add(partingAfterHeader);

            for (int idx = 0; idx < Updates_Offline.Count; idx++)
            {
                Dictionary<string, string> update = Updates_Offline[idx];

                UserControls.ucUpdatesTableRow row = new UserControls.ucUpdatesTableRow();
                row.UpdateName = update["name"];
                row.UpdateDate = update["update_date"];
                row.UpdateVersion = update["update_version"];
                row.UpdateComment = update["update_comment"];

                Separator parting = new Separator();
                parting.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);

                spUpdateList.Children.Add(row);

                // Stops before adding a separator after the last row, so separators fall only
                // between update rows.
                if (idx == Updates_Offline.Count - 1) { break; }
                
                spUpdateList.Children.Add(parting);

            }
        }
    }
}
