/*
 * Confirms and carries out the deletion of one user. On Yes it drops the user from the in-memory
 * list and from the access XML, then deletes that teacher's rows across seven tables in one SQLite
 * transaction. After that it saves the XML back into pwn.dat and removes the teacher's cache
 * folder. DialogResult tells the caller whether the deletion went through; No, or a click on the
 * viewbox, closes with false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using WibuCmNET;
using System.Xml;
using System.Data.SQLite;
using System.Windows.Interop;
using System.Drawing;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;
using Application = System.Windows.Application;
using PrivaZo.Classes;

namespace CalteVik
{
  /// <summary>
  /// Interaction logic for wConfirm.xaml
  /// </summary>
  public partial class wConfirm : Window
  {
    private string userID = "";

    /// <summary>
    /// The id is kept as text; it is compared with each user's id.ToString() and inserted into the
    /// XPath query and the SQL.
    /// </summary>
    public wConfirm(string id)
    {
      InitializeComponent();
      userID = id;

    }

    private void BYes_Click(object sender, RoutedEventArgs e)
    {
      // The loop stops at the first match, so it does not go on over the collection it has just
      // changed.
      foreach (PrivaZo.Classes.cUsers item in Globals.DbUserList)
      {
        if (item.id.ToString() == userID)
        {
          Globals.DbUserList.Remove(item);
          break;
        }
      }

      System.Xml.XmlNode userNode = Globals.xmlAccess.SelectSingleNode("//user[@id='" + userID + "']");
      Globals.xmlAccess.DocumentElement.RemoveChild(userNode);

      // Throws for text that is not a number or lies outside -32768 to 32767; this runs before the
      // try, so the catch below does not handle it.
      int id = Convert.ToInt16(userID);

      using (var transaction = Globals.db.conn.BeginTransaction())
      {
        try
        {
          // teacher_settings
          string sSQL1 = string.Format("DELETE FROM teacher_settings WHERE teacher_id={0}", id);
          Globals.db.Execute(sSQL1);

          // teacher_favorites
          string sSQL = string.Format("DELETE FROM teacher_favorites WHERE teacher_id={0}", id);
          Globals.db.Execute(sSQL);

          // presentation_media
          sSQL = string.Format("DELETE FROM presentation_media WHERE presentation_id IN(SELECT id FROM presentations WHERE teacher_id = {0})", id);
          // Child rows of presentations and media elements are deleted through a subquery on the
          // parent table before the parent rows. Reversing a pair would leave the subquery empty
          // and keep the child rows.
          Globals.db.Execute(sSQL);

          // presentations
          sSQL = string.Format("DELETE FROM presentations WHERE teacher_id = {0}", id);
          Globals.db.Execute(sSQL);

          // media_element_versions
          sSQL = string.Format("DELETE FROM media_element_versions WHERE media_element_id IN(SELECT id FROM media_elements WHERE teacher_id = {0})", id);
          Globals.db.Execute(sSQL);

          // media_elements
          sSQL = string.Format("DELETE FROM media_elements WHERE teacher_id = {0}", id);
          Globals.db.Execute(sSQL);

          // folders
          sSQL = string.Format("DELETE FROM teacher_folders WHERE teacher_id = {0}", id);
          Globals.db.Execute(sSQL);

          transaction.Commit();

        }
        catch (Exception ex)
        {
          // Nothing is deleted then: the users are read back from pwn.dat and the dialog says so.
          transaction.Rollback();
          Globals.loadUsers();
          MessageBox.Show(ex.Message);
          DialogResult = false;
          Close();
          return;
        }
      }

      // Reached only after the commit, so the XML without the user is written to pwn.dat only once
      // the database rows are gone too.
      Globals.Zip(Globals.xmlAccess.OuterXml, "pwn.dat", "pwn.xml");

      // For id 7 this is cachePath followed by teachers\7, which is then deleted together with
      // everything inside it.
      string folderPath = Globals.cachePath + "teachers\\" + id.ToString();

      if (Directory.Exists(folderPath))
        Directory.Delete(folderPath, true);




      DialogResult = true;
      Close();
    }

    private void BNo_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void Viewbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      DialogResult = false;
      Close();
    }
  }
}
