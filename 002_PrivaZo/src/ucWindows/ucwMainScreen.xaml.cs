/*
 * Builds the start screen: one tile for own media plus one tile per top-level chapter of the
 * accessible modules, and a list of the current teacher's saved presentations that can be opened,
 * edited or deleted. The constructor first runs cleanup statements on the database and only then
 * queries modules and presentations, so those queries see the corrected rows. Tiles and edit
 * actions pass a topic ID to the main window's createPresentation page and then raise a
 * "CreatePresentation" navigation event. Opening a presentation collects its media element IDs,
 * raises "ShowPresentation", and fills the card list once the dispatcher reaches Loaded priority.
 * The database, teacher ID and parent window are taken from Globals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrivaZo.Classes;
using CalteVik;

namespace PrivaZo.ucWindows {
  public partial class ucwMainScreen : UserControl {
    private MainScreen parent;
    private string lang = Globals.langID;
    /// <summary>
    /// Read once when the control is created, so fillSavedPresentations keeps filtering by this
    /// value even if Globals.teacherID changes later.
    /// </summary>
    private string teacherID = Globals.teacherID;
    private MyDatabase db = Globals.db;

    public ucwMainScreen() {
      InitializeComponent();
      parent = Globals.windowMainScreen;
      CompanyInfo.CompanyLogo = Globals.CompanyLogo;
      CompanyInfo.CompanyName = Globals.CompanyName;
      CompanyInfo.CompanyAddress = Globals.CompanyAddress;
      // Limits the module query to the IDs in Globals.sAccessedIDS, which are inserted as they
      // stand into the IN list.
      string add = " AND m.id IN (" + Globals.sAccessedIDS + ")";

      // The own-media tile is added before the module tiles, so it comes first in ModulesList; its
      // id "MainMedia" goes to setTopicID the same way a module ID does.
      ucBigButtonWithIcon btn = new ucBigButtonWithIcon();
      BitmapImage icon = new BitmapImage(new Uri("/images/licensed/klassenicon_folder.png", UriKind.Relative));
      btn.icon = icon;
      btn.lbl = "Eigene Medieninhalte";
      btn.id = "MainMedia";
      btn.PreviewMouseUp += this.ucBigButtonWithIcon_MouseClick_1;
      ModulesList.Children.Add(btn);

      // Removes presentations that have no rows in presentation_media, so the saved list built
      // later shows only presentations that have media.
      db.Execute("DELETE FROM presentations WHERE id NOT IN (SELECT DISTINCT presentation_id FROM presentation_media)");

      db.Execute("UPDATE chapters SET fes=0 WHERE module_id=(SELECT id FROM modules WHERE caption='FES') AND title_de='FES'");

      // Turns empty-string parent_id values into NULL so the "parent_id IS NULL" filter below also
      // finds top-level chapters stored with ''.
      db.Execute("UPDATE chapters SET parent_id=NULL WHERE parent_id=''");

      // The join yields one row per top-level chapter, so a module with two such chapters gets two
      // tiles; tiles follow chapter sort order.
      string sql = "SELECT m.image, m.caption, m.id FROM modules m INNER JOIN chapters c ON m.id=c.module_id WHERE c.parent_id IS NULL  " + add + " ORDER BY c.sort";
      List<Dictionary<string, string>> modules = db.Execute(sql);
      for (int i = 0; i < modules.Count; i++) {
        Dictionary<string, string> module = modules[i];
        ucBigButtonWithIcon b = new ucBigButtonWithIcon();
        BitmapImage bitmap = new BitmapImage(new Uri("/images/licensed/" + module["image"] + ".png", UriKind.Relative));
        b.icon = bitmap;
        b.lbl = module["caption"];
        b.id = module["id"];
        b.PreviewMouseUp += this.ucBigButtonWithIcon_MouseClick_1;
        ModulesList.Children.Add(b);
      }

      fillSavedPresentations();
    }

    /// <summary>
    /// All tiles share this handler: the clicked tile's id is set as the topic before navigation,
    /// so the create page already has it when shown.
    /// </summary>
    private void ucBigButtonWithIcon_MouseClick_1(object sender, RoutedEventArgs e) {
      MainScreen ms = (MainScreen)Window.GetWindow(this);
      ucBigButtonWithIcon b = (ucBigButtonWithIcon)sender;
      ms.createPresentation.setTopicID(b.id);
      RaiseEvent(new NavigateEventArgs("CreatePresentation"));
    }

    public void fillSavedPresentations() {
      // Newest presentations come first by created_at, with updated_at breaking ties.
      List<Dictionary<string, string>> results = db.Execute("SELECT presentations.*, modules.caption FROM presentations LEFT JOIN modules ON presentations.module_id=modules.id WHERE teacher_id=" + teacherID + " ORDER BY created_at DESC, updated_at DESC");
      // Clearing first makes repeated calls rebuild the list instead of appending to it.
      spSavedPresentations.Children.Clear();
      for (int i = 0; i < results.Count; i++) {
        Dictionary<string, string> row = results[i];
        UserControls.MainScreenTableRow r = new UserControls.MainScreenTableRow();
        r.sFileName = row["name"];
        // An empty caption marks a row as own media: it gets that label and a fixed module ID
        // instead of its module_id.
        r.CategoryButtonContent = row["caption"] == "" ? "Eigene Medien" : row["caption"];
        r.RowID = Convert.ToInt32(row["id"]);
        r.moduleID = row["caption"] == "" ? "68630280-e55d-42ac-9446-4e00dd61333a" : row["module_id"];
        r.FileName_Click += this.MsTableRow_FileName_Click;
        r.DeleteRow_Click += this.MsTableRow_DeleteRow_Click;
        r.EditRow_Click += this.MsTableRow_EditRow_Click;
        Separator sep = new Separator();
        sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);

        spSavedPresentations.Children.Add(r);
        // Separators go only between rows: three rows give row, separator, row, separator, row.
        // The delete handler relies on this layout.
        if (i == results.Count - 1) break;
        spSavedPresentations.Children.Add(sep);
      }

      if (results.Count == 0) gbSavedPresentations.Visibility = Visibility.Hidden;
      else gbSavedPresentations.Visibility = Visibility.Visible;
    }

    private void MsTableRow_FileName_Click(object sender, RoutedEventArgs e) {
      UserControls.MainScreenTableRow r = sender as UserControls.MainScreenTableRow;
      Globals.loadedPresentationID = r.RowID.ToString();
      List<string> lSelectedCards = new List<string>();
      // Media elements are read in pm.sort order, so the card list keeps the saved order.
      string sql = "SELECT me.* FROM presentation_media AS pm INNER JOIN media_elements as me ON pm.media_element_id=me.id WHERE pm.presentation_id=" + r.RowID.ToString() + " ORDER BY pm.sort";
      List<Dictionary<string, string>> mediaElements = db.Execute(sql);
      for (int j = 0; j < mediaElements.Count; j++) {
        Dictionary<string, string> mElement = mediaElements[j];
        // Takes the highest major.minor version of each element (first row after sorting
        // descending) and records its media_element_id.
        sql = "SELECT * FROM media_element_versions WHERE media_element_id='" + (mElement["id"] ?? "").Replace("'", "''") + "' ORDER BY major DESC, minor DESC LIMIT 0,1";
        List<Dictionary<string, string>> mediaElementsVersion = db.Execute(sql);
        lSelectedCards.Add(mediaElementsVersion[0]["media_element_id"]);
      }
      RaiseEvent(new NavigateEventArgs("ShowPresentation"));
      // Deferred to Loaded priority so the card list is filled only after the navigation raised
      // above has been processed.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() => {
        Globals.windowMainScreen.showPresentation.fillCardList(lSelectedCards);
        // When the second-screen flag is 1 and the page is fully loaded, a simulated left-button
        // release on bOpenSecondScreen reopens that screen.
        if (Globals.isSecondScreenOpen == 1 && parent.showPresentation.isFullLoaded)
          parent.showPresentation.bOpenSecondScreen.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = Control.PreviewMouseLeftButtonUpEvent });
      }));
    }

    /// <summary>
    /// Runs the action on a new thread after Timeout milliseconds; the action runs off the UI
    /// thread, so touching controls from it needs the Dispatcher.
    /// </summary>
    private void setTimeout(Action TheAction, int Timeout) {
      Thread thread = new Thread(() => {
        Thread.Sleep(Timeout);
        TheAction.Invoke();
      });
      thread.Start();
    }

    private void MsTableRow_EditRow_Click(object sender, RoutedEventArgs e) {
      UserControls.MainScreenTableRow r = sender as UserControls.MainScreenTableRow;
      // Selected chapter, topic, name and presentation ID are all set before navigating, so the
      // create page opens on this presentation.
      Globals.selectedChapterID = r.moduleID;
      MainScreen ms = (MainScreen)Window.GetWindow(this);
      ms.createPresentation.setTopicID(r.moduleID);
      ms.createPresentation.presentationName = r.sFileName;
      ms.createPresentation.setPresentationID = r.RowID.ToString();
      RaiseEvent(new NavigateEventArgs("CreatePresentation"));
    }

    private void MsTableRow_DeleteRow_Click(object sender, RoutedEventArgs e) {
      // The mask covers the window while the modal confirmation is open and is hidden again
      // whether or not the user confirms.
      windowMask.Visibility = Visibility.Visible;
      wUConfirm confirmWindow = new wUConfirm();
      confirmWindow.ShowDialog();
      if (confirmWindow.DialogResult == true) {
        UserControls.MainScreenTableRow r = sender as UserControls.MainScreenTableRow;
        // Link rows are deleted before the presentation row itself.
        string sql = "DELETE FROM presentation_media WHERE presentation_id=" + r.RowID.ToString();
        db.Execute(sql);
        sql = "DELETE FROM presentations WHERE id=" + r.RowID.ToString();
        db.Execute(sql);
        int index = spSavedPresentations.Children.IndexOf(r);
        try {
          // For the last row, index + 1 is past the end and throws; the empty catch lets the row
          // itself still be removed.
          Separator nextSeparator = VisualTreeHelper.GetChild(spSavedPresentations, index + 1) as Separator;
          spSavedPresentations.Children.Remove(nextSeparator);
        } catch (Exception) {
        }
        spSavedPresentations.Children.Remove(r);
      }
      // Collapses the group once no rows are left.
      if (spSavedPresentations.Children.Count == 0) gbSavedPresentations.Visibility = Visibility.Collapsed;
      windowMask.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Opens the remote-support page in the default browser through the shell.
    /// </summary>
    private void LSupportLink_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.support-portal.example/fernwartung-starten/") { UseShellExecute = true });
    }
  }
}
